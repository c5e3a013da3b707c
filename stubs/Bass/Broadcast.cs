// Stands in for the broadcast part of the BASS audio library: sends the MP3 bytes of a streaming
// encoder to an Icecast or SHOUTcast (v1) server over the real source protocols.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Un4seen.Bass.Misc
{
    /// <summary>A server that takes a source stream; owns the socket of the current connection.</summary>
    public abstract class StreamingServer
    {
        private readonly object _lock = new object();
        private Socket _socket;

        protected StreamingServer(BaseEncoder encoder) { Encoder = encoder; }

        internal BaseEncoder Encoder { get; }
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string Password { get; set; }
        public bool PublicFlag { get; set; }

        /// <summary>Sends the source request on a connected socket; throws when the server refuses.</summary>
        internal abstract void Handshake(Socket socket, string title, string url);

        internal abstract int SourcePort { get; }

        /// <summary>Connects and does the handshake; returns null when that fails.</summary>
        internal Socket Open(string title, string url)
        {
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(ServerAddress, SourcePort).Wait(5000))
                    throw new TimeoutException();
                Socket s = client.Client;
                s.ReceiveTimeout = 5000;
                s.SendTimeout = 10000;
                Handshake(s, title, url);
                return s;
            }
            catch (Exception)
            {
                client.Close();
                return null;
            }
        }

        /// <summary>Makes s the current connection.</summary>
        internal void Attach(Socket s)
        {
            lock (_lock) { _socket?.Close(); _socket = s; }
        }

        /// <summary>Writes to the current connection; false when there is none or the write fails.</summary>
        internal bool Send(byte[] data, int count)
        {
            Socket s;
            lock (_lock) s = _socket;
            if (s == null) return false;
            try
            {
                for (int sent = 0; sent < count;) sent += s.Send(data, sent, count - sent, SocketFlags.None);
                return true;
            }
            catch (Exception) { return false; }
        }

        public void Disconnect()
        {
            lock (_lock) { _socket?.Close(); _socket = null; }
        }

        internal static string Clean(string value) => value?.Replace("\r", " ").Replace("\n", " ");

        internal static void Write(Socket s, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            for (int sent = 0; sent < bytes.Length;) sent += s.Send(bytes, sent, bytes.Length - sent, SocketFlags.None);
        }

        /// <summary>Reads one line sent by the server, without the line end.</summary>
        internal static string ReadLine(Socket s)
        {
            var sb = new StringBuilder();
            var b = new byte[1];
            while (sb.Length < 1024)
            {
                if (s.Receive(b) == 0) break;
                if (b[0] == '\n') break;
                if (b[0] != '\r') sb.Append((char)b[0]);
            }
            return sb.ToString();
        }
    }

    /// <summary>Icecast: an HTTP SOURCE request to MountPoint, with user "source" and Password.</summary>
    public sealed class ICEcast : StreamingServer
    {
        public ICEcast(BaseEncoder encoder) : base(encoder) { }

        public string MountPoint { get; set; }

        internal override int SourcePort => ServerPort;

        internal override void Handshake(Socket s, string title, string url)
        {
            string mount = MountPoint ?? "";
            if (!mount.StartsWith("/")) mount = "/" + mount;
            string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes("source:" + Password));
            var req = new StringBuilder()
                .Append("SOURCE ").Append(mount).Append(" HTTP/1.0\r\n")
                .Append("Authorization: Basic ").Append(auth).Append("\r\n")
                .Append("Content-Type: audio/mpeg\r\n")
                .Append("ice-public: ").Append(PublicFlag ? "1" : "0").Append("\r\n");
            if (!string.IsNullOrEmpty(title)) req.Append("ice-name: ").Append(Clean(title)).Append("\r\n");
            if (!string.IsNullOrEmpty(url)) req.Append("ice-url: ").Append(Clean(url)).Append("\r\n");
            Write(s, req.Append("\r\n").ToString());

            // "HTTP/1.0 200 OK"
            string[] status = ReadLine(s).Split(' ');
            if (status.Length < 2 || status[1] != "200") throw new InvalidOperationException("Source refused");
        }
    }

    /// <summary>SHOUTcast v1: the password line on ServerPort + 1, "OK2", then icy headers.</summary>
    public sealed class SHOUTcast : StreamingServer
    {
        public SHOUTcast(BaseEncoder encoder) : base(encoder) { }

        internal override int SourcePort => ServerPort + 1;

        internal override void Handshake(Socket s, string title, string url)
        {
            Write(s, Clean(Password) + "\r\n");
            if (!ReadLine(s).StartsWith("OK2")) throw new InvalidOperationException("Source refused");
            var req = new StringBuilder()
                .Append("content-type:audio/mpeg\r\n")
                .Append("icy-pub:").Append(PublicFlag ? "1" : "0").Append("\r\n");
            if (!string.IsNullOrEmpty(title)) req.Append("icy-name:").Append(Clean(title)).Append("\r\n");
            if (!string.IsNullOrEmpty(url)) req.Append("icy-url:").Append(Clean(url)).Append("\r\n");
            Write(s, req.Append("\r\n").ToString());
        }
    }

    public enum BroadCastEventType
    {
        Connected,
        ConnectionFailed,
        Disconnected
    }

    public class BroadCastEventArgs : EventArgs
    {
        public BroadCastEventArgs(BroadCastEventType eventType) { EventType = eventType; }

        public BroadCastEventType EventType { get; }
    }

    /// <summary>
    /// Connects a StreamingServer in the background, starts its encoder and writes the encoded
    /// bytes to the server; reconnects while AutoReconnect is set.
    /// </summary>
    public sealed class BroadCast
    {
        private const int RetryDelayMs = 3000;
        private readonly object _gate = new object();
        private readonly StreamingServer _server;
        private string _title, _url;
        private volatile bool _connected;
        private bool _running;
        /// <summary>Bumped by Disconnect so that a worker from before it ends.</summary>
        private int _generation;

        public BroadCast(StreamingServer server) { _server = server; }

        public bool AutoReconnect { get; set; }

        public event EventHandler<BroadCastEventArgs> Notification;

        /// <summary>Sets the stream name (and URL) sent on the next connect.</summary>
        public void UpdateTitle(string title, string url)
        {
            lock (_gate) { _title = title; _url = url; }
        }

        public void AutoConnect()
        {
            lock (_gate)
            {
                if (_running) return;
                _running = true;
                _server.Encoder.EncodedDataHandler = OnData;
                int generation = _generation;
                new Thread(() => Run(generation)) { IsBackground = true, Name = "BroadCast" }.Start();
            }
        }

        public void Disconnect()
        {
            bool wasConnected;
            lock (_gate)
            {
                _generation++;
                _running = false;
                wasConnected = _connected;
                _connected = false;
                _server.Disconnect();
                Monitor.PulseAll(_gate);
            }
            // Outside the lock: stopping may wait for the encoder's thread, which may be in OnData.
            _server.Encoder.Stop();
            if (wasConnected) Raise(BroadCastEventType.Disconnected);
        }

        private void Run(int generation)
        {
            while (true)
            {
                string title, url;
                lock (_gate) { if (generation != _generation) return; title = _title; url = _url; }

                Socket s = _server.Open(title, url);
                BroadCastEventType result = BroadCastEventType.ConnectionFailed;
                lock (_gate)
                {
                    if (generation != _generation) { s?.Close(); return; }
                    if (s != null && (_server.Encoder.IsActive || _server.Encoder.Start(null, IntPtr.Zero, false)))
                    {
                        _server.Attach(s);
                        _connected = true;
                        result = BroadCastEventType.Connected;
                    }
                    else s?.Close();
                }
                Raise(result);

                if (result == BroadCastEventType.Connected)
                {
                    lock (_gate)
                    {
                        while (_connected && generation == _generation) Monitor.Wait(_gate);
                        if (generation != _generation) return;
                    }
                    Raise(BroadCastEventType.Disconnected);
                }

                lock (_gate)
                {
                    if (generation != _generation) return;
                    if (!AutoReconnect) { _running = false; return; }
                    Monitor.Wait(_gate, RetryDelayMs);
                }
            }
        }

        /// <summary>Encoded bytes: written while connected, dropped otherwise.</summary>
        private void OnData(byte[] data, int count)
        {
            if (!_connected || _server.Send(data, count)) return;
            lock (_gate)
            {
                if (!_connected) return;
                _connected = false;
                _server.Disconnect();
                Monitor.PulseAll(_gate);
            }
        }

        private void Raise(BroadCastEventType type) => Notification?.Invoke(this, new BroadCastEventArgs(type));
    }
}
