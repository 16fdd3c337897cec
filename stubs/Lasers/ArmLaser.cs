// Stand-in for the laser hardware: a UDP laser source answering one line per datagram, a read
// "?node" with "MDM> ?node> value" and a write "!node value" with "CMD> !node> value".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    public class ArmLaser : IDisposable
    {
        private readonly UdpClient _udp;
        /// <summary>Node values by name: what a write stored, what a read answers.</summary>
        private readonly Dictionary<string, string> _nodes = new Dictionary<string, string>
        {
            ["init"] = "1", ["spo"] = "0", ["start"] = "0", ["abo"] = "0", ["alert"] = "0", ["error"] = "0",
            ["spm"] = "0", ["pow"] = "0", ["powc"] = "0", ["powr"] = "0", ["cerr"] = "", ["warn"] = "",
        };
        /// <summary>Reads that report the node another write sets: emission and mains.</summary>
        private static readonly Dictionary<string, string> ReadOf = new Dictionary<string, string> { ["ems"] = "spo", ["mains"] = "start" };

        /// <summary>Listens on every address of its (network namespace's) stack at the port (0 = any free port).</summary>
        public ArmLaser(int port)
        {
            _udp = new UdpClient(port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_udp.Client.LocalEndPoint).Port;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var reply = Encoding.ASCII.GetBytes(Answer(Encoding.ASCII.GetString(_udp.Receive(ref from))));
                    if (reply.Length > 0) _udp.Send(reply, reply.Length, from);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// A command is a line: its first word is the node, the next word on that line the value (a write
        /// without one sets "1"). A datagram without a line end runs nothing.
        /// </summary>
        private string Answer(string datagram)
        {
            if (!datagram.EndsWith("\n")) return "";
            var words = datagram.Split('\r', '\n')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string node = words[0].Substring(1);
            if (words[0][0] == '?')
            {
                _nodes.TryGetValue(ReadOf.TryGetValue(node, out var other) ? other : node, out var value);
                return $"MDM> {words[0]}> {value}\r\n";
            }
            _nodes[node] = words.Length > 1 ? words[1] : "1";
            return $"CMD> {words[0]}> {_nodes[node]}\r\n";
        }

        public void Dispose()
        {
            _udp.Dispose();
        }
    }
}
