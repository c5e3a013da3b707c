using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using System;

namespace BeldeRa.Levels
{
    /// <summary>
    /// Publishes audio levels on a ZeroMQ PUB socket. Each message is two frames: the category,
    /// which subscribers filter on, then the logger name and levels as JSON.
    /// </summary>
    public class ZmqAudioLevelPublisher : IDisposable
    {
        private readonly PublisherSocket _socket;
        // NetMQ sockets are not thread-safe, and every engine posts from its own thread.
        private readonly object _sync = new object();

        public ZmqAudioLevelPublisher(string endpoint)
        {
            _socket = new PublisherSocket();
            _socket.Bind(endpoint);
        }

        public void PostLevel(string category, string name, double rmsLeft, double rmsRight, double peakLeft, double peakRight)
        {
            var json = JsonConvert.SerializeObject(new
            {
                Name = name,
                RmsLeft = rmsLeft,
                RmsRight = rmsRight,
                PeakLeft = peakLeft,
                PeakRight = peakRight
            });
            lock (_sync)
            {
                _socket.SendMoreFrame(category).SendFrame(json);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _socket.Dispose();
            }
        }
    }
}
