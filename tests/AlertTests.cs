/*
 * Checks that silence alerts and audio-restored notices reach every contact linked to a logger by
 * real SMTP, and no one else. An aiosmtpd server started through python3 stores each received
 * message as a file in a Maildir-style folder. The logger is saved with two of three contacts
 * linked, then run on audio that has a gap. The test waits for the mails and groups them by the
 * X-RcptTo header the handler adds. Each linked address must get one alert and one cleared mail,
 * both from the configured sender.
 */
using BeldeRa.Actions;
using BeldeRa.Data;
using BeldeRa.logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Logger.Tests
{
    public class AlertTests
    {
        /// <summary>
        /// Splits a raw message at its first blank line and keeps everything after it, decoding
        /// base64 bodies as UTF-8. With a count of 2, blank lines inside the body stay in it. A
        /// message with no blank line has no index 1 and throws.
        /// </summary>
        private static string Body(string mail)
        {
            var body = mail.Split(new[] { "\n\n" }, 2, StringSplitOptions.None)[1];
            return mail.Contains("Content-Transfer-Encoding: base64") ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body;
        }

        [Fact]
        public async Task SilenceAlertAndRestoreAreMailedToEachLinkedContact()
        {
            Support.ResetDatabase();
            var mailbox = Path.Combine(Support.NewFolder(), "mail");
            // Picks a port from 25000 to 25999 so that runs close together are less likely to
            // clash on one port.
            var port = 25000 + new Random().Next(1000);
            // The server process is killed in the finally block, so it does not outlive a failing
            // assertion.
            var sink = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox \"{mailbox}\"") { UseShellExecute = false });
            try
            {
                var settings = Support.DeviceLogger(Support.NewFolder(), 0, 3600);
                settings.Description = "Studio A";
                var id = await Cache.SaveSettings(settings, false);
                // The engine is built from these settings, so they must carry the stored id under
                // which the contacts are linked below.
                settings.Id = id;
                foreach (var name in new[] { "alice", "bob", "carol" })
                {
                    var contact = await Cache.SaveContactAsync(new Contact { FullName = name, EmailAddress = name + "@example.com" }, false);
                    // Carol is saved but never linked. Four mails in total, two each for alice and
                    // bob, show that unlinked contacts get nothing.
                    if (name != "carol") await Cache.AssignContactToLoggerAsync(id, contact);
                }

                // Tone, four seconds of silence (the limit is two), then the tone again.
                Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", Support.MakeAudio($"if(between(t\\,1\\,5)\\,0\\,{Support.Tone})", 20));
                var email = new Email { Host = "127.0.0.1", Port = port, From = "logger@example.com" };
                // The sender gets an empty contact list, so the recipients that show up in the
                // mailbox must come from the logger's stored links.
                var manager = new LoggerEngineManager(new CentralNotificationHub(new DirectNotificationSender(email, new List<Contact>())));
                manager.AddEngine(new WindowsAudioLoggerEngine(settings));
                await manager.StartAllAsync();

                var inbox = Path.Combine(mailbox, "new");
                // The wait result is ignored. The exact count of four is checked after the engines
                // stop, which also catches any extra mail.
                Support.WaitFor(() => Directory.Exists(inbox) && Directory.GetFiles(inbox).Length >= 4, 15000);
                await manager.StopAllAsync();
                manager.Dispose();

                var mails = Directory.GetFiles(inbox).Select(File.ReadAllText).ToList();
                Assert.Equal(4, mails.Count);
                foreach (var to in new[] { "alice@example.com", "bob@example.com" })
                {
                    // aiosmtpd's mailbox handler writes the envelope recipient into an X-RcptTo
                    // header, which is what separates one contact's copies from another's.
                    var theirs = mails.Where(m => m.Contains("X-RcptTo: " + to)).ToList();
                    Assert.Equal(2, theirs.Count);
                    // The body may arrive base64-encoded, so it is decoded through Body before the
                    // logger description is looked for.
                    Assert.Contains(theirs, m => m.Contains("Subject: [Alert] Silence detected: ") && Body(m).Contains("Silence detected on 'Studio A'"));
                    Assert.Contains(theirs, m => m.Contains("Subject: [Cleared] Audio has restored"));
                    Assert.All(theirs, m => Assert.Contains("X-MailFrom: logger@example.com", m));
                }
            }
            finally
            {
                sink.Kill();
            }
        }
    }
}
