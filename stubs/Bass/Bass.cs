// Stands in for the BASS audio library: the core calls (set-up, channels, the stand-in recording
// device, push and network streams) and the split streams of its mixer add-on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_FLOAT = 1,
        BASS_STREAM_DECODE = 2,
    }

    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
    }

    public enum BASSConfig
    {
        BASS_CONFIG_NET_TIMEOUT,
        BASS_CONFIG_NET_BUFFER,
        BASS_CONFIG_NET_PLAYLIST,
        BASS_CONFIG_NET_AGENT,
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL,
    }

    public enum BASSInput
    {
        BASS_INPUT_ON,
    }

    public enum BASSSync
    {
        BASS_SYNC_END,
    }

    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_HANDLE,
        BASS_ERROR_INIT,
        BASS_ERROR_ALREADY,
        BASS_ERROR_DEVICE,
        BASS_ERROR_ILLPARAM,
        BASS_ERROR_START,
        BASS_ERROR_FILEOPEN,
        BASS_ERROR_TIMEOUT,
        BASS_ERROR_CREATE,
    }

    public class BASS_DEVICEINFO
    {
        public string name;
        public bool IsEnabled { get; internal set; }
        public bool IsInitialized { get; internal set; }
    }

    public class BASS_RECORDINFO
    {
        public int inputs;
    }

    public delegate bool RECORDPROC(int handle, IntPtr buffer, int length, IntPtr user);

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public static class BassNet
    {
        /// <summary>
        /// Does nothing here; in Bass.Net this call registers the wrapper with the given email and
        /// key.
        /// </summary>
        public static void Registration(string email, string registrationKey)
        {
        }
    }

    public static class Bass
    {
        private const string RecordDeviceName = "Stand-in sound card";
        private static readonly string[] RecordInputs = { "Line in", "Microphone", "Stereo mix" };
        private static readonly object RecordSync = new object();
        private static readonly List<Channel> RecordChannels = new List<Channel>();
        private static bool _recordInitialized;
        private static int _netTimeoutMs = 5000;

        [ThreadStatic]
        private static BASSError _error;

        internal static bool Ok()
        {
            _error = BASSError.BASS_OK;
            return true;
        }

        internal static bool Fail(BASSError error)
        {
            _error = error;
            return false;
        }

        internal static int NoHandle(BASSError error)
        {
            _error = error;
            return 0;
        }

        public static BASSError BASS_ErrorGetCode() => _error;

        /// <summary>
        /// Always succeeds and ignores its arguments, whereas BASS initialises an output device and
        /// fails, for example with BASS_ERROR_ALREADY when that device is already initialised.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win) => Ok();

        public static bool BASS_SetConfig(BASSConfig option, int newValue)
        {
            if (option == BASSConfig.BASS_CONFIG_NET_TIMEOUT) _netTimeoutMs = newValue;
            return Ok();
        }

        /// <summary>
        /// The value is accepted and ignored, as in the pointer form below; only the int form keeps
        /// a value, and only the net timeout.
        /// </summary>
        public static bool BASS_SetConfig(BASSConfig option, bool newValue) => Ok();

        public static bool BASS_SetConfigPtr(BASSConfig option, IntPtr newValue) => Ok();

        /// <summary>The stand-in has no plug-ins to load.</summary>
        public static void BASS_PluginLoadDirectory(string dir)
        {
            Ok();
        }

        #region Channels

        private static bool Find(int handle, out Channel ch)
        {
            ch = Channel.Find(handle);
            return ch != null ? Ok() : Fail(BASSError.BASS_ERROR_HANDLE);
        }

        /// <summary>The volume only matters for local playback, which the stand-in has not.</summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value) => Find(handle, out _);

        /// <summary>Only device 0, no sound, exists for output.</summary>
        public static bool BASS_ChannelSetDevice(int handle, int device)
        {
            if (!Find(handle, out _)) return false;
            return device == 0 ? Ok() : Fail(BASSError.BASS_ERROR_DEVICE);
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            if (!Find(handle, out Channel ch)) return false;
            if (ch.Ended) return Fail(BASSError.BASS_ERROR_START);
            ch.Playing = true;
            return true;
        }

        public static bool BASS_ChannelStop(int handle)
        {
            if (!Find(handle, out Channel ch)) return false;
            ch.Stop();
            return true;
        }

        public static bool BASS_ChannelLock(int handle, bool state)
        {
            if (!Find(handle, out Channel ch)) return false;
            ch.Lock(state);
            return true;
        }

        public static bool BASS_ChannelFree(int handle)
        {
            if (!Find(handle, out Channel ch)) return false;
            ch.Free();
            return true;
        }

        public static bool BASS_StreamFree(int handle) => BASS_ChannelFree(handle);

        /// <summary>Only the end sync exists; it fires once when a network stream runs out.</summary>
        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            if (!Find(handle, out Channel ch)) return 0;
            if (proc == null) return NoHandle(BASSError.BASS_ERROR_ILLPARAM);
            return ch.AddEndSync(proc, user);
        }

        /// <summary>A source that something else (the stand-in ASIO device) feeds.</summary>
        public static int BASS_StreamCreatePush(int freq, int chans, BASSFlag flags, IntPtr user)
        {
            if (freq <= 0 || chans <= 0) return NoHandle(BASSError.BASS_ERROR_ILLPARAM);
            Ok();
            return new Channel(freq, chans, null).Handle;
        }

        /// <summary>
        /// ffmpeg reads the URL at real-time pace and decodes it to 44100 Hz stereo. Waits for the
        /// first data; returns 0 when ffmpeg gives up first or nothing comes within the net timeout.
        /// </summary>
        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            const int rate = 44100, chans = 2;
            // Offset, flags, proc and user are ignored, and the stream is always 44100 Hz stereo
            // float. BASS instead uses the source's own format and honours the flags.
            Process ffmpeg = Ffmpeg.Start($"-nostdin -v error -re -i {Ffmpeg.Quote(url)} -f f32le -ac {chans} -ar {rate} pipe:1", false, true);
            if (ffmpeg == null) return NoHandle(BASSError.BASS_ERROR_FILEOPEN);

            Stream pcm = ffmpeg.StandardOutput.BaseStream;
            var bytes = new byte[rate * chans * 4 / 50];
            var first = Task.Run(() =>
            {
                try { return pcm.Read(bytes, 0, bytes.Length); }
                catch (Exception) { return 0; }
            });
            if (!first.Wait(_netTimeoutMs) || first.Result == 0)
            {
                Ffmpeg.Kill(ffmpeg);
                return NoHandle(first.IsCompleted ? BASSError.BASS_ERROR_FILEOPEN : BASSError.BASS_ERROR_TIMEOUT);
            }

            var ch = new Channel(rate, chans, null);
            ch.Feeder = () => Ffmpeg.Kill(ffmpeg);
            new Thread(() => FeedFromStream(ch, pcm, bytes, first.Result)) { IsBackground = true, Name = "Network stream" }.Start();
            Ok();
            return ch.Handle;
        }

        /// <summary>Hands on whole frames as they come, until the end of pcm.</summary>
        private static void FeedFromStream(Channel ch, Stream pcm, byte[] bytes, int filled)
        {
            var samples = new float[bytes.Length / 4];
            int frame = 4 * ch.Chans;
            while (true)
            {
                int whole = filled - filled % frame;
                if (whole > 0)
                {
                    Buffer.BlockCopy(bytes, 0, samples, 0, whole);
                    ch.Deliver(samples, whole / 4);
                    Buffer.BlockCopy(bytes, whole, bytes, 0, filled - whole);
                    filled -= whole;
                }
                int n;
                try { n = pcm.Read(bytes, filled, bytes.Length - filled); }
                catch (Exception) { n = 0; }
                if (n <= 0) break;
                filled += n;
            }
            ch.ReachedEnd();
        }

        #endregion

        #region Recording device

        /// <summary>
        /// Fixed at one device, unlike BASS, which counts the system's recording devices.
        /// </summary>
        public static int BASS_RecordGetDeviceCount()
        {
            Ok();
            return 1;
        }

        public static bool BASS_RecordGetDeviceInfo(int device, BASS_DEVICEINFO info)
        {
            if (device != 0) return Fail(BASSError.BASS_ERROR_DEVICE);
            info.name = RecordDeviceName;
            info.IsEnabled = true;
            lock (RecordSync) info.IsInitialized = _recordInitialized;
            return Ok();
        }

        public static bool BASS_RecordInit(int device)
        {
            lock (RecordSync)
            {
                if (device != 0) return Fail(BASSError.BASS_ERROR_DEVICE);
                if (_recordInitialized) return Fail(BASSError.BASS_ERROR_ALREADY);
                _recordInitialized = true;
                return Ok();
            }
        }

        /// <summary>The stand-in has one device, which is always the current one.</summary>
        public static bool BASS_RecordSetDevice(int device) => device == 0 ? Ok() : Fail(BASSError.BASS_ERROR_DEVICE);

        /// <summary>
        /// Succeeds even before BASS_RecordInit, whereas BASS fails with BASS_ERROR_INIT when no
        /// recording device is initialised.
        /// </summary>
        public static bool BASS_RecordGetInfo(BASS_RECORDINFO info)
        {
            info.inputs = RecordInputs.Length;
            return Ok();
        }

        public static string BASS_RecordGetInputName(int input)
        {
            if (input < 0 || input >= RecordInputs.Length)
            {
                Fail(BASSError.BASS_ERROR_ILLPARAM);
                return null;
            }
            Ok();
            return RecordInputs[input];
        }

        /// <summary>Every input carries the same stand-in signal, so this only checks.</summary>
        public static bool BASS_RecordSetInput(int input, BASSInput flags, float volume)
        {
            lock (RecordSync)
                if (!_recordInitialized) return Fail(BASSError.BASS_ERROR_INIT);
            // Rejects -1, which BASS takes to mean the master input.
            return input >= 0 && input < RecordInputs.Length ? Ok() : Fail(BASSError.BASS_ERROR_ILLPARAM);
        }

        /// <summary>
        /// Starts a record channel fed by the stand-in signal; proc, when given, sees each chunk
        /// and stops the recording by returning false.
        /// </summary>
        public static int BASS_RecordStart(int freq, int chans, BASSFlag flags, RECORDPROC proc, IntPtr user)
        {
            if (freq <= 0 || chans <= 0) return NoHandle(BASSError.BASS_ERROR_ILLPARAM);
            lock (RecordSync)
            {
                if (!_recordInitialized) return NoHandle(BASSError.BASS_ERROR_INIT);
                var ch = new Channel(freq, chans, null);
                var signal = new StandInSignal(freq, chans, (samples, count) =>
                {
                    ch.Deliver(samples, count);
                    if (proc == null) return true;
                    GCHandle pin = GCHandle.Alloc(samples, GCHandleType.Pinned);
                    try
                    {
                        if (proc(ch.Handle, pin.AddrOfPinnedObject(), count * 4, user)) return true;
                    }
                    finally
                    {
                        pin.Free();
                    }
                    ch.End();
                    return false;
                });
                ch.Feeder = signal.Stop;
                RecordChannels.Add(ch);
                Ok();
                return ch.Handle;
            }
        }

        /// <summary>Uninitialises the current device and frees its record channels.</summary>
        public static bool BASS_RecordFree()
        {
            Channel[] channels;
            lock (RecordSync)
            {
                if (!_recordInitialized) return Fail(BASSError.BASS_ERROR_INIT);
                _recordInitialized = false;
                channels = RecordChannels.ToArray();
                RecordChannels.Clear();
            }
            foreach (Channel ch in channels) ch.Free();
            return Ok();
        }

        #endregion
    }
}

namespace Un4seen.Bass.AddOn.Mix
{
    public static class BassMix
    {
        /// <summary>A split gets every chunk of its source; a channel map is not supported.</summary>
        public static int BASS_Split_StreamCreate(int channel, BASSFlag flags, int[] chanmap)
        {
            Channel source = Channel.Find(channel);
            if (source == null) return Bass.NoHandle(BASSError.BASS_ERROR_HANDLE);
            if (chanmap != null) return Bass.NoHandle(BASSError.BASS_ERROR_ILLPARAM);
            Bass.Ok();
            return new Channel(source.Rate, source.Chans, source).Handle;
        }
    }
}
