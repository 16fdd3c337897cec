// Replacement for the host application's socket connection (Aurora.Api.Devices.SocketConn): a TCP
// client, or a TCP server that accepts the peer's connection, with request/reply exchanges.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Aurora.Api.Utils;

namespace Aurora.Api.Utils
{
    public class AsyncSocketConnectionEventArgs : EventArgs
    {
        public string Reason { get; }
        public AsyncSocketConnectionEventArgs(string reason) { Reason = reason; }
    }

    public class AsyncSocketErrorEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public AsyncSocketErrorEventArgs(Exception exception) { Exception = exception; }
    }
}

namespace Aurora.Api.Devices
{
    public class SocketConn
    {
        protected Logger Logger;
        private readonly SocketProtocol _protocol;
        private TcpListener _listener;
        private TcpClient _client;
        private readonly object _lock = new object();

        public event EventHandler<string> CloseEvent;
        public event EventHandler<Exception> ErrorEvent;

        public SocketConn(string deviceId, bool isSimul) : this(deviceId, isSimul, SocketProtocol.Tcp) { }

        public SocketConn(string deviceId, bool isSimul, SocketProtocol protocol)
        {
            Logger = new Logger(deviceId);
            _protocol = protocol;
        }

        /// <summary>
        /// Client: connects to the address. Server: listens on the address and
        /// accepts the peer (again after each disconnect) in the background.
        /// </summary>
        public int Connect(SocketConnConfig config)
        {
            try
            {
                Close();
                var ep = new IPEndPoint(IPAddress.Parse(config.Address.IpAddress), config.Address.PortNumber);
                if (_protocol == SocketProtocol.TcpServer)
                {
                    var listener = new TcpListener(ep);
                    listener.Start();
                    _listener = listener;
                    new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
                    return 0;
                }
                var client = new TcpClient();
                client.Connect(ep);
                _client = client;
                return 0;
            }
            catch (Exception e)
            {
                RaiseError(e);
                return -1;
            }
        }

        private void AcceptLoop(TcpListener listener)
        {
            try
            {
                while (_listener == listener)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_lock)
                    {
                        _client?.Dispose();
                        _client = client;
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public int Close()
        {
            lock (_lock)
            {
                _listener?.Stop();
                _listener = null;
                _client?.Dispose();
                _client = null;
            }
            return 0;
        }

        /// <summary>A server counts as connected while it listens, with or without a peer.</summary>
        public bool IsConnected()
        {
            lock (_lock) return _listener != null || (_client != null && _client.Connected);
        }

        public int SendAndRecieve(string text, out byte[] reply, int timeoutMs)
        {
            return SendAndRecieve(Encoding.ASCII.GetBytes(text), out reply, timeoutMs);
        }

        /// <summary>Sends the bytes and returns 0 with the reply, or -1 with null when none came in time.</summary>
        public int SendAndRecieve(byte[] data, out byte[] reply, int timeoutMs)
        {
            reply = null;
            var client = _client;
            if (client == null || !client.Connected) return -1;
            try
            {
                var stream = client.GetStream();
                while (client.Available > 0) stream.ReadByte();
                stream.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                RaiseError(e);
                return -1;
            }
            return Recieve(out reply, timeoutMs);
        }

        /// <summary>Waits up to timeoutMs for data, then reads until the peer stays quiet for 50 ms.</summary>
        public int Recieve(out byte[] reply, int timeoutMs)
        {
            reply = null;
            var client = _client;
            if (client == null || !client.Connected) return -1;
            try
            {
                var stream = client.GetStream();
                var buffer = new System.IO.MemoryStream();
                var chunk = new byte[4096];
                var sw = Stopwatch.StartNew();
                while (buffer.Length == 0 && sw.ElapsedMilliseconds < timeoutMs)
                {
                    if (client.Available == 0)
                    {
                        if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
                        {
                            OnPeerClosed();
                            return -1;
                        }
                        Thread.Sleep(5);
                        continue;
                    }
                    buffer.Write(chunk, 0, stream.Read(chunk, 0, chunk.Length));
                }
                var quiet = Stopwatch.StartNew();
                while (buffer.Length > 0 && quiet.ElapsedMilliseconds < 50)
                {
                    if (client.Available == 0) { Thread.Sleep(5); continue; }
                    buffer.Write(chunk, 0, stream.Read(chunk, 0, chunk.Length));
                    quiet.Restart();
                }
                if (buffer.Length == 0) return -1;
                reply = buffer.ToArray();
                return 0;
            }
            catch (Exception e)
            {
                RaiseError(e);
                return -1;
            }
        }

        private void OnPeerClosed()
        {
            OnClose(this, new AsyncSocketConnectionEventArgs("closed by peer"));
            CloseEvent?.Invoke(this, "closed by peer");
        }

        private void RaiseError(Exception e)
        {
            OnError(this, new AsyncSocketErrorEventArgs(e));
            ErrorEvent?.Invoke(this, e);
        }

        protected virtual void OnClose(object sender, AsyncSocketConnectionEventArgs e)
        {
            Logger.I(e.Reason, "OnClose");
            lock (_lock)
            {
                _client?.Dispose();
                _client = null;
            }
        }

        protected virtual void OnError(object sender, AsyncSocketErrorEventArgs e)
        {
            Logger.E(e.Exception.Message, "OnError");
        }
    }
}
