// Stand-in for the laser hardware: Coherent Compact over serial (linked by socat). Each command ends
// with CR and gets one CR-ended reply: set commands answer "OK", register reads answer in hex with an
// "h", set power and temperature in decimal.
using System;
using System.Text;

namespace StandIn
{
    public class CompactLaser : TcpStandIn
    {
        private readonly StringBuilder _pending = new StringBuilder();

        public string SerialNumber { get; set; } = "CMP-0001";
        /// <summary>Error register bits (0..9); Str clears it.</summary>
        public int ErrorRegister { get; set; }
        public int Temperature { get; set; } = 25;
        /// <summary>Set power in tenths of a percent, as sent with Sti.</summary>
        public int SetPower { get; private set; }
        public bool PowerOn { get; private set; }
        /// <summary>Mode register: bit 1 current set external, bit 2 laser control external, bit 4 VT100.</summary>
        public int ModeRegister { get; private set; } = 0x10;

        public CompactLaser(int port) : base(port) { }

        protected override byte[] OnReceive(byte[] received)
        {
            var reply = new StringBuilder();
            lock (_pending)
            {
                _pending.Append(Encoding.ASCII.GetString(received));
                int end;
                while ((end = _pending.ToString().IndexOf('\r')) >= 0)
                {
                    string cmd = _pending.ToString(0, end).Trim();
                    _pending.Remove(0, end + 1);
                    reply.Append(Answer(cmd)).Append('\r');
                }
            }
            return Encoding.ASCII.GetBytes(reply.ToString());
        }

        private string Answer(string cmd)
        {
            if (cmd.StartsWith("Sti") && int.TryParse(cmd.Substring(3), out int power))
            {
                SetPower = power;
                return "OK";
            }
            if (cmd.StartsWith("Stp")) { PowerOn = cmd.EndsWith("1"); return "OK"; }
            if (cmd.StartsWith("Wrv")) return SetModeBit(4, cmd.EndsWith("1"));
            if (cmd.StartsWith("Wrml")) return SetModeBit(2, cmd.EndsWith("1"));
            if (cmd.StartsWith("Wrmc")) return SetModeBit(1, cmd.EndsWith("1"));
            switch (cmd)
            {
                case "Rdn": return SerialNumber;
                case "Rdk": return SetPower.ToString();
                case "Rdh": return Temperature.ToString();
                case "Rde": return $"{ErrorRegister:X4}h";
                case "Rdm": return $"{ModeRegister:X4}h";
                // Bits: 0 power on, 1 laser on, 2 error, 4 emission.
                case "Rdx": return $"{(PowerOn ? 0x13 : 0) | (ErrorRegister != 0 ? 0x04 : 0):X4}h";
                case "Str": ErrorRegister = 0; return "OK";
                default: return "ERR";
            }
        }

        private string SetModeBit(int bit, bool on)
        {
            ModeRegister = on ? ModeRegister | (1 << bit) : ModeRegister & ~(1 << bit);
            return "OK";
        }
    }
}
