/*
 * Runs an icecast2 server from the icecast.xml copied next to the test binaries, and starts an
 * engine set to push to its /live mount on port 8000. ffmpeg then captures three seconds from the
 * mount. The capture must be MP3 at the expected loudness. The engine's local recording must still
 * be written as WAV beside the stream.
 */
using BeldeRa.logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Logger.Tests
{
    public class PushStreamingTests
    {
        [Fact]
        public async Task LoggerPushingToIcecastIsHeardOnTheMount()
        {
            Directory.CreateDirectory("/tmp/logger-tests-icecast");
            Support.Run("chmod", "777 /tmp/logger-tests-icecast");
            var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icecast.xml");
            var icecast = Process.Start(new ProcessStartInfo("icecast2", $"-c \"{config}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", Support.MakeAudio(Support.Tone, 30));
                var folder = Support.NewFolder();
                var settings = Support.DeviceLogger(folder, 0, 3600);
                settings.PushToStreamingServer = true;
                settings.PushServerType = 1;
                settings.PushServerAddress = "127.0.0.1";
                settings.PushServerPort = 8000;
                // The engine must be accepted as a source on the mount, so this password has to
                // match what icecast.xml sets.
                settings.PushServerPassword = "hackme";
                settings.PushServerMountPoint = "/live";
                settings.PushServerBitRate = 128;
                var manager = await RecordingTests.StartAsync(new WindowsAudioLoggerEngine(settings));

                var heard = Path.Combine(Support.NewFolder(), "heard.mp3");
                // The mount counts as up once ffprobe reads it with no error output. Each probe is
                // given 5000 ms, and the probes repeat for up to ten seconds.
                Assert.True(Support.WaitFor(() => Support.Run("ffprobe", "-v error http://127.0.0.1:8000/live", 5000).Length == 0, 10000), "the mount is up");
                // -c copy stores the stream without re-encoding, so the probe sees the format the
                // engine pushed.
                Support.Run("ffmpeg", $"-v error -i http://127.0.0.1:8000/live -t 3 -c copy \"{heard}\"");
                await RecordingTests.StopAsync(manager);

                Assert.Equal("mp3", Support.Probe(heard)?.Format);
                // The band is wider than the -7 to -5 dB used for WAV recordings elsewhere, since
                // this audio has been through the MP3 encoder.
                Assert.InRange(Support.MaxVolume(heard), -8.0, -4.0);
                // Recording goes on beside the stream.
                Assert.Equal("wav", Support.Probe(Directory.GetFiles(folder)[0])?.Format);
            }
            finally
            {
                icecast.Kill();
                // Waiting for exit after Kill makes sure the server has ended before the next test
                // runs.
                icecast.WaitForExit();
            }
        }
    }
}
