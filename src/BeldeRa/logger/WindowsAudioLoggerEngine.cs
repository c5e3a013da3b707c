/*
 * Logs audio from a local capture device. InitializeAudioHandleAsync initialises and selects
 * LoggerSettings.Device, selects LoggerSettings.Input unless it is -1, and starts a float
 * recording at the configured rate and channel count, with the base's _recordingSync as callback.
 * It stores the record channel in the shared field and returns it to the base. StopAsync cancels
 * _cts, stops the encoder, stops and frees that channel, and stops the peak meter.
 */
using BeldeRa.audio;
using System.Threading.Tasks;
using Un4seen.Bass;

namespace BeldeRa.logger
{
    public class WindowsAudioLoggerEngine : AudioLoggerEngineBase
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("WindowsAudioLoggerEngine");
        public WindowsAudioLoggerEngine(Settings settings) : base(settings)
        {
            _logger.Debug("Windows audio logger created for logger {0} on recording device {1} and input {2}", settings.Id, settings.Device, settings.Input);
        }

        /// <summary>
        /// Returns 0 on either selection failure, before any recording starts.
        /// </summary>
        protected override async Task<int> InitializeAudioHandleAsync(System.Threading.CancellationToken cancellationToken)
        {
            CommonAudio.InitRecordingDevice(LoggerSettings.Device);
            if (!Bass.BASS_RecordSetDevice(LoggerSettings.Device))
            {
                _logger.Error("Unable to select recording device {0}. Error {1}", LoggerSettings.Device, Bass.BASS_ErrorGetCode());
                return 0;
            }

            // An input of -1 is the master input, which needs no selecting.
            if (LoggerSettings.Input != -1 && !Bass.BASS_RecordSetInput(LoggerSettings.Input, BASSInput.BASS_INPUT_ON, 1F))
            {
                _logger.Error("Unable to select input {0} of recording device {1}. Error {2}", LoggerSettings.Input, LoggerSettings.Device, Bass.BASS_ErrorGetCode());
                return 0;
            }

            _recordChannel = Bass.BASS_RecordStart(LoggerSettings.SampleRate, LoggerSettings.Channels, BASSFlag.BASS_SAMPLE_FLOAT, _recordingSync, System.IntPtr.Zero);
            // The error code is logged next to the handle because a failed BASS_RecordStart shows
            // only as a 0 handle.
            _logger.Info("Initialized Windows audio handle: {0}. Error {1}", _recordChannel, Bass.BASS_ErrorGetCode());
            return _recordChannel;
        }

        public override async Task StopAsync()
        {
            _cts?.Cancel();
            _audioEncoder?.Stop(false);
            Bass.BASS_ChannelStop(_recordChannel);
            Bass.BASS_StreamFree(_recordChannel);
            _peakMeter?.Stop();
            OnLoggerStatusUpdated(new LoggerEventArgs("Windows audio logger stopped.", "Info"));
        }
    }
}
