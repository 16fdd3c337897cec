// Stand-in for the laser hardware: IPG YLPN fiber laser on a serial line (reached through socat).
// Requests are "$<code>;<value>\r". Set commands change the state and get no answer (the driver
// reads none); read commands get "<code>;<value>\r\n" from the state.
using System.Globalization;
using System.Text;

namespace StandIn
{
    public class YlpnLaser : TcpStandIn
    {
        private readonly StringBuilder _pending = new StringBuilder();

        public bool EmissionEnabled { get; private set; }
        public bool EmissionOn { get; private set; }
        public bool GuideLaserOn { get; private set; }
        /// <summary>The operating power set, in percent of the nominal average power (W); it is read back in watts.</summary>
        public float Power { get; private set; }
        private const float NominalPower = 50;
        public float RepetitionRate { get; private set; }
        /// <summary>A system alarm (status bit 3); cleared by the reset-alarms command.</summary>
        public bool Alarm { get; set; }

        public YlpnLaser(int port) : base(port) { }

        protected override byte[] OnReceive(byte[] received)
        {
            var replies = new StringBuilder();
            lock (_pending)
            {
                _pending.Append(Encoding.ASCII.GetString(received));
                int end;
                while ((end = _pending.ToString().IndexOf('\r')) >= 0)
                {
                    var frame = _pending.ToString(0, end).TrimStart('\n', '$');
                    _pending.Remove(0, end + 1);
                    var parts = frame.Split(';');
                    if (int.TryParse(parts[0], out int code))
                        replies.Append(Handle(code, parts.Length > 1 ? parts[1] : ""));
                }
            }
            return Encoding.ASCII.GetBytes(replies.ToString());
        }

        private string Handle(int code, string value)
        {
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number);
            switch (code)
            {
                case 0x1E: EmissionOn = true; return "";
                case 0x1F: EmissionOn = false; return "";
                case 0x20: Power = number; return "";
                case 0x1C: RepetitionRate = number; return "";
                case 0x28: GuideLaserOn = true; return "";
                case 0x29: GuideLaserOn = false; return "";
                case 0x2A: EmissionEnabled = true; return "";
                case 0x2B: EmissionEnabled = false; EmissionOn = false; return "";
                case 0x32: Alarm = false; return "";
                case 0x04:
                    int status = (Alarm ? 1 << 3 : 0) | (EmissionEnabled && !Alarm ? 1 << 6 : 0);
                    return Reply(code, status.ToString(CultureInfo.InvariantCulture));
                case 0x0E: return Reply(code, NominalPower.ToString(CultureInfo.InvariantCulture));
                case 0x22: return Reply(code, (Power * NominalPower / 100).ToString(CultureInfo.InvariantCulture));
                case 0x1D: return Reply(code, RepetitionRate.ToString(CultureInfo.InvariantCulture));
                case 0x12: return Reply(code, "1.5;100"); // the PRR range in kHz, min;max
                default: return IsSetCode(code) ? "" : Reply(code, null);
            }
        }

        /// <summary>The remaining set codes of the driver's table; they change nothing here.</summary>
        private static bool IsSetCode(int code) => code == 0x18 || code == 0x1A || code == 0x61 || code == 0x45 || code == 0x36 || code == 0x40;

        private static string Reply(int code, string value) => value == null ? $"{code}\r\n" : $"{code};{value}\r\n";
    }
}
