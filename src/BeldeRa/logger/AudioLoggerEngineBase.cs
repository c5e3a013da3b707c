/*
 * Abstract recording engine built on BASS. A subclass supplies an input handle, which is split
 * once for an encoder writing time-segmented files and, when enabled, once more for an MP3 push
 * stream to Icecast or SHOUTcast. StartAsync wires these up in order and starts three loops on one
 * linked cancellation source. A segment timer swaps the encoder's output file at UTC-aligned
 * boundaries and records each finished file in the cache, a silence monitor reads the peak meter
 * every second, and an archiver runs a pass each minute. Dispose cancels the loops, waits for
 * them, then tears down encoder, meter, broadcast and channels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldeRa.audio;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.Misc;
using Un4seen.BassAsio;
using NLog;

namespace BeldeRa.logger
{
    public abstract class AudioLoggerEngineBase : IAudioLoggerEngine
    {
        /// <summary>
        /// Fixed origin for segment boundaries, so every boundary is a whole number of segment
        /// lengths after the Unix epoch in UTC.
        /// </summary>
        private static readonly DateTime EpochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly Logger _logger = LogManager.GetLogger("AudioLoggerEngineBase");

        // Helpers
        protected Archiver _archiver = new Archiver();
        /// <summary>
        /// Used at start and again at every flip, so the file extension is recomputed from the
        /// current settings each time.
        /// </summary>
        private readonly IEncoderFactory _encoderFactory = new EncoderFactory();

        // State
        private readonly SemaphoreSlim _flipGate = new SemaphoreSlim(1, 1);
        private bool _disposed;
        /// <summary>
        /// Holds 0 or 1 and is swapped atomically, so only the first StartAsync call goes ahead.
        /// </summary>
        private int _started;

        // BASS handles
        protected int _masterDecodingStream;
        /// <summary>
        /// Split of the input that feeds the file encoder and the peak meter; the segment flip
        /// locks this channel.
        /// </summary>
        protected int _recordChannel;
        /// <summary>
        /// Second split, created only when push streaming is on; it stays 0 otherwise.
        /// </summary>
        protected int _streamEncodingChannel;

        // Encoding & streaming objects needed for flipping/teardown
        protected BaseEncoder _audioEncoder;
        protected BaseEncoder _streamingAudioEncoder;
        protected StreamingServer _streamingServer;
        protected BroadCast _broadCast;

        // Metering / cancellation / sync callbacks
        protected DSP_PeakLevelMeter _peakMeter;
        protected EventHandler _peakMeterHandler;
        /// <summary>
        /// Linked to the token passed to StartAsync, so cancelling either one ends all three loops.
        /// </summary>
        protected CancellationTokenSource _cts;
        protected RECORDPROC _recordingSync;
        protected SYNCPROC _endSync;

        // Task handles
        private Task _segmentTimerTask;
        /// <summary>
        /// Kept so Dispose can wait for the loops to finish before it stops the encoder and frees
        /// the channels.
        /// </summary>
        private Task _silenceMonitorTask;
        private Task _archiverTask;

        /// <summary>
        /// Copies the name, Id and silence settings from settings. Silence detection counts as
        /// active only for a positive number of seconds, which is the same test MonitorSilenceAsync
        /// uses to return early.
        /// </summary>
        protected AudioLoggerEngineBase(Settings settings)
        {
            LoggerSettings = settings ?? throw new ArgumentNullException(nameof(settings));
            LoggerName = settings.Description;
            Id = settings.Id;

            SilenceDetectionSeconds = settings.SilenceDetectionSeconds;
            SilenceDetectionActive = settings.SilenceDetectionSeconds > 0;

            _logger.Info("AudioLoggerEngineBase: Create logger with name {name}", LoggerName);
        }

        public event EventHandler<SegmentEventArgs> SegmentFlipped;
        public event EventHandler<LoggerEventArgs> LoggerStatusUpdated;
        public event EventHandler<ErrorEventArgs> LoggerErrorOccurred;
        public event EventHandler<AudioLevelEventArgs> AudioLevelsUpdated;
        public event EventHandler<SilenceEventArgs> SilenceEventOccurred;
        public event EventHandler<SilenceDurationArgs> SilenceDurationUpdated;

        public abstract Task StopAsync();

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Atomic swap: a second call finds 1 and returns. The early returns below leave the
            // flag at 1, so after them further calls also do nothing; only an exception resets it.
            if (Interlocked.Exchange(ref _started, 1) == 1)
            {
                _logger.Warn("StartAsync called more than once for {name}", LoggerName);
                return;
            }

            try
            {
                _logger.Info("AudioLoggerEngineBase: StartAsync: {name}", LoggerName);
                _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                _recordingSync = RecordingHandler;
                _endSync = EndSyncProc;

                // Derived classes must supply BASS handle(s) (mic, loopback, line-in, etc.)
                var inputHandle = await InitializeAudioHandleAsync(_cts.Token);
                // A handle of 0 is treated as failure, and start stops before any split is made.
                if (inputHandle == 0)
                {
                    _logger.Info("AudioLoggerEngineBase: StartAsync: Failed to obtain an audio handle");
                    OnLoggerErrorOccurred(new ErrorEventArgs("Failed to obtain audio handle.", null, "Error"));
                    return;
                }

                _masterDecodingStream = inputHandle;

                // Split stream for dual clients (encoder + streaming)
                _recordChannel = BassMix.BASS_Split_StreamCreate(inputHandle, BASSFlag.BASS_DEFAULT, null);
                _logger.Info("AudioLoggerEngineBase: StartAsync: {name}: Decoding channel {channel}, Encoding channel {encoder}", LoggerName, _masterDecodingStream, _recordChannel);
                // Volume 0 and device 0, BASS's no-sound device, let the split be pulled for
                // encoding and metering without being played out.
                Bass.BASS_ChannelSetAttribute(_recordChannel, BASSAttribute.BASS_ATTRIB_VOL, 0F);
                Bass.BASS_ChannelSetDevice(_recordChannel, 0);

                // Start encoder for on-disk segments
                if (!SetupAndStartEncoder(_recordChannel))
                {
                    // On this path the input handle and its split stay allocated; only Dispose
                    // frees them.
                    OnLoggerErrorOccurred(new ErrorEventArgs("Failed to start audio encoder.", null, "Error"));
                    return;
                }

                // Optional push streaming chain from the same master decoding handle
                if (!SetupAndStartPushStreaming(_masterDecodingStream))
                {
                    // SetupAndStartPushStreaming also returns false when pushing is turned off.
                    // Either way, recording carries on without a stream.
                    _logger.Error("Could not setup push streaming on the master decoding stream");
                }

                // Begin playback
                if (!Bass.BASS_ChannelPlay(_recordChannel, false))
                {
                    OnLoggerErrorOccurred(new ErrorEventArgs(
                        $"Failed to start recording audio channel {_recordChannel}. Error: {Bass.BASS_ErrorGetCode()}",
                        null, "Error"));
                    return;
                }

                // Metering
                StartPeakMeter();

                // Lifecycle tasks
                _segmentTimerTask = Task.Run(() => RunSegmentTimerAsync(LoggerSettings.SegmentDurationSeconds, _cts.Token), _cts.Token);
                // The meter must already exist here, since MonitorSilenceAsync returns at once
                // when it is null. This call and RunArchiver are not wrapped in Task.Run, so each
                // runs on this thread until its first await.
                _silenceMonitorTask = MonitorSilenceAsync(LoggerSettings.SilenceThreshold, LoggerSettings.SilenceDetectionSeconds, _cts.Token);
                _archiverTask = RunArchiver(_cts.Token);

                OnLoggerStatusUpdated(new LoggerEventArgs("Logger started", "Info"));
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref _started, 0); // allow potential retry
                _logger.Error(ex, "Could not run logger startAsync");
                OnLoggerErrorOccurred(new ErrorEventArgs("Failed to start logger.", ex, "Error"));
            }
        }

        /// <summary>
        /// Each derived class supplies the BASS handle (mic, loopback, or line-in).
        /// </summary>
        protected abstract Task<int> InitializeAudioHandleAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Splits the master decoding handle rather than the record split and encodes it to
        /// constant-bitrate MP3 at PushServerBitRate. The stream goes to an Icecast server when
        /// PushServerType is 1, otherwise to SHOUTcast. Returns false only when pushing is turned
        /// off, and true otherwise.
        /// </summary>
        protected virtual bool SetupAndStartPushStreaming(int channel)
        {
            if (!LoggerSettings.PushToStreamingServer)
                return false;

            _streamEncodingChannel = BassMix.BASS_Split_StreamCreate(channel, BASSFlag.BASS_DEFAULT, null);
            Bass.BASS_ChannelSetAttribute(_streamEncodingChannel, BASSAttribute.BASS_ATTRIB_VOL, 0F);
            Bass.BASS_ChannelSetDevice(_streamEncodingChannel, 0);
            Bass.BASS_ChannelPlay(_streamEncodingChannel, false);

            _streamingAudioEncoder = new EncoderBassEnc_Mp3(_streamEncodingChannel)
            {
                InputFile = null,
                OutputFile = null,
                LAME_Bitrate = LoggerSettings.PushServerBitRate,
                LAME_Mode = EncoderBassEnc_Mp3.LAMEMode.CBR,
            };

            if (LoggerSettings.PushServerType == 1)
            {
                _streamingServer = new ICEcast(_streamingAudioEncoder)
                {
                    MountPoint = LoggerSettings.PushServerMountPoint,
                    Password = LoggerSettings.PushServerPassword,
                    ServerPort = LoggerSettings.PushServerPort,
                    PublicFlag = LoggerSettings.PushServerPublic,
                    ServerAddress = LoggerSettings.PushServerAddress
                };
            }
            else
            {
                _streamingServer = new SHOUTcast(_streamingAudioEncoder)
                {
                    ServerAddress = LoggerSettings.PushServerAddress,
                    ServerPort = LoggerSettings.PushServerPort,
                    Password = LoggerSettings.PushServerPassword,
                    PublicFlag = LoggerSettings.PushServerPublic
                };
            }

            // AutoReconnect lets BroadCast restore the server link itself. The stream title is the
            // logger description, and AutoConnect begins connecting.
            _broadCast = new BroadCast(_streamingServer) { AutoReconnect = true };
            _broadCast.Notification += BroadCastOnNotification;
            _broadCast.UpdateTitle(LoggerSettings.Description, null);
            _broadCast.AutoConnect();
            return true;
        }

        private void BroadCastOnNotification(object sender, BroadCastEventArgs e)
        {
            Console.WriteLine(e.EventType.ToString());
        }

        /// <summary>
        /// Returns the first boundary strictly after utc. Example: with a one-hour seg, 14:20:00
        /// UTC divides down to the 14:00 slot, and +1 gives 15:00; exactly 14:00:00 also gives
        /// 15:00. seg must be positive, because zero ticks divides by zero.
        /// </summary>
        private static DateTime NextBoundaryUtc(DateTime utc, TimeSpan seg)
        {
            long n = (utc - EpochUtc).Ticks / seg.Ticks + 1; // always move forward
            return EpochUtc.AddTicks(n * seg.Ticks);
        }

        /// <summary>
        /// Names the first file by the start of the segment now running. So a start at 14:20 with
        /// hourly segments writes a file named for 14:00 that covers only 40 minutes. Returns
        /// false, after raising an error event, when EncoderExists is false or Start fails.
        /// </summary>
        protected virtual bool SetupAndStartEncoder(int channel)
        {
            string extension = _encoderFactory.GetExtension(LoggerSettings);

            var seg = TimeSpan.FromSeconds(LoggerSettings.SegmentDurationSeconds);
            DateTime nextFlip = NextBoundaryUtc(DateTime.UtcNow, seg);
            DateTime segmentStart = nextFlip - seg;

            // name the CURRENT segment by its start time
            LoggerFilename = ReturnNewFilename(segmentStart, extension);

            _audioEncoder = _encoderFactory.CreateEncoder(channel, LoggerSettings, LoggerFilename);

            _logger.Info("AudioLoggerEngineBase: SetupAndStartEncoder: {name}: Filename {filename}", LoggerName, LoggerFilename);
            if (!_audioEncoder.EncoderExists)
            {
                _logger.Info("AudioLoggerEngineBase: SetupAndStartEncoder: {name}: encoder not found", LoggerName);
                OnLoggerErrorOccurred(new ErrorEventArgs("Audio encoder not found", null, "Error"));
                return false;
            }

            if (!_audioEncoder.Start(null, IntPtr.Zero, false))
            {
                _logger.Info("AudioLoggerEngineBase: SetupAndStartEncoder: {name}: Error {error} starting encoder", LoggerName, Bass.BASS_ErrorGetCode());
                OnLoggerErrorOccurred(new ErrorEventArgs($"Error starting encoder: {Bass.BASS_ErrorGetCode()}", null, "Error"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// SpecifyKind only relabels the value and does not convert it, so callers must pass a UTC
        /// time. The invariant culture keeps the digits and separators the same whatever the
        /// machine's culture; the file lands in FolderPath.
        /// </summary>
        protected virtual string ReturnNewFilename(DateTime flipUtc, string extension)
        {
            // enforce UTC
            var stamp = DateTime.SpecifyKind(flipUtc, DateTimeKind.Utc);

            // Example: 20250925_143000 UTC.ext
            var core = stamp.ToString("yyyyMMdd_HHmmss 'UTC'", CultureInfo.InvariantCulture);
            return Path.Combine(LoggerSettings.FolderPath, core + extension);
        }

        #region Orchestration Methods

        /// <summary>
        /// Loops until cancelled: raise a countdown event, sleep to the boundary, then under
        /// _flipGate swap files, announce the new file and store the finished one in the cache. The
        /// schedule advances in whole segments from the first boundary, so a late wake-up does not
        /// shift later boundaries, and a boundary already passed gives a zero delay. An exception
        /// from WaitAsync, the flip or the cache insert ends the task.
        /// </summary>
        protected async Task RunSegmentTimerAsync(int segmentSeconds, CancellationToken token)
        {
            var seg = TimeSpan.FromSeconds(segmentSeconds);

            // First scheduled flip at the next UTC boundary
            var nextFlipUtc = NextBoundaryUtc(DateTime.UtcNow, seg);

            while (!token.IsCancellationRequested)
            {
                // Event/UI can choose whether to show local time:
                this.NextSegmentSwitch = nextFlipUtc.ToLocalTime();

                var delay = nextFlipUtc - DateTime.UtcNow;
                if (delay < TimeSpan.Zero)
                {
                    delay = TimeSpan.Zero;
                }
                // Rounded up so a fraction shows as a full second: 0.2 s left gives 1.
                int secondsUntilNextFlip = (int)Math.Ceiling(delay.TotalSeconds);
                OnSegmentFlipped(new SegmentEventArgs(LoggerFilename, nextFlipUtc, secondsUntilNextFlip));

                try
                {
                    await Task.Delay(delay, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) { break; }

                await _flipGate.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    // Captured before the flip replaces LoggerFilename, so the cache entry refers
                    // to the file that just closed.
                    var old = LoggerFilename;

                    // switch encoder output exactly at the boundary
                    await FlipWriterOutput(nextFlipUtc, token).ConfigureAwait(false);

                    // advance schedule
                    nextFlipUtc = nextFlipUtc.Add(seg);
                    // After a flip the countdown is the full segment, because the next boundary is
                    // one segment away.
                    OnSegmentFlipped(new SegmentEventArgs(LoggerFilename, nextFlipUtc, segmentSeconds));
                    // nextFlipUtc - seg is the boundary that was just crossed, which is the end of
                    // the old file, so the old file started one segment before it; stored in local
                    // time. The duration given is always the full segment length, even for the
                    // shorter first file.
                    await Data.Cache.InsertSegmentCache(this.LoggerSettings.Id, old, (nextFlipUtc - seg - seg).ToLocalTime(), segmentSeconds).ConfigureAwait(false);

                }
                finally
                {
                    _flipGate.Release();
                }
            }

        }

        /// <summary>
        /// Hook point: derived class can open the next file and swap encoder outputs at the boundary.
        /// If there's any brief gap while swapping, do it between frames to minimize drift across segments.
        /// </summary>
        protected virtual async Task FlipWriterOutput(DateTime flipUtc, CancellationToken cancellationToken)
        {
            // Ensure we are not writing while stopping or swapping outputs. Locking the channel
            // keeps BASS from running the channel while the output file changes, so no audio
            // passes between the stop and the new start.
            bool success = Bass.BASS_ChannelLock(_recordChannel, true);
            // Every step below reports failure through LoggerErrorOccurred and carries on, so the
            // unlock at the end is always attempted. success carries over between steps: if Stop
            // throws after a good lock, only the exception is reported.
            if (!success)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs($"Failed to lock channel: {Bass.BASS_ErrorGetCode()}", null, "Error"));
            }

            try
            {
                success = _audioEncoder.Stop();
            }
            catch (Exception ex)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs("Error stopping encoder", ex, "Error"));
            }

            if (!success)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs("Failed to stop encoder.", null, "Error"));
            }
                
            var extension = this._encoderFactory.GetExtension(LoggerSettings);
            // LoggerFilename changes before Start, so it names the new file even when Start fails.
            LoggerFilename = ReturnNewFilename(flipUtc, extension);

            // Assuming encoder was recording and is now stopped, start new encode with the new output file
            _audioEncoder.OutputFile = LoggerFilename;
            try
            {
                success = _audioEncoder.Start(null, IntPtr.Zero, false);
            }
            catch (Exception ex)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs("Exception starting encoder", ex, "Error"));
            }

            if (!success)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs("Failed to start encoder.", null, "Error"));
            }

            success = Bass.BASS_ChannelLock(_recordChannel, false);
            if (!success)
            {

                OnLoggerErrorOccurred(new ErrorEventArgs($"Failed to unlock channel: {Bass.BASS_ErrorGetCode()}", null, "Error"));
            }
        }

        /// <summary>
        /// The first pass runs one minute after start, and each later pass one minute after the
        /// previous one ends. Settings are copied in before every pass, so edits take effect.
        /// Cancellation surfaces as an exception from Task.Delay and, like any other error, ends
        /// the loop and is logged.
        /// </summary>
        protected async Task RunArchiver(CancellationToken cancellationToken)
        {
            // Periodically check whether we should delete old data.
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(60000, cancellationToken).ConfigureAwait(false);
                    _archiver.ArchiveDays = this.LoggerSettings.ArchiveDays;
                    _archiver.Location = this.LoggerSettings.FolderPath;
                    _archiver.LoggerId = this.LoggerSettings.Id;
                    await _archiver.Archive(cancellationToken).ConfigureAwait(false);

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Samples the RMS level once a second, so the silence count is in whole seconds. Returns
        /// at once when there is no meter or when required seconds is 0 or less. Only one alert is
        /// raised per silent stretch, and one restore event is raised when the alert clears.
        /// </summary>
        protected async Task MonitorSilenceAsync(decimal silenceThreshold, decimal requiredSilenceSeconds, CancellationToken cancellationToken)
        {
            // Count of consecutive below-threshold samples, which is also the number of seconds of
            // silence.
            long silentSeconds = 0;
            bool inAlert = false;
            var threshold = (double)silenceThreshold;

            if (_peakMeter == null)
            {
                return;
            }

            if (requiredSilenceSeconds <= 0)
            {
                return;
            }

            // Example with threshold -40 and 20 required seconds: RMS at -50 for 25 s raises 25
            // duration events and one alert, at the 20th second. The first sample at or above -40
            // then raises the restore alert with 25, plus a duration event with 0, and resets the
            // count. A required value of 2.5 alerts on the third silent second.
            while (!cancellationToken.IsCancellationRequested)
            {
                if (_peakMeter.RMS_dBV < threshold)
                {
                    silentSeconds++;
                    OnLoggerSilenceDuration(new SilenceDurationArgs($"Silence on logger for {silentSeconds} seconds", _peakMeter.RMS_dBV, silentSeconds));

                    if (silentSeconds >= requiredSilenceSeconds && !inAlert)
                    {
                        inAlert = true;
                        OnLoggerSilenceAlert(new SilenceEventArgs($"Silence detected for more than {silentSeconds} seconds", _peakMeter.AVG_dBV, silentSeconds, true));
                    }
                }
                else
                {
                    if (inAlert)
                    {
                        OnLoggerSilenceAlert(new SilenceEventArgs($"Audio restored after {silentSeconds} seconds", _peakMeter.AVG_dBV, silentSeconds, false));
                        inAlert = false;
                    }

                    // Sent on every loud sample, not only after silence, so listeners see a zero
                    // duration while audio is present.
                    OnLoggerSilenceDuration(new SilenceDurationArgs($"Audio has been restored after {silentSeconds} seconds", _peakMeter.RMS_dBV, 0));
                    silentSeconds = 0;
                }

                // Check once per second; not on the starting thread, which may be a UI thread that
                // Dispose blocks while it waits for this task
                await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Meters the record split, so levels reflect what goes to the file encoder. The handler
        /// reads the meter's current values on each Notification and forwards them. If Start
        /// returns false, the meter stays assigned and the silence monitor still reads it.
        /// </summary>
        protected virtual void StartPeakMeter()
        {
            try
            {
                _peakMeter = new DSP_PeakLevelMeter(_recordChannel, 10)
                {
                    UpdateTime = 0.05f,     // fine; BASS minimum-time clamps +/- drift
                    CalcRMS = true
                };

                _peakMeterHandler = (sender, e) =>
                {
                    var args = new AudioLevelEventArgs(
                        _peakMeter.LevelL_dBV,
                        _peakMeter.LevelR_dBV,
                        _peakMeter.LevelL_dBV,
                        _peakMeter.LevelR_dBV,
                        _peakMeter.RMS_dBV,
                        _peakMeter.RMS_dBV
                    );
                    this.OnAudioLevelsUpdated(args);
                };

                _peakMeter.Notification += _peakMeterHandler;

                if (!_peakMeter.Start())
                {
                    OnLoggerErrorOccurred(new ErrorEventArgs("Failed to start peak meter.", null, "Error"));
                }
            }
            catch (Exception ex)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs("Exception starting peak meter.", ex, "Error"));
            }
        }

        /// <summary>
        /// Returns true so recording continues; StartAsync stores it in _recordingSync.
        /// </summary>
        protected static bool RecordingHandler(int handle, IntPtr buffer, int length, IntPtr user)
        {
            // return false to stop the recording
            return true;
        }

        /// <summary>
        /// Raises a status event, then calls ReconnectIfNeeded, which does nothing unless a
        /// subclass overrides it.
        /// </summary>
        protected void EndSync(int channel)
        {
            // If we reach this point, the encoder has stopped
            OnLoggerStatusUpdated(new LoggerEventArgs("Connection dropped, attempting reconnection...", "Info"));
            ReconnectIfNeeded();
        }

        /// <summary>
        /// Moves the work onto the thread pool so the BASS sync callback returns at once;
        /// StartAsync stores this method in _endSync.
        /// </summary>
        protected void EndSyncProc(int handle, int channel, int data, IntPtr user)
        {
            // Called when stream ends, e.g. the Internet broadcast stops. Create an async task to clean up
            Task.Run(() => EndSync(channel));
        }

        #endregion

        #region Virtual Methods

        protected virtual void ReconnectIfNeeded()
        {
            // Override in derived classes to implement reconnection logic
        }
        #endregion

        #region Event Handlers

        protected virtual void OnSegmentFlipped(SegmentEventArgs e)
        {
            SegmentFlipped?.Invoke(this, e);
        }

        protected virtual void OnLoggerStatusUpdated(LoggerEventArgs e)
        {
            LoggerStatusUpdated?.Invoke(this, e);
        }

        protected virtual void OnLoggerSilenceAlert(SilenceEventArgs e)
        {
            SilenceEventOccurred?.Invoke(this, e);
        }

        protected virtual void OnLoggerSilenceDuration(SilenceDurationArgs e)
        {
            SilenceDurationUpdated?.Invoke(this, e);
        }

        protected virtual void OnLoggerErrorOccurred(ErrorEventArgs e)
        {
            LoggerErrorOccurred?.Invoke(this, e);
        }

        protected virtual void OnAudioLevelsUpdated(AudioLevelEventArgs e)
        {
            AudioLevelsUpdated?.Invoke(this, e);
        }
        #endregion

        #region Properties

        public string LoggerName { get; set; }
        /// <summary>
        /// Full path of the file being written; it is replaced at each flip.
        /// </summary>
        public string LoggerFilename { get; set; }
        public string SegmentDurationText { get; set; }
        /// <summary>
        /// Local time of the next boundary, refreshed by the segment timer before each wait.
        /// </summary>
        public DateTime NextSegmentSwitch { get; set; }
        public Settings LoggerSettings { get; set; }
        public int Id { get; set; }
        public bool SilenceDetectionActive { get; set; }
        /// <summary>
        /// Copied at construction; MonitorSilenceAsync reads LoggerSettings directly instead.
        /// </summary>
        public decimal SilenceDetectionSeconds { get; set; }
        #endregion

        #region Dispose Pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels first so the loops' delays end, then blocks until all three tasks finish before
        /// stopping the encoder, so no flip can run against a disposed encoder. ae.Handle swallows
        /// only cancellations; any other task failure is rethrown from Dispose as an
        /// AggregateException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _cts?.Cancel();

                var toWait = new List<Task>();
                if (_segmentTimerTask != null) toWait.Add(_segmentTimerTask);
                if (_silenceMonitorTask != null) toWait.Add(_silenceMonitorTask);
                if (_archiverTask != null) toWait.Add(_archiverTask);
                try { Task.WaitAll(toWait.ToArray()); }
                catch (AggregateException ae) { ae.Handle(ex => ex is OperationCanceledException); }

                _audioEncoder?.Stop();
                _audioEncoder?.Dispose();
                _audioEncoder = null;

                _peakMeter?.Stop();
                if (_peakMeter != null) _peakMeter.Notification -= _peakMeterHandler;
                _peakMeterHandler = null;

                if (_broadCast != null)
                {
                    _broadCast.Notification -= BroadCastOnNotification;
                    this._broadCast.Disconnect();
                    this._streamingServer.Disconnect();
                    this._streamingAudioEncoder?.Dispose();
                }

                // The splits are freed before the master handle they were made from.
                Bass.BASS_ChannelFree(_recordChannel);
                Bass.BASS_ChannelFree(_streamEncodingChannel);
                Bass.BASS_ChannelFree(_masterDecodingStream);

                // ASIO devices, numbered from the offset, do not free a recording device.
                if (LoggerSettings.Device < CommonAudio.AsioDeviceIndexOffset)
                {
                    Bass.BASS_RecordSetDevice(LoggerSettings.Device);
                    Bass.BASS_RecordFree();

                }

                _cts?.Dispose();
            }

            _disposed = true;
        }


        /// <summary>
        /// Only marks the object disposed; native BASS resources are released only through
        /// Dispose().
        /// </summary>
        ~AudioLoggerEngineBase()
        {
            Dispose(false);
        }

        #endregion
    }
}
