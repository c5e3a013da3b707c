/*
 * Test helpers that reset the program's database, make input audio with ffmpeg, measure output
 * files with ffprobe and volumedetect, poll for conditions, and run WinForms code on an STA thread
 * while pumping its messages. Run is the one process launcher; MakeAudio, Probe and MaxVolume each
 * parse text from its combined output. DeviceLogger builds the Settings for a logger that writes
 * into a given folder.
 */
using BeldeRa.Data;
using BeldeRa.logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test shares the one database, the audio stand-in and the settings, so none runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Logger.Tests
{
    internal static class Support
    {
        public static readonly string DataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brasatec", "Logger");

        /// <summary>Starts from an empty database with the schema the program makes at start.</summary>
        public static void ResetDatabase()
        {
            // The -wal and -shm files go with cache.db, so no stale journal from an earlier run
            // sits beside the new file. A missing file is not an error as long as the folder
            // exists.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
                File.Delete(Path.Combine(DataFolder, "cache.db" + suffix));
            SchemaSynchronizer.EnsureSchema(typeof(Contact), typeof(Settings), typeof(log_index), typeof(LoggerContact));
        }

        public static string NewFolder()
        {
            // A hyphen-free GUID per call keeps each test's files apart. Nothing here deletes the
            // folder afterwards.
            var path = Path.Combine(Path.GetTempPath(), "logger-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes a stereo 44.1 kHz WAV from an ffmpeg aevalsrc expression (commas escaped).</summary>
        public static string MakeAudio(string expression, double seconds)
        {
            var path = Path.Combine(NewFolder(), "input.wav");
            // -y overwrites without asking. For example, Tone with 2 seconds gives 88200 samples
            // per channel.
            Run("ffmpeg", $"-v error -y -f lavfi -i \"aevalsrc=exprs='{expression}':d={seconds}:s=44100:c=stereo\" \"{path}\"");
            return path;
        }

        /// <summary>A tone at about -6 dBFS.</summary>
        public const string Tone = "0.5*sin(2*PI*440*t)";

        public static string Run(string file, string arguments, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                // Reading stderr asynchronously while stdout is read keeps the child from blocking
                // on a full stderr pipe while this thread waits on stdout.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(timeoutMs);
                // Both streams are joined, so callers can search either one; volumedetect's
                // report, for instance, is found in this text.
                return output + error.Result;
            }
        }

        /// <summary>ffprobe's format name and duration in seconds; an unreadable file gives null.</summary>
        public static (string Format, double Duration)? Probe(string path)
        {
            var output = Run("ffprobe", $"-v error -show_entries format=format_name,duration -of default=nw=1 \"{path}\"");
            string format = null;
            double duration = 0;
            foreach (var line in output.Split('\n'))
            {
                // 12 is the length of "format_name=".
                if (line.StartsWith("format_name=")) format = line.Substring(12).Trim();
                // 9 is the length of "duration=". Invariant culture lets "12.5" parse under any
                // locale, and a failed parse leaves duration at 0.
                if (line.StartsWith("duration=")) double.TryParse(line.Substring(9), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration);
            }
            // Null only when no format_name line appears; a format without a duration gives 0.
            return format == null ? ((string, double)?)null : (format, duration);
        }

        /// <summary>The loudest sample of a file in dB, as ffmpeg's volumedetect reports it.</summary>
        public static double MaxVolume(string path)
        {
            var output = Run("ffmpeg", $"-i \"{path}\" -af volumedetect -f null -");
            var at = output.IndexOf("max_volume:", StringComparison.Ordinal);
            // 11 is the length of "max_volume:". Taking the first word turns " -6.0 dB" into -6.0.
            var text = output.Substring(at + 11).Trim().Split(' ')[0];
            return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            // A last check after the deadline counts a condition that turned true during the final
            // sleep.
            return condition();
        }

        /// <summary>Runs the action on an STA thread, as WinForms wants.</summary>
        public static void RunSta(Action action)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                // The exception is stored and rethrown after Join, because an unhandled exception
                // on this thread would end the process instead of failing the test.
                try { action(); }
                catch (Exception ex) { failure = ex; }
            });
            // Apartment state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null) throw new Exception("Failed on the UI thread", failure);
        }

        /// <summary>Processes window messages until the condition holds or the time is up.</summary>
        public static bool Pump(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                // DoEvents only handles this thread's queue, so Pump belongs inside RunSta on the
                // thread that owns the forms.
                Application.DoEvents();
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// With these defaults a segment lasts 2 seconds. Tone's level of about -6 lies far above
        /// the -35 silence threshold.
        /// </summary>
        public static Settings DeviceLogger(string folder, byte loggerType = 0, int segmentSeconds = 2, int device = 0) => new Settings
        {
            Description = "Test logger",
            Type = 0,
            Device = device,
            Input = -1,
            FolderPath = folder,
            LoggerType = loggerType,
            SegmentDurationSeconds = segmentSeconds,
            SilenceThreshold = -35m,
            SilenceDetectionSeconds = 2m,
            ArchiveDays = 0
        };
    }
}
