// Stand-in for the laser hardware: the shared TCP part of every stand-in mode. It listens on
// 127.0.0.1 (or connects out, for a laser that is the TCP client) and hands each received chunk
// to the mode, which answers from its own state.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandIn
{
    public abstract class TcpStandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private volatile bool _stopped;

        /// <summary>Listens on 127.0.0.1:port (0 = any free port, see Port).</summary>
        protected TcpStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>Connects out to 127.0.0.1:port instead, retrying until it gets in (again after each close).</summary>
        protected TcpStandIn(int port, bool connectOut)
        {
            _outPort = port;
            new Thread(ConnectLoop) { IsBackground = true }.Start();
        }

        private readonly int _outPort;
        private TcpClient _outClient;

        public int Port => _listener == null ? _outPort : ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Connect-out mode: whether it is in.</summary>
        public bool Connected => _outClient != null;

        private void ConnectLoop()
        {
            while (!_stopped)
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, _outPort);
                }
                catch (SocketException)
                {
                    client.Dispose();
                    Thread.Sleep(50);
                    continue;
                }
                _outClient = client;
                Serve(client);
                _outClient = null;
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (!_stopped)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new byte[4096];
                try
                {
                    int n;
                    while (!_stopped && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var chunk = new byte[n];
                        Array.Copy(buffer, chunk, n);
                        var reply = OnReceive(chunk);
                        if (reply != null && reply.Length > 0)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>Returns the bytes to send back for what was received (null: no reply).</summary>
        protected abstract byte[] OnReceive(byte[] received);

        public virtual void Dispose()
        {
            _stopped = true;
            _listener?.Stop();
            _outClient?.Dispose();
        }
    }
}
