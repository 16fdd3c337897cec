/*
 * Drives a laser over a TCP socket connection and keeps its last known settings and readings as
 * properties. LaserDeviceRapidLX checks that the device was activated. In simulation it stores the
 * requested value in the matching property. Otherwise it forwards the call to
 * LaserRapidLXSocketConn, which sends a short text command and returns the connection's result
 * code. UpdateStatus sends "?ALL" and parses the key=value reply into the properties. The
 * connection's _IsCommError flag is set by its close and error events and cleared only by OnInit.
 * Until then, every command returns -17000 and status reads return null.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Utils;
using MathNet.Numerics.Statistics;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;

namespace AuroraLaser.Coherent.RapidLX
{
    public interface ILaserDeviceCoherent
    {
        int LaserOn();
        int LaserOff();
        int PilotLaserOn();
        int PilotLaserOff();
        bool GetPilotLaserStatus();
        bool GetLaserReady();
        bool GetPilotLaserSetBitStatus();
        bool GetConnected();
        int SetData(int nTarget, int value);
        int ResetLaser();
    }
    /// <summary>
    /// Implements two laser interfaces over one connection object. The status getters return
    /// properties cached by the last UpdateStatus or by a simulated setter; they do not query the
    /// laser themselves.
    /// </summary>
    public class LaserDeviceRapidLX : Device, ILaserDeviceCoherent, ILaserDevice
    {
        //연결자
        LaserRapidLXSocketConn _LaserRapidLXSocketConn;
        public int Trigger { get; private set; }
        public bool State { get; private set; }
        public int Burst { get; private set; }
        public int RepRate { get; private set; }
        public double Power { get; private set; }
        public double MonitorPower { get; private set; }
        public double MonitorSeed { get; private set; }
        public string Fault { get; private set; }
        public string Serial { get; private set; }
        public string FirmVer { get; private set; }
        public string Model { get; private set; }
        public string Status { get; private set; }
        public string Warning { get; private set; }
        public double Flow { get; private set; }
        public double Temp { get; private set; }
        public double SeederTime { get; private set; }
        public double HeadTime { get; private set; }
        /// <summary>
        /// When true, CanCallLaserFunction allows commands even if this device's own IsActivated is
        /// false.
        /// </summary>
        public bool IsActivated_InAllLaserDevice;
        public LaserRapidLXConfig Config { get; set; }

        public LaserDeviceRapidLX(string deviceId)
        {
            DeviceId = deviceId;
            // The connection object is created once, here. Activation only connects it and
            // deactivation only closes it, so the same instance is reused across reactivations.
            _LaserRapidLXSocketConn = new LaserRapidLXSocketConn(deviceId);
        }
        protected override int DoActivate(IDeviceConfig config)
        {
            // Config must be a LaserRapidLXConfig. Any other type makes the cast yield null, and
            // ActivateDevice then dereferences Config outside simulation.
            this.Config = config as LaserRapidLXConfig;
            return ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }
        public int ActivateDevice()
        {
            // In simulation no socket is opened, and 0 is reported as success.
            if (IsSimul)
                return 0;
            // OnInit clears the communication error flag before connecting, so reactivating is the
            // way to recover after a close or error event.
            return _LaserRapidLXSocketConn.OnInit(Config.ConnConfig as SocketConnConfig);
        }
        public int DeactivateDevice()
        {
            return _LaserRapidLXSocketConn.OnClose();
        }
        /// <summary>
        /// This is not a live probe. It reports the event-driven error flag since the last OnInit
        /// and also copies it into the base IsCommError.
        /// </summary>
        public bool IsConnected()
        {
            if (!CanCallLaserFunction())
                return false;
            IsCommError = _LaserRapidLXSocketConn._IsCommError;
            return !IsCommError;
        }
        public int SetAlarmReset()
        {
            // -17000 is returned both here, before activation, and by the connection while its
            // error flag is set.
            if (!CanCallLaserFunction())
                return -17000;
            if (IsSimul)
                return 0;
            return _LaserRapidLXSocketConn.SetAlarmReset();
        }
        public int SetEmission(bool bEmission)
        {
            if (!CanCallLaserFunction())
                return -17000;
            if (IsSimul)
            {
                // The simulated setters only record the value. A later UpdateStatus can overwrite
                // it only if a status reply is parsed.
                State = bEmission;
                return 0;
            }
            return _LaserRapidLXSocketConn.SetEmission(bEmission);
        }
        public int SetPower(double dPower)
        {
            if (!CanCallLaserFunction())
                return -17000;
            if (IsSimul)
            {
                Power = dPower;
                return 0;
            }
            return _LaserRapidLXSocketConn.SetPower(dPower);
        }
        public int SetRepRate(int iRepRate)
        {
            if (!CanCallLaserFunction())
                return -17000;
            if (IsSimul)
            {
                RepRate = iRepRate;
                return 0;
            }
            return _LaserRapidLXSocketConn.SetRepRate(iRepRate);
        }
        public int SetBurst(int iBurst)
        {
            if (!CanCallLaserFunction())
                return -17000;
            if (IsSimul)
            {
                Burst = iBurst;
                return 0;
            }
            return _LaserRapidLXSocketConn.SetBurst(iBurst);
        }
        public int SetTrigger(int iTrigger)
        {
            if (!CanCallLaserFunction())
                return -17000;
            if (IsSimul)
            {
                Trigger = iTrigger;
                return 0;
            }
            return _LaserRapidLXSocketConn.SetTrigger(iTrigger);
        }
        /// <summary>
        /// Status refresh: GetStatus returns null on a communication error or a failed exchange,
        /// and then every property keeps its previous value. Fields that are missing, unknown or
        /// fail to parse also leave their property unchanged.
        /// </summary>
        public void UpdateStatus()
        {
            if (!CanCallLaserFunction())
                return;
            string szData = _LaserRapidLXSocketConn.GetStatus();
            if (szData == null)
            {
                return;
            }
            int iTemp;
            double dTemp;
            // Splitting on '\r' leaves the '\n' of each "\r\n" at the front of the next piece,
            // which is why the case labels start with "\n". For example, "X=1\r\nBURST=10\r\n"
            // gives "X=1", "\nBURST=10" and "". The first piece matches a case only if the reply
            // itself starts with a newline.
            string[] splitData = szData.Split('\r');
            for (int i = 0; i < splitData.Count(); ++i)
            {
                // Only the text between the first and second '=' is taken as the value. A piece
                // without '=' yields fewer than two parts and is skipped.
                string[] command = splitData[i].Split('=');
                if (command.Count() < 2)
                {
                    continue;
                }
                string szType = command[0];
                string szValue = command[1];
                // A value over 20 characters is skipped; the following fields are still parsed.
                if (szValue.Length > 20)
                    continue;
                switch (szType)
                {
                    case "\nSTATE":
                        {
                            // Inside the switch, continue moves on to the next field of the for
                            // loop. A bad value is therefore skipped without stopping the parse.
                            if (!int.TryParse(szValue, out iTemp))
                                continue;
                            // Only 1 means emitting; 0 or any other integer sets false.
                            State = iTemp == 1 ? true : false;
                            break;
                        }
                    case "\nBURST":
                        {
                            if (!int.TryParse(szValue, out iTemp))
                                continue;
                            Burst = iTemp;
                            break;
                        }
                    case "\nF":
                        {
                            Fault = szValue;
                            break;
                        }
                    case "\nW":
                        {
                            Warning = szValue;
                            break;
                        }
                    case "\nWF":
                        {
                            // Doubles are parsed with the invariant culture and allow thousands
                            // separators, so "1,234.5" becomes 1234.5 on any machine. The int
                            // fields use the current culture.
                            if (!double.TryParse(szValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dTemp))
                                continue;
                            Temp = dTemp;
                            break;
                        }
                    case "\nSH":
                        {
                            if (!double.TryParse(szValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dTemp))
                                continue;
                            SeederTime = dTemp;
                            break;
                        }
                    case "\nHH":
                        {
                            if (!double.TryParse(szValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dTemp))
                                continue;
                            HeadTime = dTemp;
                            break;
                        }
                    // The keys read back here (RL, BURST, RRAMPSET, PM) are the same keys the
                    // setters send. So after a successful set, the next UpdateStatus reflects the
                    // laser's reported value.
                    case "\nRL":
                        {
                            if (!double.TryParse(szValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dTemp))
                                continue;
                            Power = dTemp;
                            break;
                        }
                    case "\nPD4P":
                        {
                            if (!double.TryParse(szValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dTemp))
                                continue;
                            MonitorSeed = dTemp;
                            break;
                        }
                    case "\nPOUT":
                        {
                            if (!double.TryParse(szValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dTemp))
                                continue;
                            MonitorPower = dTemp;
                            break;
                        }
                    case "\nRRAMPSET":
                        {
                            if (!int.TryParse(szValue, out iTemp))
                                continue;
                            RepRate = iTemp;
                            break;
                        }
                    case "\nPM":
                        {
                            if (!int.TryParse(szValue, out iTemp))
                                continue;
                            Trigger = iTemp;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Either activation path is enough. Only when both the shared flag and the device's own
        /// IsActivated are false is the call refused.
        /// </summary>
        private bool CanCallLaserFunction()
        {
            if (!IsActivated_InAllLaserDevice && !IsActivated)
                return false;
            return true;
        }
        public int LaserOn()
        {
            return 1;
        }
        public int LaserOff()
        {
            return 1;
        }
        public int PilotLaserOn()
        {
            return 1;
        }
        public int PilotLaserOff()
        {
            return 1;
        }

        public bool GetPilotLaserStatus() => true;

        public bool GetLaserReady() => true;

        public bool GetPilotLaserSetBitStatus() => true;

        public bool GetConnected() => true;

        public int SetData(int nTarget, int value) => 1;

        public int ResetLaser() => 0;

        public bool GetInitCommunication() => IsConnected();

        /// <summary>
        /// Cached value: it is set by UpdateStatus from STATE or by a simulated SetEmission, and it
        /// is false before either has happened.
        /// </summary>
        public bool GetEmissionStatus() => State;

        /// <summary>
        /// Fault and Warning hold the codes of the last UpdateStatus; none read yet or "0" counts
        /// as no fault or warning.
        /// </summary>
        public bool GetLaserError() => !string.IsNullOrEmpty(Fault) && Fault != "0";

        public bool GetWarningStatus() => !string.IsNullOrEmpty(Warning) && Warning != "0";

        public bool GetStartLaserSetBitStatus() => true;

        public bool GetLaserStartSetBitStatus() => true;

        public bool GetLaserResetSetBitStatus() => true;

        public string GetControlMode() => string.Empty;

        public bool GetControlModeSetStatus() => true;

        public string GetPowerCenter() => string.Empty;

        public string GetPowerRing() => string.Empty;

        public bool GetEStop() => false;
    }
    /// <summary>
    /// The constructor always fills ConnConfig with a SocketConnConfig. This gives ActivateDevice's
    /// cast a socket configuration even when nothing else is set, and GetDefaultConfig returns a
    /// fresh instance on each call.
    /// </summary>
    public class LaserRapidLXConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }
        public LaserRapidLXConfig()
        {
            ConnConfig = new SocketConnConfig();
        }
        public static LaserRapidLXConfig GetDefaultConfig()
        {
            return new LaserRapidLXConfig();
        }
    }

    class LaserRapidLXSocketConn : SocketConn
    {
        /// <summary>
        /// Sticky failure flag. It is set by the base CloseEvent or ErrorEvent and reset only in
        /// OnInit, or in OnClose when the socket is already disconnected.
        /// </summary>
        internal bool _IsCommError;

        /// <summary>
        /// The subscriptions in this constructor are the only place _IsCommError becomes true.
        /// </summary>
        internal LaserRapidLXSocketConn(string deviceId, bool isSimul = false) : base(deviceId, isSimul, SocketProtocol.TcpServer)
        {
            base.CloseEvent += OnForcedCloseEvent;
            base.ErrorEvent += OnExceptionEvent;
        }
        void OnExceptionEvent(object sender, Exception e)
        {
            _IsCommError = true;
        }
        void OnForcedCloseEvent(object sender, string e)
        {
            _IsCommError = true;
        }
        public int OnInit(IConnConfig config)
        {
            _IsCommError = false;
            return Connect(config as SocketConnConfig);
        }
        public int OnClose()
        {
            // While connected, this returns Close's result and leaves the error flag as it was.
            // When already disconnected, it clears the flag and reports 0.
            if (IsConnected())
                return Close();
            _IsCommError = false;
            return 0;
        }
        protected override void OnClose(object sender, AsyncSocketConnectionEventArgs e)
        {

        }

        protected override void OnError(object sender, AsyncSocketErrorEventArgs e)
        {

        }
        internal int SetAlarmReset()
        {
            // While the flag is set, no bytes are sent and -17000 is returned. The same guard
            // heads every command below.
            if (_IsCommError)
                return -17000;
            byte[] readBytes;
            return SendAndRecieve("FACK=1", out readBytes, 2000);
        }
        internal string GetStatus()
        {
            if (_IsCommError)
                return null;
            byte[] readBytes;
            // A result of 0 from SendAndRecieve is treated as success. The raw reply bytes are
            // decoded with Encoding.Default and parsed later by UpdateStatus.
            if (SendAndRecieve("?ALL\r\n", out readBytes, 2000) == 0)
            {
                return System.Text.Encoding.Default.GetString(readBytes);
            }
            return null;
        }
        internal int SetEmission(bool bEmission)
        {
            if (_IsCommError)
                return -17000;
            byte[] readBytes;
            // The emission command is the bare word START or STOP. The reply bytes are discarded
            // and only the result code is returned.
            return SendAndRecieve($"{(bEmission ? "START" : "STOP")}", out readBytes, 2000);
        }
        internal int SetPower(double dPower)
        {
            if (_IsCommError)
                return -17000;
            byte[] readBytes;
            // Power is rounded to one decimal with a dot, e.g. 12.34 becomes RL=12.3, whatever the
            // current culture.
            return SendAndRecieve($"RL={dPower.ToString("0.0", CultureInfo.InvariantCulture)}", out readBytes, 2000);
        }
        internal int SetTrigger(int iTrigger)
        {
            if (_IsCommError)
                return -17000;
            byte[] readBytes;
            return SendAndRecieve($"PM={iTrigger}", out readBytes, 2000);
        }
        internal int SetBurst(int iBurst)
        {
            if (_IsCommError)
                return -17000;
            byte[] readBytes;
            return SendAndRecieve($"BURST={iBurst}", out readBytes, 2000);
        }
        internal int SetRepRate(int iRepRate)
        {
            if (_IsCommError)
                return -17000;
            byte[] readBytes;
            return SendAndRecieve($"RRAMPSET={iRepRate}", out readBytes, 2000);
        }
        internal string GetData()
        {
            if (_IsCommError)
                return null;
            byte[] readBytes;
            // Receives without sending first, reading whatever the connection delivers within the
            // same timeout used by the commands.
            if (Recieve(out readBytes, 2000) == 0)
            {
                return System.Text.Encoding.Default.GetString(readBytes);
            }
            return null;
        }
    }
}
