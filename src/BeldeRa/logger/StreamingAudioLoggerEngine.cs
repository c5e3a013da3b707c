/*
 * Logs audio from a network URL instead of a capture device. InitializeAudioHandleAsync hands the
 * base class a decoding float stream that carries the base's end sync. ReconnectIfNeeded retries
 * opening the URL up to CommonAudio.MaxReconnectAttempts times, pausing between attempts, and on
 * success moves recording onto the new stream with SwitchInput. The channel handles, encoders,
 * peak meter and _cts are fields shared with AudioLoggerEngineBase. Cancelling _cts in StopAsync
 * is what ends a reconnect loop.
 */
using BeldeRa.audio;
using System;
using System.Threading;
using System.Threading.Tasks;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;

namespace BeldeRa.logger
{
    public class StreamingAudioLoggerEngine : AudioLoggerEngineBase
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("StreamingAudioLoggerEngine");
        public StreamingAudioLoggerEngine(Settings settings) : base(settings)
        {
            _logger.Debug("Stream audio logger created for logger {0} on URL {1}", settings.Id, settings.StreamingUrl);
        }

        /// <summary>
        /// Returns OpenStream's handle unchanged, 0 included, so a failed open reaches the base as
        /// 0.
        /// </summary>
        protected override async Task<int> InitializeAudioHandleAsync(CancellationToken cancellationToken)
        {
            int handle = OpenStream();
            _logger.Info("Initialized stream audio handle: {0}", handle);
            return handle;
        }

        /// <summary>
        /// Opens the URL as a decoding float stream whose end fires the base's end sync. Returns 0
        /// on failure.
        /// </summary>
        private int OpenStream()
        {
            int handle = Bass.BASS_StreamCreateURL(LoggerSettings.StreamingUrl, 0, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, null, IntPtr.Zero);
            if (handle == 0)
            {
                _logger.Error("Unable to open stream {0}. Error {1}", LoggerSettings.StreamingUrl, Bass.BASS_ErrorGetCode());
                return 0;
            }

            Bass.BASS_ChannelSetSync(handle, BASSSync.BASS_SYNC_END, 0, _endSync, IntPtr.Zero);
            return handle;
        }

        protected override void ReconnectIfNeeded()
        {
            for (int attempt = 1; attempt <= CommonAudio.MaxReconnectAttempts; attempt++)
            {
                // Checked before each attempt, so a stop that comes during the pause ends the loop
                // on the next pass; a null _cts counts as stopped.
                if (_cts == null || _cts.IsCancellationRequested)
                {
                    return;
                }

                OnLoggerStatusUpdated(new LoggerEventArgs($"Reconnection attempt {attempt} of {CommonAudio.MaxReconnectAttempts}...", "Info"));
                int handle = OpenStream();
                if (handle != 0)
                {
                    // A stop may have come while OpenStream was waiting on the network, so the new
                    // stream is freed instead of being switched in after the stop.
                    if (_cts.IsCancellationRequested)
                    {
                        Bass.BASS_StreamFree(handle);
                        return;
                    }

                    SwitchInput(handle);
                    _logger.Info("Reconnected to {0}: handle {1}", LoggerSettings.StreamingUrl, handle);
                    OnLoggerStatusUpdated(new LoggerEventArgs("Reconnected", "Info"));
                    return;
                }

                // There is no pause after the last attempt. With 3 attempts the loop opens,
                // sleeps, opens, sleeps, opens, then falls through to the error.
                if (attempt < CommonAudio.MaxReconnectAttempts)
                {
                    // Blocks the calling thread for the whole interval; a cancellation is only
                    // noticed when the next attempt starts.
                    Thread.Sleep(CommonAudio.ReconnectIntervalMs);
                }
            }

            // If a stop comes during the final attempt, the loop ends quietly, without the error
            // event.
            if (!_cts.IsCancellationRequested)
            {
                OnLoggerErrorOccurred(new ErrorEventArgs($"Could not reconnect to {LoggerSettings.StreamingUrl} after {CommonAudio.MaxReconnectAttempts} attempts.", null, "Error"));
            }
        }

        /// <summary>
        /// Carries on recording from a new input handle: new splits like the base makes, the
        /// running encoders and the peak meter moved onto them, then the old channels freed.
        /// </summary>
        private void SwitchInput(int handle)
        {
            // The old handles are saved first because the fields are overwritten before the old
            // channels can be freed.
            int oldRecordChannel = _recordChannel;
            int oldStreamEncodingChannel = _streamEncodingChannel;
            int oldInput = _masterDecodingStream;

            _masterDecodingStream = handle;
            _recordChannel = NewSplit(handle);
            if (_audioEncoder != null) _audioEncoder.ChannelHandle = _recordChannel;
            if (_peakMeter != null) _peakMeter.ChannelHandle = _recordChannel;
            // The encoder and meter are moved and the new split is started before anything old is
            // freed.
            Bass.BASS_ChannelPlay(_recordChannel, false);

            // The second split exists only when a streaming encoder does, so its old split is
            // freed only inside this branch.
            if (_streamingAudioEncoder != null)
            {
                _streamEncodingChannel = NewSplit(handle);
                _streamingAudioEncoder.ChannelHandle = _streamEncodingChannel;
                Bass.BASS_ChannelPlay(_streamEncodingChannel, false);
                Bass.BASS_StreamFree(oldStreamEncodingChannel);
            }

            Bass.BASS_StreamFree(oldRecordChannel);
            // The old input is freed last, after every split made from it.
            Bass.BASS_StreamFree(oldInput);
        }

        private static int NewSplit(int handle)
        {
            // Volume 0 and device 0 (no sound), as the base does, so nothing is heard locally.
            int split = BassMix.BASS_Split_StreamCreate(handle, BASSFlag.BASS_DEFAULT, null);
            Bass.BASS_ChannelSetAttribute(split, BASSAttribute.BASS_ATTRIB_VOL, 0F);
            Bass.BASS_ChannelSetDevice(split, 0);
            return split;
        }

        /// <summary>
        /// Cancelling first makes a running ReconnectIfNeeded stop at its next check instead of
        /// switching in a new stream.
        /// </summary>
        public override async Task StopAsync()
        {
            _cts?.Cancel();
            _audioEncoder?.Stop(false);
            Bass.BASS_ChannelStop(_recordChannel);
            Bass.BASS_StreamFree(_recordChannel);
            _peakMeter?.Stop();
            OnLoggerStatusUpdated(new LoggerEventArgs("Stream audio logger stopped.", "Info"));
        }
    }
}
