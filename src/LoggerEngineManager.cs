using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldeRa.Actions;
using BeldeRa.Levels;
using BeldeRa.logger;
using NLog;
using BeldeRa.Data;

/// <summary>
/// Owns a set of logger engines, passes on their events, sends silence alerts to contacts and
/// optionally publishes levels.
/// </summary>
public class LoggerEngineManager : IDisposable
{
    private readonly List<IAudioLoggerEngine> _engines = new List<IAudioLoggerEngine>();
    private readonly CentralNotificationHub _notificationHub;
    private readonly ZmqAudioLevelPublisher _zmqPublisher;
    private CancellationTokenSource _cts;

    /// <summary>Immutable snapshot of the current engine list.</summary>
    public IReadOnlyList<IAudioLoggerEngine> Engines => _engines.AsReadOnly();

    /// <summary>Raised when any engine posts a plain status update.</summary>
    public event EventHandler<LoggerEventArgs> ManagerStatusUpdated;

    /// <summary>Raised when any engine reports an error.</summary>
    public event EventHandler<ErrorEventArgs> ManagerErrorOccurred;

    /// <summary>
    /// The hub is required and the publisher is optional; with no publisher, levels are never
    /// posted.
    /// </summary>
    public LoggerEngineManager(CentralNotificationHub notificationHub, ZmqAudioLevelPublisher zmqPublisher = null)
    {
        _notificationHub = notificationHub ?? throw new ArgumentNullException(nameof(notificationHub));
        _zmqPublisher = zmqPublisher;
        _cts = new CancellationTokenSource();
    }

    /// <summary>
    /// Add one logger engine and wire up event forwarding.
    /// Assumes that `engine.LoggerStatusUpdated` and `engine.LoggerErrorOccurred`
    /// are of the same event‑args types you subscribe to here.
    /// </summary>
    public void AddEngine(IAudioLoggerEngine engine)
    {
        // (a) Forward engine‑level status (informational only)
        engine.LoggerStatusUpdated += (s, e) =>
            ManagerStatusUpdated?.Invoke(s, e);

        // (b) Forward engine‑level errors
        engine.LoggerErrorOccurred += (s, e) =>
            ManagerErrorOccurred?.Invoke(s, e);

        // (c) Handle silence alerts centrally
        engine.SilenceEventOccurred += (s, e) =>
            _ = HandleSilenceAsync(engine, e);

        // (d) Forward audio levels to ZMQ, if configured
        if (_zmqPublisher != null
         && !string.IsNullOrWhiteSpace(engine.LoggerSettings.ZmqCategory))
        {
            // The category and name are read again on every update, so a later settings change
            // applies to this engine's posts, but the handler itself is only added if a category
            // was set when the engine was added.
            engine.AudioLevelsUpdated += (s, lvl) =>
            {
                _zmqPublisher.PostLevel(
                    engine.LoggerSettings.ZmqCategory,
                    engine.LoggerSettings.ZmqName,
                    lvl.RmsLeft,
                    lvl.RmsRight,
                    lvl.PeakLeft,
                    lvl.PeakRight);
            };
        }

        // The handlers are never removed, so adding the same engine twice makes every event fire
        // twice.
        _engines.Add(engine);
    }

    /// <summary>
    /// Look up who to notify and post a threaded SilenceNotification.
    /// Uses Cache.SelectContactsForLoggerAsync(engine.Id).
    /// </summary>
    private async Task HandleSilenceAsync(IAudioLoggerEngine engine, SilenceEventArgs e)
    {
        // Runs as a discarded task from the event handler, so any exception must be caught here or
        // it would go unobserved.
        try
        {
            // Fetch contacts associated with this logger
            var recipientsEnum = await Cache.SelectContactsForLoggerAsync(engine.Id).ConfigureAwait(false); // returns IEnumerable<Contact>
            var recipients = recipientsEnum.ToList();
            // No contacts means no notification at all, not even a log entry.
            if (recipients.Count == 0)
                return; // nothing to notify

            // Build a human‑readable message
            var state = e.Alert
                      ? $"Silence detected on '{engine.LoggerName}' for {e.DurationSeconds} s"
                      : $"Audio has been restored on '{engine.LoggerName}' after {e.DurationSeconds} seconds";

            var notification = new SilenceNotification
            {
                LoggerName = engine.LoggerName,
                Recipients = recipients,
                Message = state,
                Timestamp = e.Timestamp,
                DurationSeconds = e.DurationSeconds,
                IsSilent = e.Alert
            };

            await _notificationHub.PostAsync(notification).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Last‑resort logging; this shouldn’t interrupt manager operation.
            var logger = LogManager.GetLogger("Manager");
            logger.Error(ex, "Error handling silence for {0}", engine.LoggerName);
        }
    }

    /// <summary>Start every engine (runs all their loops in parallel).</summary>
    public async Task StartAllAsync()
    {
        // A source that has been cancelled cannot be reset, so a new one is made to let the
        // engines start again after StopAllAsync.
        if (_cts.IsCancellationRequested)
        {
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }

        var token = _cts.Token;
        // Kick off each engine
        await Task.WhenAll(_engines.Select(e => e.StartAsync(token))).ConfigureAwait(false);

        // Raised only after every engine's StartAsync has completed; if any of them throws, this
        // is skipped.
        ManagerStatusUpdated?.Invoke(this,
            new LoggerEventArgs("All logger engines started.", "Info"));
    }

    /// <summary>Signal all engines to stop, in parallel and await completion.</summary>
    public async Task StopAllAsync()
    {
        // Cancels first so loops watching the token begin to wind down before StopAsync is
        // awaited.
        _cts.Cancel();
        await Task.WhenAll(_engines.Select(e => e.StopAsync())).ConfigureAwait(false);

        ManagerStatusUpdated?.Invoke(this,
            new LoggerEventArgs("All logger engines stopped.", "Info"));
    }

    /// <summary>Remove all engines (and dispose them if they are IDisposable).</summary>
    public async Task RemoveAll()
    {
        // Engines are disposed but their event handlers stay attached to this manager.
        foreach (var e in _engines.OfType<IDisposable>())
            e.Dispose();
        _engines.Clear();
    }

    /// <summary>Dispose references held by this manager</summary>
    public void Dispose()
    {
        // Cancels before disposing the engines so their loops see the stop signal, and the source
        // is disposed last.
        _cts.Cancel();
        foreach (var e in _engines.OfType<IDisposable>())
            e.Dispose();
        _notificationHub.Dispose();
        _zmqPublisher?.Dispose();
        _cts.Dispose();
    }
}
