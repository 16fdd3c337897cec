// Stand-in for the laser hardware: IPG YLPP over TCP. Each "$<command>;<value>\r" line is
// answered with "<command>;<value>\r", the value read from or written to its state.
using System.Collections.Generic;
using System.Text;

namespace StandIn
{
    public class YlppLaser : TcpStandIn
    {
        public YlppLaser(int port) : base(port) { }

        public bool EmissionEnabled { get; private set; }
        public bool Emission { get; private set; }
        /// <summary>Error flags the laser reports (a fault); ResetErrors clears them.</summary>
        public int ErrorFlags { get; set; }
        /// <summary>Values by set command number (7 repetition rate, 9 pulses, 11 current).</summary>
        public Dictionary<int, string> Values { get; } = new Dictionary<int, string>();

        protected override byte[] OnReceive(byte[] received)
        {
            var reply = new StringBuilder();
            foreach (var line in Encoding.ASCII.GetString(received).Split('\r'))
            {
                var items = line.TrimStart('$').Split(';');
                if (!int.TryParse(items[0], out int cmd)) continue;
                string value = items.Length > 1 ? items[1] : "";
                switch (cmd)
                {
                    case 7: case 9: case 11: lock (Values) Values[cmd] = value; break;
                    case 8: case 10: case 12: lock (Values) Values.TryGetValue(cmd - 1, out value); break;
                    case 13: Emission = EmissionEnabled && ErrorFlags == 0; break;
                    case 14: Emission = false; break;
                    case 15: ErrorFlags = 0; break;
                    case 16: value = ErrorFlags == 0 ? "1" : "0"; break;
                    case 17: value = Emission ? "1" : "0"; break;
                    case 18: value = ErrorFlags.ToString(); break;
                    case 28: EmissionEnabled = true; break;
                    case 29: EmissionEnabled = Emission = false; break;
                }
                reply.Append($"{cmd};{value}\r");
            }
            return Encoding.ASCII.GetBytes(reply.ToString());
        }
    }
}
