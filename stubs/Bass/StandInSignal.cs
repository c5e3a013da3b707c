// Stands in for the BASS audio library: the signal of the stand-in sound cards (recording device
// and ASIO device), and the ffmpeg runner that the decoders and encoders share.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Un4seen.Bass
{
    internal static class Ffmpeg
    {
        private static readonly Lazy<bool> OnPath = new Lazy<bool>(() =>
            Array.Exists((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator),
                dir => File.Exists(Path.Combine(dir, "ffmpeg")) || File.Exists(Path.Combine(dir, "ffmpeg.exe"))));

        internal static bool Exists => OnPath.Value;

        /// <summary>Starts ffmpeg; stderr goes to ours. Returns null when it cannot be started.</summary>
        internal static Process Start(string args, bool stdin, bool stdout)
        {
            var psi = new ProcessStartInfo("ffmpeg", args)
            {
                UseShellExecute = false,
                RedirectStandardInput = stdin,
                RedirectStandardOutput = stdout,
            };
            try { return Process.Start(psi); }
            catch (Exception) { return null; }
        }

        internal static string Quote(string path) => "\"" + path + "\"";

        internal static void Kill(Process p)
        {
            if (p == null) return;
            try { if (!p.HasExited) p.Kill(); } catch (Exception) { }
            p.Dispose();
        }

        /// <summary>Reads until count bytes or the end; returns how many were read.</summary>
        internal static int ReadFull(Stream s, byte[] buffer, int count)
        {
            int got = 0;
            try
            {
                while (got < count)
                {
                    int n = s.Read(buffer, got, count - got);
                    if (n <= 0) break;
                    got += n;
                }
            }
            catch (Exception) { }
            return got;
        }
    }

    /// <summary>
    /// The signal of a stand-in sound card: the file named by STANDIN_AUDIO_INPUT (read at each
    /// start) from its beginning, then silence; silence throughout when the variable is unset. It
    /// hands chunks of about 20 ms to chunk at real-time pace on its own thread until Stop or until
    /// chunk returns false.
    /// </summary>
    internal sealed class StandInSignal
    {
        private readonly int _rate, _chans;
        private readonly Func<float[], int, bool> _chunk;
        private volatile bool _stop;
        private Process _ffmpeg;

        internal StandInSignal(int rate, int chans, Func<float[], int, bool> chunk)
        {
            _rate = rate;
            _chans = chans;
            _chunk = chunk;
            string file = Environment.GetEnvironmentVariable("STANDIN_AUDIO_INPUT");
            if (!string.IsNullOrEmpty(file))
                _ffmpeg = Ffmpeg.Start($"-nostdin -v error -i {Ffmpeg.Quote(file)} -f f32le -ac {chans} -ar {rate} pipe:1", false, true);
            new Thread(Run) { IsBackground = true, Name = "Stand-in signal" }.Start();
        }

        internal void Stop()
        {
            _stop = true;
            Ffmpeg.Kill(Interlocked.Exchange(ref _ffmpeg, null));
        }

        private void Run()
        {
            int frames = Math.Max(1, _rate / 50);
            var samples = new float[frames * _chans];
            var bytes = new byte[samples.Length * 4];
            Stream pcm = _ffmpeg?.StandardOutput.BaseStream;
            var clock = Stopwatch.StartNew();
            long delivered = 0;
            try
            {
                while (!_stop)
                {
                    long due = (long)(clock.Elapsed.TotalSeconds * _rate) - delivered;
                    if (due < frames)
                    {
                        Thread.Sleep((int)((frames - due) * 1000 / _rate) + 1);
                        continue;
                    }

                    int got = pcm == null ? 0 : Ffmpeg.ReadFull(pcm, bytes, bytes.Length);
                    if (got < bytes.Length)
                    {
                        // The file has ended: silence from here on.
                        pcm = null;
                        Array.Clear(bytes, got, bytes.Length - got);
                    }
                    Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);
                    delivered += frames;
                    if (!_stop && !_chunk(samples, samples.Length)) break;
                }
            }
            finally
            {
                Stop();
            }
        }
    }
}
