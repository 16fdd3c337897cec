// Stand-in for the laser hardware: Ekspla NL202 (serial, text lines ending in CR LF).
// "/?EXE/<Cmd>[/<arg>]" runs a command and sends no reply; "/?RDVAR/<Var>" answers the variable's
// value framed the way the driver cuts it off (see Reply).
using System;
using System.Collections.Generic;
using System.Text;

namespace StandIn
{
    public class NL202Laser : TcpStandIn
    {
        private readonly StringBuilder _line = new StringBuilder();
        private readonly Dictionary<string, string> _vars = new Dictionary<string, string>
        {
            ["State"] = "Idle", ["FaultCode"] = "0", ["FaultMsg"] = "None", ["PumpLevel"] = "0.0",
            ["Wavelength"] = "1064nm", ["EnergyLevel"] = "OFF", ["Temperature_TTec1"] = "25.0",
            ["BurstMode"] = "OFF", ["QSWAdjDelay"] = "0", ["BurstLength"] = "1", ["SyncMode"] = "Internal",
            ["SH1Temp"] = "40.0", ["AttenTrans"] = "1.00", ["RepetitionRate"] = "10", ["TotalOpticalShots"] = "0",
        };

        // Setter command -> the variable it writes.
        private static readonly Dictionary<string, string> Setters = new Dictionary<string, string>
        {
            ["SetOutLev"] = "EnergyLevel", ["SetPumpLevel"] = "PumpLevel", ["SetWavelength"] = "Wavelength",
            ["SetBurstMode"] = "BurstMode", ["SetBurstLength"] = "BurstLength", ["SetAdjDelay"] = "QSWAdjDelay",
            ["SetTTec1"] = "Temperature_TTec1", ["SetSyncMode"] = "SyncMode", ["SetSH1Temp"] = "SH1Temp",
            ["SetAttnTrans"] = "AttenTrans", ["SetRepetitionRate"] = "RepetitionRate",
        };

        public NL202Laser(int port) : base(port) { }

        /// <summary>Puts the laser into its error state with this fault (until /?EXE/ResetFAULT).</summary>
        public void Fault(int code, string message)
        {
            lock (_vars)
            {
                _vars["State"] = "Error";
                _vars["FaultCode"] = code.ToString();
                _vars["FaultMsg"] = message;
            }
        }

        protected override byte[] OnReceive(byte[] received)
        {
            var reply = new StringBuilder();
            lock (_vars)
            {
                foreach (char c in Encoding.ASCII.GetString(received))
                {
                    if (c == '\n')
                    {
                        reply.Append(Handle(_line.ToString().TrimEnd('\r').Split('/')));
                        _line.Clear();
                    }
                    else
                        _line.Append(c);
                }
            }
            return Encoding.ASCII.GetBytes(reply.ToString());
        }

        // parts: "", "?EXE" or "?RDVAR", name, [argument]
        private string Handle(string[] p)
        {
            if (p.Length >= 3 && p[1] == "?RDVAR" && _vars.ContainsKey(p[2]))
                return Reply(p[2]);
            if (p.Length < 3 || p[1] != "?EXE")
                return "";
            bool error = _vars["State"] == "Error";
            if (p[2] == "Run" && !error)
                _vars["State"] = "Running";
            else if (p[2] == "Stop" && !error)
                _vars["State"] = "Idle";
            else if (p[2] == "ResetFAULT")
            {
                _vars["State"] = "Idle";
                _vars["FaultCode"] = "0";
                _vars["FaultMsg"] = "None";
            }
            else if (p[2] == "TriggerBurst" && _vars["State"] == "Running")
                _vars["TotalOpticalShots"] = (int.Parse(_vars["TotalOpticalShots"]) + int.Parse(_vars["BurstLength"])).ToString();
            else if (p.Length > 3 && Setters.TryGetValue(p[2], out var name))
                // the pump level is answered with one decimal, like the temperatures
                _vars[name] = name == "PumpLevel" ? p[3] + ".0" : p[3];
            return "";
        }

        // Characters before and after the value: 4/3 for State, 3/2 for the word settings, 2/2 for
        // the rest (the wavelength keeps its "nm" unit after the number).
        private string Reply(string name)
        {
            int head = name == "State" ? 4 : name == "EnergyLevel" || name == "BurstMode" || name == "SyncMode" ? 3 : 2;
            return "=".PadRight(head) + _vars[name] + (name == "State" ? ";" : "") + "\r\n";
        }
    }
}
