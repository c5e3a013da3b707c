using NLog;
using System;
using Un4seen.Bass;
using Un4seen.BassAsio;

namespace BeldeRa.audio
{
    /// <summary>
    /// ASIO Handling
    /// </summary>
    internal sealed class AsioHandler
    {
        /// <summary>
        /// Selects the device by raw ASIO index, so callers holding a combined device ID must
        /// subtract CommonAudio.AsioDeviceIndexOffset first. Always reports true whatever the calls
        /// return.
        /// </summary>
        public static bool StopASIODevice(int device)
        {
            BassAsio.BASS_ASIO_SetDevice(device);
            BassAsio.BASS_ASIO_Stop();
            BassAsio.BASS_ASIO_Free();
            return true;
        }
        /// <summary>
        /// Initialise the input device and returns either 0 or a BASS stream handle on success
        /// </summary>
        /// <param name="device"></param>
        /// <param name="input"></param>
        /// <param name="frequency"></param>
        /// <param name="channelCount"></param>
        /// <returns></returns>
        public static int InitRecordingInput(int device, int input, int frequency, int channelCount, NLog.Logger logger)
        {
            // Set provided ASIO device; a device that is not initialised yet is initialised below
            if (!BassAsio.BASS_ASIO_SetDevice(device) && BassAsio.BASS_ASIO_ErrorGetCode() != BASSError.BASS_ERROR_INIT)
            {
                logger.Error("Unable to set the device context for ASIO device {0}. Error {1}", device, BassAsio.BASS_ASIO_ErrorGetCode());
                return 0;
            }

            // Stop before input selected and channel enabled
            if (BassAsio.BASS_ASIO_IsStarted())
            {
                // A running device is stopped rather than re-initialised, because channels can
                // only be enabled while ASIO is stopped; Init runs only when the device is not yet
                // started.
                BassAsio.BASS_ASIO_Stop();
            }
            else
            {
                // Init the device - only initialise if not already running
                if (!BassAsio.BASS_ASIO_Init(device, BASSASIOInit.BASS_ASIO_THREAD))
                {
                    logger.Error("Unable to initialize ASIO device {0}. Error {1}", device, BassAsio.BASS_ASIO_ErrorGetCode());
                    return 0;
                }
            }

            // get the stream handle
            int inputStreamHandle = Bass.BASS_StreamCreatePush(frequency, channelCount, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, IntPtr.Zero);
            // A zero handle means failure, which is also the value callers test for.
            if (inputStreamHandle == 0)
            {
                logger.Error("Unable to create a recoring push stream. Error {0}", Bass.BASS_ErrorGetCode());
                return 0;
            }

            // Set the input device
            if (!BassAsio.BASS_ASIO_ChannelEnableBASS(true, input, inputStreamHandle, true))
            {
                logger.Error("Unable to enable ASIO device {0} input channel. Error {1}", device, BassAsio.BASS_ASIO_ErrorGetCode());
                Bass.BASS_StreamFree(inputStreamHandle);
                return 0;
            }

            // A start failure returns 0 without logging, and frees the push stream created above.
            if (!BassAsio.BASS_ASIO_Start(-1, 0))
            {
                Bass.BASS_StreamFree(inputStreamHandle);
                return 0;
            }

            // The handle is a decoding float push stream fed by the ASIO input channel; the caller
            // owns it.
            return inputStreamHandle;
        }
    }
}
