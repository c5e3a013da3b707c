/*
 * Checks the two routes by which meter levels leave a running engine. In the first, a manager
 * given a ZmqAudioLevelPublisher sends two-frame messages, a category then a JSON body, to a local
 * TCP endpoint. Only engines with a ZmqCategory are expected to publish. In the second, a LoggerUI
 * panel's PeakMeter controls follow the bound engine. Both tests feed the engine the audio named
 * by STANDIN_AUDIO_INPUT and expect peaks between -7 and -5 dB.
 */
using BeldeRa;
using BeldeRa.Actions;
using BeldeRa.Data;
using BeldeRa.Levels;
using BeldeRa.logger;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UI;
using Xunit;

namespace Logger.Tests
{
    public class LevelsTests
    {
        [Fact]
        public async Task LevelsOfAnEngineWithACategoryReachItsSubscribers()
        {
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", Support.MakeAudio(Support.Tone, 20));
            // A random port from 26000 to 26999 keeps separate runs from sharing an endpoint.
            var endpoint = "tcp://127.0.0.1:" + (26000 + new Random().Next(1000));
            var hub = new CentralNotificationHub(new DirectNotificationSender(new Email(), new List<Contact>()));
            var manager = new LoggerEngineManager(hub, new ZmqAudioLevelPublisher(endpoint));
            using (var subscriber = new SubscriberSocket())
            {
                subscriber.Connect(endpoint);
                // An empty prefix subscribes to every topic, so any message from the uncategorised
                // second engine would also arrive and fail the category check.
                subscriber.Subscribe("");
                var studio = Support.DeviceLogger(Support.NewFolder(), 0, 3600);
                studio.ZmqCategory = "studio";
                studio.ZmqName = "A";
                manager.AddEngine(new WindowsAudioLoggerEngine(studio));
                // This engine has no ZmqCategory and must publish nothing.
                manager.AddEngine(new WindowsAudioLoggerEngine(Support.DeviceLogger(Support.NewFolder(), 0, 3600)));
                await manager.StartAllAsync();

                var messages = new List<(string Category, JObject Body)>();
                var until = DateTime.Now.AddSeconds(2.5);
                while (DateTime.Now < until)
                {
                    // The 200 ms timeout lets the loop notice the 2.5 s deadline. Once a category
                    // frame arrives, the body frame is read straight after it.
                    if (subscriber.TryReceiveFrameString(TimeSpan.FromMilliseconds(200), out var category))
                        messages.Add((category, JObject.Parse(subscriber.ReceiveFrameString())));
                }
                await manager.StopAllAsync();
                manager.Dispose();

                // Ten messages in 2.5 s means at least four a second.
                Assert.True(messages.Count >= 10, $"several a second, got {messages.Count}");
                Assert.All(messages, m => Assert.Equal("studio", m.Category));
                Assert.All(messages, m => Assert.Equal("A", (string)m.Body["Name"]));
                // The last message is read, after the level has settled.
                Assert.InRange((double)messages[messages.Count - 1].Body["PeakLeft"], -7.0, -5.0);
            }
        }

        [Fact]
        public void LevelsOfAnEngineBoundToAPanelReachItsMeters()
        {
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_INPUT", Support.MakeAudio(Support.Tone, 20));
            Support.RunSta(() =>
            {
                var engine = new WindowsAudioLoggerEngine(Support.DeviceLogger(Support.NewFolder(), 0, 3600));
                using (var panel = new LoggerUI())
                {
                    // Forces the panel's handle to exist before the engine is bound to it.
                    panel.CreateControl();
                    panel.InitializeEngine(engine);
                    var left = (PeakMeter)panel.Controls.Find("peakMeterLeft", true)[0];
                    var right = (PeakMeter)panel.Controls.Find("peakMeterRight", true)[0];
                    // The meters start below -100 dB, so a later reading above -7 dB shows that
                    // updates arrived.
                    Assert.True(left.ValueDB < -100);

                    engine.StartAsync(System.Threading.CancellationToken.None).Wait();
                    // The meters are read through Support.Pump with a 3000 ms limit, and the
                    // result must be true.
                    Assert.True(Support.Pump(() => left.ValueDB > -7 && right.ValueDB > -7, 3000));
                    Assert.InRange(left.ValueDB, -7.0, -5.0);
                    engine.StopAsync().Wait();
                    engine.Dispose();
                }
            });
        }
    }
}
