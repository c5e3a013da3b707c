/*
 * Records audio end to end through LoggerEngineManager. StartAsync and StopAsync build, start,
 * stop and dispose a manager as the main window does, and PushStreamingTests uses them too. One
 * test checks that a device logger writes whole two-second segment files with matching index rows.
 * Another checks that Dispose returns on a blocked UI thread. A third covers an ASIO logger next
 * to one whose device is missing. The last covers a stream logger that reconnects after its HTTP
 * source returns and keeps writing the same file.
 */
using BeldeRa.Actions;
using BeldeRa.Data;
using BeldeRa.logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Logger.Tests
{
    public class RecordingTests
    {
        /// <summary>A manager as the main window builds it, with the given engines started.</summary>
        internal static async Task<LoggerEngineManager> StartAsync(params IAudioLoggerEngine[] engines)
        {
            // The notification hub gets a mail sender built from an empty Email and no contacts.
            var hub = new CentralNotificationHub(new DirectNotificationSender(new Email(), new List<Contact>()));
            var manager = new LoggerEngineManager(hub);
            foreach (var engine in engines)
                manager.AddEngine(engine);
            await manager.StartAllAsync();
            return manager;
        }

        internal static async Task StopAsync(LoggerEngineManager manager)
        {
            await manager.StopAllAsync();
            // The manager is only disposed after StopAllAsync has finished.
            manager.Dispose();
        }

        [Fact]
        public async Task DeviceLoggerWritesWholeSegmentFilesAndIndexRows()
        {
            Support.ResetDatabase();
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", Support.MakeAudio(Support.Tone, 20));
            var folder = Support.NewFolder();
            var settings = Support.DeviceLogger(folder);
            // Segment rows are keyed by this id, which the lookups below use.
            settings.Id = 3;
            var manager = await StartAsync(new WindowsAudioLoggerEngine(settings));

            // .Result blocks inside the predicate. The wait ends once two index rows exist, or
            // after eight seconds.
            Assert.True(Support.WaitFor(() => Cache.GetLoggerSegments(3).Result.Count() >= 2, 8000));
            await StopAsync(manager);

            var rows = (await Cache.GetLoggerSegments(3)).ToList();
            // Newest first; the second file is the first one that covers a whole segment.
            var whole = rows[0];
            Assert.Equal(TimeSpan.FromSeconds(2), whole.end_date - whole.start_date);
            // The file name ends in the segment start as eight date digits, an underscore, six
            // time digits and " UTC.wav".
            Assert.Matches(@"\d{8}_\d{6} UTC\.wav$", whole.filename);
            var probe = Support.Probe(whole.filename);
            Assert.Equal("wav", probe?.Format);
            Assert.InRange(probe.Value.Duration, 1.9, 2.1);
            Assert.InRange(Support.MaxVolume(whole.filename), -7.0, -5.0);
            // The first 15 characters of the file name must equal the row's start_date in UTC,
            // formatted the same way.
            Assert.Equal(whole.start_date.ToUniversalTime().ToString("yyyyMMdd_HHmmss"), Path.GetFileName(whole.filename).Substring(0, 15));
        }

        [Fact]
        public void LoggerStartedAndDisposedOnTheUiThreadStops()
        {
            // Setting the variable to null removes it for this process.
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", null);
            var engine = new WindowsAudioLoggerEngine(Support.DeviceLogger(Support.NewFolder(), 0, 3600));
            var thread = new Thread(() =>
            {
                // With a WinForms synchronization context installed, the engine's work captured on
                // this thread can only come back through its message loop, which the Sleep and
                // Dispose calls never run.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                engine.StartAsync(CancellationToken.None).Wait();
                // The window is busy past the silence monitor's next check.
                Thread.Sleep(1500);
                // Dispose is called while the thread still has not pumped any messages, and it
                // must return within the ten seconds given to Join.
                engine.Dispose();
            }) { IsBackground = true };
            // The apartment state must be set before Start, or it cannot be changed.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(10000), "Dispose returns");
        }

        [Fact]
        public async Task AsioLoggerWritesAWholeFileAndAMissingAsioDeviceGivesNoHandle()
        {
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", Support.MakeAudio(Support.Tone, 20));
            var folder = Support.NewFolder();
            var engine = new ASIOAudioLoggerEngine(Support.DeviceLogger(folder, 0, 3600, 10000));
            // The two engines differ only in the last DeviceLogger argument. The second one is
            // expected to find no ASIO device.
            var missing = new ASIOAudioLoggerEngine(Support.DeviceLogger(Support.NewFolder(), 0, 3600, 10005));
            var errors = new List<string>();
            missing.LoggerErrorOccurred += (s, e) => errors.Add(e.ErrorMessage);

            var manager = await StartAsync(engine, missing);
            await Task.Delay(3000);
            await StopAsync(manager);

            var probe = Support.Probe(Directory.GetFiles(folder).Single());
            Assert.Equal("wav", probe?.Format);
            // The engine ran for about three seconds, and the 3600 argument keeps everything in
            // one file, so a single file of 2.5 to 3.5 seconds is expected.
            Assert.InRange(probe.Value.Duration, 2.5, 3.5);
            Assert.Contains("Failed to obtain audio handle.", errors);
        }

        [Fact]
        public async Task StreamLoggerRecordsAServedFileAndReconnectsWhenTheServerComesBack()
        {
            var served = Support.NewFolder();
            // ffmpeg renders three seconds of stereo, 44.1 kHz audio from Support.Tone's
            // expression into an MP3 for the HTTP server to serve.
            Support.Run("ffmpeg", $"-v error -f lavfi -i \"aevalsrc=exprs='{Support.Tone}':d=3:s=44100:c=stereo\" \"{Path.Combine(served, "tone.mp3")}\"");
            var port = 18000 + new Random().Next(1000);
            // Wrapped in a function so the server can be started again later on the same port and
            // folder.
            Func<Process> serve = () => Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{served}\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            var server = serve();
            // Waits up to five seconds until ffprobe can read the served file with no error
            // output.
            Support.WaitFor(() => Support.Run("ffprobe", $"-v error http://127.0.0.1:{port}/tone.mp3").Length == 0, 5000);

            var folder = Support.NewFolder();
            var settings = Support.DeviceLogger(folder, 0, 3600);
            settings.Type = 1;
            settings.StreamingUrl = $"http://127.0.0.1:{port}/tone.mp3";
            var engine = new StreamingAudioLoggerEngine(settings);
            var statuses = new List<string>();
            // Status events may be raised off the test thread, so the list is locked on both
            // sides.
            engine.LoggerStatusUpdated += (s, e) => { lock (statuses) statuses.Add(e.Message); };
            var manager = await StartAsync(engine);

            // The server goes away while the file plays; its end starts the reconnection tries.
            server.Kill();
            // The server is restarted only after the second of the five attempts, so the
            // reconnection has already been retried once.
            Assert.True(Support.WaitFor(() => { lock (statuses) return statuses.Contains("Reconnection attempt 2 of 5..."); }, 10000));
            server = serve();
            Assert.True(Support.WaitFor(() => { lock (statuses) return statuses.Contains("Reconnected"); }, 5000));
            // Records for another 1.5 seconds after reconnecting, so the second play reaches the
            // file.
            await Task.Delay(1500);
            await StopAsync(manager);
            server.Kill();

            // A single file shows that reconnecting kept writing to the same recording rather than
            // starting a new one.
            var probe = Support.Probe(Directory.GetFiles(folder).Single());
            Assert.Equal("wav", probe?.Format);
            // The whole first play and part of the second went into the same file.
            Assert.InRange(probe.Value.Duration, 4.0, 7.0);
            Assert.InRange(Support.MaxVolume(Directory.GetFiles(folder).Single()), -7.0, -5.0);
            // This status marks the moment the drop was detected, before the numbered attempts.
            Assert.Contains("Connection dropped, attempting reconnection...", statuses);
        }
    }
}
