// Stand-in for the laser hardware: Coherent RapidLX, the TCP client of the driver's server port. Each
// received chunk is one command (sets come without a terminator): START/STOP, RL=, RRAMPSET=, BURST=,
// PM= and FACK=1 answer "OK"; ?ALL answers its echo line and then one "KEY=value" line per value.
using System.Globalization;
using System.Text;

namespace StandIn
{
    public class RapidLXLaser : TcpStandIn
    {
        public bool On { get; set; }
        public double Power { get; private set; }
        public int RepRate { get; private set; } = 1000;
        public int Burst { get; private set; } = 1;
        public int Trigger { get; private set; }
        public string Fault { get; set; } = "0";
        public string Warning { get; set; } = "0";

        /// <summary>port: the driver's server port.</summary>
        public RapidLXLaser(int port) : base(port, true) { }

        protected override byte[] OnReceive(byte[] received)
        {
            string cmd = Encoding.ASCII.GetString(received).Trim();
            string key = cmd.Contains("=") ? cmd.Substring(0, cmd.IndexOf('=')) : cmd;
            string value = cmd.Substring(key.Length).TrimStart('=');
            switch (key)
            {
                case "START": On = true; break;
                case "STOP": On = false; break;
                case "RL": Power = double.Parse(value, CultureInfo.InvariantCulture); break;
                case "RRAMPSET": RepRate = int.Parse(value); break;
                case "BURST": Burst = int.Parse(value); break;
                case "PM": Trigger = int.Parse(value); break;
                case "FACK": Fault = "0"; break;
                case "?ALL":
                    return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                        "?ALL\r\nSTATE={0}\r\nBURST={1}\r\nF={2}\r\nW={3}\r\nRL={4:0.0}\r\nRRAMPSET={5}\r\nPM={6}\r\n",
                        On ? 1 : 0, Burst, Fault, Warning, Power, RepRate, Trigger));
                default: return Encoding.ASCII.GetBytes("ERROR\r\n");
            }
            return Encoding.ASCII.GetBytes("OK\r\n");
        }
    }
}
