using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace BeldeRa.Actions
{
    /// <summary>
    /// Singleton-style hub that:
    ///   • Buffers audio-levels (debounced to e.g. 1Hz)
    ///   • Forwards silence immediately
    /// Delegates all "send" work to an INotificationSender.
    /// </summary>
    public class CentralNotificationHub : IDisposable
    {
        private NLog.Logger _logger = NLog.LogManager.GetLogger("CentralNotificationHub");

        private readonly Channel<INotification> _channel;
        private readonly INotificationSender     _sender;
        private readonly CancellationTokenSource _cts;
        private readonly Task                   _worker;

        public CentralNotificationHub(INotificationSender sender)
        {
            _logger.Info("Setup Central Notification Hub");
            _sender = sender  ?? throw new ArgumentNullException(nameof(sender));
            // The channel is unbounded, so posting never waits, and a stalled sender lets the
            // queue grow without limit.
            _channel = Channel.CreateUnbounded<INotification>();
            _cts     = new CancellationTokenSource();
            // One worker task drains the queue, so notifications are sent one at a time in arrival
            // order.
            _worker  = Task.Run(() => ProcessNotificationsAsync(_cts.Token));
        }

        public ValueTask PostAsync(INotification notification)
            => _channel.Writer.WriteAsync(notification, _cts.Token);

        private async Task ProcessNotificationsAsync(CancellationToken ct)
        {
            var audioBatch   = new List<AudioLevelNotification>();
            var batchInterval= TimeSpan.FromSeconds(1.0);
            var flushTimer   = Task.Delay(batchInterval, ct);

            // One read stays pending across timer flushes, so the timer also fires while the queue
            // is idle, and no item is taken by a read that nobody awaits.
            var readTask = _channel.Reader.ReadAsync(ct).AsTask();
            while (!ct.IsCancellationRequested)
            {
                // The timer is looked at first: while the queue has a backlog the read is always
                // complete, and WhenAny would pick it over a timer that has already run out.
                if (!flushTimer.IsCompleted && await Task.WhenAny(readTask, flushTimer) == readTask)
                {
                    // A completed writer or a cancelled token ends the loop.
                    if (readTask.Status != TaskStatus.RanToCompletion)
                        break;
                    _logger.Info("Notification received to be processed");
                    var item = readTask.Result;
                    readTask = _channel.Reader.ReadAsync(ct).AsTask();
                    switch (item)
                    {
                        case AudioLevelNotification audio:
                            audioBatch.Add(audio);
                            break;

                        case SilenceNotification silence:
                            // Silence is sent at once and is never batched; the sender's await
                            // holds up the queue behind it. A failed send is logged and the queue
                            // goes on.
                            try { await _sender.SendSilenceNotificationAsync(silence, ct); }
                            catch (Exception ex) { _logger.Error(ex, "Could not send a silence notification"); }
                            break;

                        default:
                            // ignore
                            break;
                    }
                }
                else
                {
                    // Timer fired: flush any buffered audio notifications. Once cancelled, they are
                    // left to the final flush.
                    if (audioBatch.Count > 0 && !ct.IsCancellationRequested)
                    {
                        foreach (var note in audioBatch)
                        {
                            try { await _sender.SendAudioLevelNotificationAsync(note, ct); }
                            catch (Exception ex) { _logger.Error(ex, "Could not send an audio level notification"); }
                        }
                        audioBatch.Clear();
                    }
                    // The timer is restarted only after a flush, so the batch window is one second
                    // plus the send time.
                    flushTimer = Task.Delay(batchInterval, ct);
                }
            }

            // Final flush
            if (audioBatch.Count > 0)
            {
                // The token is already cancelled when Dispose ends the loop, so these sends go
                // without it.
                foreach (var note in audioBatch)
                {
                    try { await _sender.SendAudioLevelNotificationAsync(note, CancellationToken.None); }
                    catch (Exception ex) { _logger.Error(ex, "Could not send an audio level notification"); }
                }
                audioBatch.Clear();
            }
        }

        public void Dispose()
        {
            // The writer is completed before cancelling, so no new posts are accepted while the
            // worker stops.
            _channel.Writer.TryComplete();
            _cts.Cancel();
            try { _worker.Wait(); } catch { }
            _cts.Dispose();
            // The hub owns the sender and disposes it last, after the worker has stopped.
            _sender.Dispose();
        }
    }
}
