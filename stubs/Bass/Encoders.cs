// Stands in for the BASS audio library: the encoder classes of its .NET helpers. WAV files are
// written here; the other formats are encoded by ffmpeg, fed through its stdin.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Un4seen.Bass.Misc
{
    public delegate void ENCODEPROC(int handle, int channel, IntPtr buffer, int length, IntPtr user);

    /// <summary>
    /// An encoder is a sink of its channel while active. Start opens OutputFile anew in the
    /// channel's format; Stop detaches and closes the file whole. With OutputFile null the encoded
    /// bytes go to EncodedDataHandler instead.
    /// </summary>
    public abstract class BaseEncoder : ISink, IDisposable
    {
        private readonly object _sync = new object();
        private int _handle;
        private Channel _channel;
        private volatile bool _active;
        private Process _ffmpeg;
        private Stream _stdin;
        private Thread _reader;
        private byte[] _bytes = new byte[0];

        protected BaseEncoder(int channel)
        {
            _handle = channel;
        }

        /// <summary>Setting it while active moves the running encoder, file and all, to that channel.</summary>
        public int ChannelHandle
        {
            get { return _handle; }
            set
            {
                lock (_sync)
                {
                    _handle = value;
                    if (!_active) return;
                    _channel?.RemoveSink(this);
                    _channel = Channel.Find(value);
                    _channel?.AddSink(this);
                }
            }
        }

        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        public bool UseAsyncQueue { get; set; }
        public virtual bool EncoderExists => Ffmpeg.Exists;
        public bool IsActive => _active;

        /// <summary>
        /// With OutputFile null, gets each block of encoded bytes (buffer, count) on the encoder's
        /// reader thread; the buffer is reused once it returns.
        /// </summary>
        internal Action<byte[], int> EncodedDataHandler { get; set; }

        /// <summary>ffmpeg's codec and format arguments, for the encoders that use it.</summary>
        internal virtual string CodecArgs => null;

        /// <summary>proc and paused are not used: callers pass null and false.</summary>
        public bool Start(ENCODEPROC proc, IntPtr user, bool paused)
        {
            lock (_sync)
            {
                if (_active) return Bass.Fail(BASSError.BASS_ERROR_ALREADY);
                Channel ch = Channel.Find(_handle);
                if (ch == null) return Bass.Fail(BASSError.BASS_ERROR_HANDLE);
                if (!Open(ch.Rate, ch.Chans)) return Bass.Fail(BASSError.BASS_ERROR_CREATE);
                _channel = ch;
                _active = true;
                ch.AddSink(this);
                return Bass.Ok();
            }
        }

        public bool Stop() => Stop(true);

        /// <summary>There is no queue, so queue makes no difference.</summary>
        public bool Stop(bool queue)
        {
            lock (_sync)
            {
                if (!_active) return Bass.Ok();
                _active = false;
                _channel?.RemoveSink(this);
                _channel = null;
                Close();
                return Bass.Ok();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        void ISink.Receive(float[] buffer, int count)
        {
            lock (_sync)
            {
                if (_active) Write(buffer, count);
            }
        }

        internal virtual bool Open(int rate, int chans)
        {
            bool toPipe = OutputFile == null;
            string output = toPipe ? "pipe:1" : Ffmpeg.Quote(OutputFile);
            _ffmpeg = Ffmpeg.Start($"-v error -y -f f32le -ar {rate} -ac {chans} -i pipe:0 {CodecArgs} {output}", true, toPipe);
            if (_ffmpeg == null) return false;
            _stdin = _ffmpeg.StandardInput.BaseStream;
            if (toPipe)
            {
                Stream encoded = _ffmpeg.StandardOutput.BaseStream;
                _reader = new Thread(() => ReadEncoded(encoded)) { IsBackground = true, Name = "Encoder output" };
                _reader.Start();
            }
            return true;
        }

        private void ReadEncoded(Stream encoded)
        {
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = encoded.Read(buffer, 0, buffer.Length)) > 0)
                {
                    try { EncodedDataHandler?.Invoke(buffer, n); }
                    catch (Exception) { /* the receiver's fault must not end the encoder */ }
                }
            }
            catch (IOException) { }
        }

        internal virtual void Write(float[] buffer, int count)
        {
            if (_stdin == null) return;
            if (_bytes.Length < count * 4) _bytes = new byte[count * 4];
            Buffer.BlockCopy(buffer, 0, _bytes, 0, count * 4);
            try { _stdin.Write(_bytes, 0, count * 4); }
            catch (IOException) { _stdin = null; /* ffmpeg has gone */ }
        }

        /// <summary>Ends ffmpeg's input and waits for it to finish the file.</summary>
        internal virtual void Close()
        {
            try { _ffmpeg.StandardInput.Close(); } catch (Exception) { }
            _ffmpeg.WaitForExit();
            _reader?.Join();
            _ffmpeg.Dispose();
            _ffmpeg = null;
            _stdin = null;
            _reader = null;
        }
    }

    /// <summary>Writes 16-bit PCM RIFF WAV files itself.</summary>
    public class EncoderWAV : BaseEncoder
    {
        private FileStream _file;
        private long _dataStart;
        private byte[] _pcm = new byte[0];

        public EncoderWAV(int channel) : base(channel)
        {
        }

        /// <summary>Adds a LIST/INFO chunk naming the software and the date.</summary>
        public bool WAV_AddRiffInfo { get; set; }

        public override bool EncoderExists => true;

        internal override bool Open(int rate, int chans)
        {
            if (OutputFile == null) return false;
            try
            {
                _file = new FileStream(OutputFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            catch (Exception)
            {
                return false;
            }
            var w = new BinaryWriter(_file, Encoding.ASCII, true);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(0u);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16u);
            w.Write((ushort)1);
            w.Write((ushort)chans);
            w.Write((uint)rate);
            w.Write((uint)(rate * chans * 2));
            w.Write((ushort)(chans * 2));
            w.Write((ushort)16);
            if (WAV_AddRiffInfo)
            {
                byte[] software = InfoText("Stand-in WAV writer");
                byte[] date = InfoText(DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                w.Write(Encoding.ASCII.GetBytes("LIST"));
                w.Write((uint)(4 + 8 + software.Length + 8 + date.Length));
                w.Write(Encoding.ASCII.GetBytes("INFOISFT"));
                w.Write((uint)software.Length);
                w.Write(software);
                w.Write(Encoding.ASCII.GetBytes("ICRD"));
                w.Write((uint)date.Length);
                w.Write(date);
            }
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(0u);
            w.Flush();
            _dataStart = _file.Position;
            return true;
        }

        /// <summary>Zero-terminated and padded to an even length.</summary>
        private static byte[] InfoText(string text)
        {
            var bytes = new byte[(text.Length + 2) & ~1];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        internal override void Write(float[] buffer, int count)
        {
            if (_pcm.Length < count * 2) _pcm = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                float x = Math.Max(-1f, Math.Min(1f, buffer[i]));
                short s = (short)Math.Round(x * 32767f);
                _pcm[2 * i] = (byte)s;
                _pcm[2 * i + 1] = (byte)(s >> 8);
            }
            _file.Write(_pcm, 0, count * 2);
        }

        /// <summary>Writes the RIFF and data sizes into the header.</summary>
        internal override void Close()
        {
            long end = _file.Position;
            var w = new BinaryWriter(_file, Encoding.ASCII, true);
            _file.Position = 4;
            w.Write((uint)(end - 8));
            _file.Position = _dataStart - 4;
            w.Write((uint)(end - _dataStart));
            w.Flush();
            _file.Dispose();
            _file = null;
        }
    }

    public class EncoderBassEnc_Mp3 : BaseEncoder
    {
        public enum LAMEMode
        {
            CBR,
        }

        public EncoderBassEnc_Mp3(int channel) : base(channel)
        {
        }

        public int LAME_Bitrate { get; set; } = 128;
        /// <summary>CBR, the only mode, is what libmp3lame does with -b:a.</summary>
        public LAMEMode LAME_Mode { get; set; }

        internal override string CodecArgs => $"-c:a libmp3lame -b:a {LAME_Bitrate}k -f mp3";
    }

    public class EncoderBassEnc_Aac : BaseEncoder
    {
        public enum AACProfile
        {
            AAC,
        }

        public EncoderBassEnc_Aac(int channel) : base(channel)
        {
        }

        public int FDKAAC_ConstantBitrate { get; set; } = 128;
        /// <summary>AAC, the only profile, is AAC-LC.</summary>
        public AACProfile FDKAAC_Profile { get; set; }

        internal override string CodecArgs => $"-c:a aac -profile:a aac_low -b:a {FDKAAC_ConstantBitrate}k -f mp4";
    }

    public class EncoderBassEnc_Ogg : BaseEncoder
    {
        public EncoderBassEnc_Ogg(int channel) : base(channel)
        {
        }

        public int OGG_Bitrate { get; set; } = 128;

        internal override string CodecArgs => $"-c:a libvorbis -b:a {OGG_Bitrate}k -f ogg";
    }

    public class EncoderBassEnc_Opus : BaseEncoder
    {
        public enum OPUSMode
        {
            VBR,
        }

        public EncoderBassEnc_Opus(int channel) : base(channel)
        {
        }

        public int OPUS_Bitrate { get; set; } = 128;
        /// <summary>VBR is the only mode.</summary>
        public OPUSMode OPUS_Mode { get; set; }

        /// <summary>Opus takes 48000 Hz, not 44100, so ffmpeg resamples.</summary>
        internal override string CodecArgs => $"-c:a libopus -b:a {OPUS_Bitrate}k -vbr on -ar 48000 -f opus";
    }

    public class EncoderBassEnc_Flac : BaseEncoder
    {
        public EncoderBassEnc_Flac(int channel) : base(channel)
        {
        }

        internal override string CodecArgs => "-c:a flac -f flac";
    }
}
