/*
 * Tests CentralNotificationHub's timing through a RecordingSender that logs what it is asked to
 * send. Levels are held and flushed within about a second in the order they were posted. Silence
 * notifications go at once. A failing silence send does not stop later ones, and a level still
 * pending when the hub is disposed is sent then. The last test runs the same flow through a
 * RabbitMQ sender on a uniquely named exchange, reading the JSON back from a temporary queue.
 */
using BeldeRa.Actions;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Logger.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Sent is locked on every access because the hub sends from its own thread while the test
        /// polls Count.
        /// </summary>
        private class RecordingSender : INotificationSender
        {
            public readonly List<INotification> Sent = new List<INotification>();
            /// <summary>How long a silence takes to send, and how many silence sends fail first.</summary>
            public int SilenceDelayMs, FailingSilences;
            /// <summary>
            /// Level sends are recorded at once and refuse a cancelled token.
            /// </summary>
            public Task SendAudioLevelNotificationAsync(AudioLevelNotification n, CancellationToken ct) { ct.ThrowIfCancellationRequested(); lock (Sent) Sent.Add(n); return Task.CompletedTask; }
            public async Task SendSilenceNotificationAsync(SilenceNotification n, CancellationToken ct)
            {
                // The delay ignores the token, so a silence send always takes the full
                // SilenceDelayMs.
                await Task.Delay(SilenceDelayMs);
                // The counter is decremented after the comparison. With FailingSilences at 1, the
                // first call sees 1, throws, and leaves 0. Every later call sees 0 or less and
                // records its notification.
                if (FailingSilences-- > 0) throw new InvalidOperationException("The broker is down");
                lock (Sent) Sent.Add(n);
            }
            public void Dispose() { }
            public int Count { get { lock (Sent) return Sent.Count; } }
        }

        private static AudioLevelNotification Level(string name) =>
            new AudioLevelNotification { SourceName = name, LeftLevel = 0.5, RightLevel = 0.25, Timestamp = DateTime.Now };

        [Fact]
        public async Task HubSendsPostedLevelsWithinASecondInOrderWithNoneLost()
        {
            var sender = new RecordingSender();
            using (var hub = new CentralNotificationHub(sender))
            {
                foreach (var name in new[] { "a", "b", "c" })
                    await hub.PostAsync(Level(name));
                // The three levels must be flushed within two seconds of being posted.
                Assert.True(Support.WaitFor(() => sender.Count == 3, 2000), "levels are flushed while the hub runs");

                // Idle for a while, so the timer wins against the pending read, then more levels.
                await Task.Delay(2500);
                foreach (var name in new[] { "d", "e", "f" })
                    await hub.PostAsync(Level(name));
                Assert.True(Support.WaitFor(() => sender.Count == 6, 2000), "no level is lost after an idle flush");

                await hub.PostAsync(new SilenceNotification { LoggerName = "x", Recipients = new List<BeldeRa.Data.Contact>(), IsSilent = true });
                // The silence has a 500 ms limit against the levels' two seconds, since it is not
                // batched.
                Assert.True(Support.WaitFor(() => sender.Count == 7, 500), "silence goes at once");
            }
            // After dispose, all six levels must be present in posting order, across both flushes.
            Assert.Equal(new[] { "a", "b", "c", "d", "e", "f" },
                sender.Sent.OfType<AudioLevelNotification>().Select(n => n.SourceName));
        }

        [Fact]
        public async Task HubSendsLevelsBehindABacklogAfterAFailedSendAndWhenClosed()
        {
            // Thirty silences at 100 ms each keep the sender busy for about three seconds.
            var sender = new RecordingSender { SilenceDelayMs = 100, FailingSilences = 1 };
            using (var hub = new CentralNotificationHub(sender))
            {
                await hub.PostAsync(Level("a"));
                // Three seconds of silences to send keep the queue from ever running empty.
                for (var i = 0; i < 30; i++)
                    await hub.PostAsync(new SilenceNotification { LoggerName = "x" + i, Recipients = new List<BeldeRa.Data.Contact>(), IsSilent = true });
                // The level must still be flushed within two seconds, even though silences are
                // queued the whole time.
                Assert.True(Support.WaitFor(() => { lock (sender.Sent) return sender.Sent.OfType<AudioLevelNotification>().Any(); }, 2000), "the level is flushed after a second");
                // The first silence failed; the next ones are still sent.
                Assert.True(Support.WaitFor(() => { lock (sender.Sent) return sender.Sent.OfType<SilenceNotification>().Any(n => n.LoggerName == "x1"); }, 500));
            }

            // Closed while a level waits for its flush.
            var closing = new RecordingSender();
            using (var hub = new CentralNotificationHub(closing))
            {
                await hub.PostAsync(Level("a"));
                // 300 ms is shorter than the flush interval, so the level is still waiting when
                // the hub is disposed, and it must still be sent.
                await Task.Delay(300);
            }
            Assert.Single(closing.Sent);
        }

        [Fact]
        public async Task RabbitMQSenderPublishesLevelsAndSilenceAsJsonThroughTheHub()
        {
            // A fresh exchange name per run keeps leftover messages from earlier runs out of the
            // queue.
            var exchange = "logger-test-" + Guid.NewGuid().ToString("N");
            var factory = new ConnectionFactory { HostName = "localhost" };
            using (var connection = await factory.CreateConnectionAsync())
            using (var channel = await connection.CreateChannelAsync())
            using (var hub = new CentralNotificationHub(await RabbitMQNotificationSender.CreateAsync("localhost", exchange)))
            {
                // The arguments ask for a server-named, non-durable, exclusive, auto-deleted queue
                // that vanishes with the connection.
                var queue = (await channel.QueueDeclareAsync("", false, true, true)).QueueName;
                await channel.QueueBindAsync(queue, exchange, "");

                foreach (var name in new[] { "a", "b", "c" })
                    await hub.PostAsync(Level(name));
                await hub.PostAsync(new SilenceNotification { LoggerName = "Studio", Message = "Silence", IsSilent = true, DurationSeconds = 5, Recipients = new List<BeldeRa.Data.Contact>() });

                var messages = new List<JObject>();
                Support.WaitFor(() =>
                {
                    // autoAck is true, so each fetched message is removed. BasicGetAsync gives
                    // null while the queue is empty, and the poll simply tries again.
                    var result = channel.BasicGetAsync(queue, true).GetAwaiter().GetResult();
                    if (result != null) messages.Add(JObject.Parse(Encoding.UTF8.GetString(result.Body.ToArray())));
                    return messages.Count == 4;
                }, 3000);

                Assert.Equal(4, messages.Count);
                // Silence goes at once, ahead of the levels that wait for the batch flush.
                Assert.Equal("Studio", (string)messages[0]["LoggerName"]);
                Assert.True((bool)messages[0]["IsSilent"]);
                Assert.Equal(5.0, (double)messages[0]["DurationSeconds"]);
                Assert.Equal(new[] { "a", "b", "c" }, messages.Skip(1).Select(m => (string)m["SourceName"]));
                // 0.25 is the RightLevel set by Level, carried through the JSON unchanged.
                Assert.Equal(0.25, (double)messages[1]["RightLevel"]);
            }
        }
    }
}
