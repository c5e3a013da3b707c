// Stands in for the BASS audio library: its ASIO add-on, with one stand-in ASIO device whose
// enabled inputs feed push streams with the stand-in signal.
using System.Collections.Generic;
using Un4seen.Bass;

namespace Un4seen.BassAsio
{
    public enum BASSASIOInit
    {
        BASS_ASIO_DEFAULT = 0,
        BASS_ASIO_THREAD = 1,
    }

    public class BASS_ASIO_DEVICEINFO
    {
        public string name;
    }

    public class BASS_ASIO_INFO
    {
        public string name;
        public int inputs;
    }

    public class BASS_ASIO_CHANNELINFO
    {
        public string name;
    }

    public static class BassAsio
    {
        private const string DeviceName = "Stand-in ASIO card";
        private const int Inputs = 8;
        private static readonly object Sync = new object();
        /// <summary>Enabled input channel to the push stream it feeds.</summary>
        private static readonly Dictionary<int, int> Enabled = new Dictionary<int, int>();
        private static readonly List<StandInSignal> Feeders = new List<StandInSignal>();
        private static bool _initialized, _started;

        [System.ThreadStatic]
        private static BASSError _error;

        private static bool Ok()
        {
            _error = BASSError.BASS_OK;
            return true;
        }

        private static bool Fail(BASSError error)
        {
            _error = error;
            return false;
        }

        public static BASSError BASS_ASIO_ErrorGetCode() => _error;

        public static int BASS_ASIO_GetDeviceCount()
        {
            // Always one device in this stub, whatever ASIO drivers are installed; the real call
            // counts the installed drivers.
            Ok();
            return 1;
        }

        public static BASS_ASIO_DEVICEINFO[] BASS_ASIO_GetDeviceInfos()
        {
            Ok();
            return new[] { new BASS_ASIO_DEVICEINFO { name = DeviceName } };
        }

        /// <summary>
        /// The stand-in has one device, which is always the current one; it can be selected only
        /// once it is initialised.
        /// </summary>
        public static bool BASS_ASIO_SetDevice(int device)
        {
            lock (Sync)
                return device != 0 ? Fail(BASSError.BASS_ERROR_DEVICE) : _initialized ? Ok() : Fail(BASSError.BASS_ERROR_INIT);
        }

        public static bool BASS_ASIO_Init(int device, BASSASIOInit flags)
        {
            // The flags argument is ignored in this stub, so BASS_ASIO_THREAD makes no difference
            // here.
            lock (Sync)
            {
                if (device != 0) return Fail(BASSError.BASS_ERROR_DEVICE);
                if (_initialized) return Fail(BASSError.BASS_ERROR_ALREADY);
                _initialized = true;
                return Ok();
            }
        }

        public static BASS_ASIO_INFO BASS_ASIO_GetInfo()
        {
            Ok();
            return new BASS_ASIO_INFO { name = DeviceName, inputs = Inputs };
        }

        /// <summary>The device has inputs only; null for anything else.</summary>
        public static BASS_ASIO_CHANNELINFO BASS_ASIO_ChannelGetInfo(bool input, int channel)
        {
            if (!input || channel < 0 || channel >= Inputs)
            {
                Fail(BASSError.BASS_ERROR_ILLPARAM);
                return null;
            }
            Ok();
            return new BASS_ASIO_CHANNELINFO { name = "Analog " + (channel + 1) };
        }

        /// <summary>Lets an input feed a push stream; only while the device is stopped.</summary>
        public static bool BASS_ASIO_ChannelEnableBASS(bool input, int channel, int handle, bool join)
        {
            // The join argument is not used in this stub; each enabled input just records the push
            // stream it feeds.
            lock (Sync)
            {
                if (!_initialized) return Fail(BASSError.BASS_ERROR_INIT);
                if (_started) return Fail(BASSError.BASS_ERROR_START);
                if (!input || channel < 0 || channel >= Inputs) return Fail(BASSError.BASS_ERROR_ILLPARAM);
                if (Channel.Find(handle) == null) return Fail(BASSError.BASS_ERROR_HANDLE);
                Enabled[channel] = handle;
                return Ok();
            }
        }

        public static bool BASS_ASIO_IsStarted()
        {
            lock (Sync) return _started;
        }

        /// <summary>Feeds each enabled input's push stream, in its format; freed streams are skipped.</summary>
        public static bool BASS_ASIO_Start(int buflen, int threads)
        {
            // The buflen and threads arguments are ignored in this stub.
            lock (Sync)
            {
                if (!_initialized) return Fail(BASSError.BASS_ERROR_INIT);
                if (_started) return Fail(BASSError.BASS_ERROR_ALREADY);
                foreach (int handle in Enabled.Values)
                {
                    Channel ch = Channel.Find(handle);
                    if (ch == null) continue;
                    Feeders.Add(new StandInSignal(ch.Rate, ch.Chans, (samples, count) =>
                    {
                        ch.Deliver(samples, count);
                        return !ch.Ended;
                    }));
                }
                _started = true;
                return Ok();
            }
        }

        public static bool BASS_ASIO_Stop()
        {
            lock (Sync)
            {
                if (!_initialized) return Fail(BASSError.BASS_ERROR_INIT);
                if (!_started) return Fail(BASSError.BASS_ERROR_START);
                StopFeeders();
                return Ok();
            }
        }

        private static void StopFeeders()
        {
            foreach (StandInSignal feeder in Feeders) feeder.Stop();
            Feeders.Clear();
            _started = false;
        }

        /// <summary>Stops the device and forgets its enabled channels.</summary>
        public static bool BASS_ASIO_Free()
        {
            lock (Sync)
            {
                if (!_initialized) return Fail(BASSError.BASS_ERROR_INIT);
                StopFeeders();
                Enabled.Clear();
                _initialized = false;
                return Ok();
            }
        }
    }
}
