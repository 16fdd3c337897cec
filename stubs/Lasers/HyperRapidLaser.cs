// Stand-in for the laser hardware: Coherent HyperRapid over serial (linked by socat). Lines end with
// CRLF: "?KEY" answers the stored value, "KEY=value" stores it and answers it back, START/STOP switch
// STATE between 1 (on) and 0 (ready), FACK=1 clears the fault; an unknown query answers "ERROR".
using System.Collections.Generic;
using System.Text;

namespace StandIn
{
    public class HyperRapidLaser : TcpStandIn
    {
        private readonly StringBuilder _pending = new StringBuilder();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>
        {
            { "STATE", "0" }, { "F", "0" }, { "W", "0" }, { "RL", "0.000" }, { "S", "0" }, { "PM", "0" }, { "K", "1" },
        };

        public HyperRapidLaser(int port) : base(port) { }

        /// <summary>-1 boot, 0 ready, 1 on, 2 fault.</summary>
        public int State
        {
            get { lock (_values) return int.Parse(_values["STATE"]); }
            set { lock (_values) _values["STATE"] = value.ToString(); }
        }

        /// <summary>The warning code "?W" answers; "0" is none.</summary>
        public string Warning
        {
            get { lock (_values) return _values["W"]; }
            set { lock (_values) _values["W"] = value; }
        }

        protected override byte[] OnReceive(byte[] received)
        {
            var reply = new StringBuilder();
            lock (_values)
            {
                _pending.Append(Encoding.ASCII.GetString(received));
                int end;
                while ((end = _pending.ToString().IndexOf('\n')) >= 0)
                {
                    string line = _pending.ToString(0, end).Trim();
                    _pending.Remove(0, end + 1);
                    reply.Append(Answer(line)).Append("\r\n");
                }
            }
            return Encoding.ASCII.GetBytes(reply.ToString());
        }

        private string Answer(string line)
        {
            if (line.StartsWith("?"))
                return _values.TryGetValue(line.Substring(1), out var v) ? v : "ERROR";
            if (line == "START" || line == "STOP")
                _values["STATE"] = line == "START" ? "1" : "0";
            else if (line == "FACK=1")
            {
                _values["F"] = "0";
                if (_values["STATE"] == "2") _values["STATE"] = "0";
            }
            else if (line.Contains("="))
                _values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            else
                return "ERROR";
            return line;
        }
    }
}
