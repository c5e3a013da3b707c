/*
 * Records a logger from an ASIO input through BASS. The constructor and capture setup convert the
 * stored device number to an ASIO index by subtracting CommonAudio.AsioDeviceIndexOffset.
 * InitializeAudioHandleAsync returns the recording channel handle and also stores it in
 * _recordChannel. StopAsync tears down in a set order: it cancels pending work, stops the encoder,
 * stops and frees the channel, stops the peak meter, and finally reports status.
 */
using BeldeRa.audio;
using System.Threading.Tasks;
using Un4seen.Bass;

namespace BeldeRa.logger
{
    public class ASIOAudioLoggerEngine : AudioLoggerEngineBase
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("ASIOAudioLoggerEngine");
        public ASIOAudioLoggerEngine(Settings settings) : base(settings)
        {
            // ASIO devices are numbered from the offset in settings; it is removed to get the
            // ASIO device index.
            _logger.Debug("ASIO audio logger created for logger {0} on ASIO device {1} and input channel {2}", settings.Id, settings.Device - CommonAudio.AsioDeviceIndexOffset, settings.Input);
        }

        protected override async Task<int> InitializeAudioHandleAsync(System.Threading.CancellationToken cancellationToken)
        {
            // An Input of -1 is taken as input 0, and the change is written back into the
            // settings, so later reads see 0 too.
            if (LoggerSettings.Input == -1)
            {
                LoggerSettings.Input = 0;
            }
            // The handle is returned unchanged, so the caller receives whatever InitRecordingInput
            // produced.
            _recordChannel = AsioHandler.InitRecordingInput(LoggerSettings.Device - CommonAudio.AsioDeviceIndexOffset, LoggerSettings.Input, LoggerSettings.SampleRate, LoggerSettings.Channels,_logger);
            _logger.Info("Initialized ASIO audio handle: {0}", _recordChannel);
            return _recordChannel; 
        }

        public override async Task StopAsync()
        {
            _cts?.Cancel();
            _audioEncoder?.Stop(false);
            // After BASS_StreamFree, the handle in _recordChannel no longer refers to a live
            // channel.
            Bass.BASS_ChannelStop(_recordChannel);
            Bass.BASS_StreamFree(_recordChannel);
            _peakMeter?.Stop();
            OnLoggerStatusUpdated(new LoggerEventArgs("ASIO audio logger stopped.", "Info"));
        }
    }
}
