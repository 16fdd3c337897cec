using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;

namespace AuroraLaser.IPG.YLS
{
    /// <summary>
    /// Driver for a fiber laser on a TCP link. The state getters read STRUCT_LASER_DATA once per
    /// call. In simulation mode every call returns success without touching hardware, and status
    /// getters report true.
    /// </summary>
    public class LaserDeviceYLS : Device, ILaserDeviceIPG, ILaserDevice
    {
        // Status1 bits read by this driver; the other bits have no name here.
        private const int STATUS1_EMISSION_BIT = 0;
        private const int STATUS1_GUIDE_LASER_BIT = 1;

        private LaserYLSSocketConn _laserYLSSocketConn;
        public bool IsActivated_InAllLaserDevice = false;

        public LaserYLSConfig Config { get; set; }
        protected Logger Log = new Logger("LaserDeviceYLS");

        public LaserDeviceYLS(string deviceId)
        {
            CommType = CommunicationType.Socket;
            DeviceId = deviceId;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            // Any config type but LaserYLSConfig leaves Config null, and ActivateDevice throws.
            Config = config as LaserYLSConfig;
            return ActivateDevice();
        }
        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        public int ActivateDevice()
        {
            // Either activation flag short-circuits activation, so a second call never opens the
            // socket again.
            if (IsActivated || IsActivated_InAllLaserDevice)
                return 0;
            if (IsSimul)
                return 0;

            _laserYLSSocketConn = new LaserYLSSocketConn(DeviceId, IsSimul);
            if (_laserYLSSocketConn == null)
            {
                Log.E($"LaserObj is Null");
                return -3000000;
            }

            return _laserYLSSocketConn.Open(Config.ConnConfig as SocketConnConfig);
        }
        public int DeactivateDevice()
        {
            if (IsSimul)
                return 0;

            if (_laserYLSSocketConn != null)
                _laserYLSSocketConn.DisConnect();

            return 0;
        }

        /// <summary>
        /// Gate for every hardware call. It needs an activation flag set and a created connection,
        /// and returns -1000000 or false otherwise.
        /// </summary>
        bool CanCallLaserFunction()
        {
            if (IsActivated_InAllLaserDevice == false && IsActivated == false)
                return false;

            if (_laserYLSSocketConn == null)
                return false;

            return true;
        }

        /// <summary>
        /// Gate plus one read of the laser state; false when either fails.
        /// </summary>
        private bool ReadLaserData(out STRUCT_LASER_DATA data)
        {
            data = new STRUCT_LASER_DATA();
            if (CanCallLaserFunction() == false)
                return false;

            return _laserYLSSocketConn.ReadLaserData(out data);
        }

        private int SendCommand(eCommandYLS cmd)
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLSSocketConn.SendCommand(cmd);
        }

        public int LaserOn() { return SendCommand(eCommandYLS.EmissionOn); }
        public int LaserOff() { return SendCommand(eCommandYLS.EmissionOff); }
        public int PilotLaserOn() { return SendCommand(eCommandYLS.GuideLaserOn); }
        public int PilotLaserOff() { return SendCommand(eCommandYLS.GuideLaserOff); }
        public int ResetLaser() { return SendCommand(eCommandYLS.ResetAlarms); }

        /// <summary>
        /// nTarget is cast straight to eCommandYLS without a range check (SetCenterPower 7,
        /// SetRingPower 8), and value is sent as a UInt16.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLSSocketConn.SendCommand((eCommandYLS)nTarget, (UInt16)value);
        }

        public bool GetConnected()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            return _laserYLSSocketConn.IsConnected();
        }
        /// <summary>
        /// True when the laser answers a laser data read.
        /// </summary>
        public bool GetInitCommunication()
        {
            if (IsSimul)
                return true;

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data);
        }
        public bool GetEmissionStatus()
        {
            if (IsSimul)
                return true;

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) && (data.Status1 & (1u << STATUS1_EMISSION_BIT)) != 0;
        }
        public bool GetPilotLaserStatus()
        {
            if (IsSimul)
                return true;

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) && (data.Status1 & (1u << STATUS1_GUIDE_LASER_BIT)) != 0;
        }
        /// <summary>
        /// Ready when the laser answers and no alarm bit is set.
        /// </summary>
        public bool GetLaserReady()
        {
            if (IsSimul)
                return true;

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) && data.Alarm1 == 0 && data.Alarm2 == 0;
        }
        public bool GetLaserError()
        {
            if (IsSimul)
                return false;

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) && (data.Alarm1 != 0 || data.Alarm2 != 0);
        }
        public bool GetWarningStatus()
        {
            if (IsSimul)
                return false;

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) && (data.Warning1 != 0 || data.Warning2 != 0);
        }
        /// <summary>
        /// The set currents as decimal text; "" when the read fails.
        /// </summary>
        public string GetPowerCenter()
        {
            if (IsSimul)
                return "";

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) ? data.SetCentralCoreCurrent.ToString() : "";
        }
        public string GetPowerRing()
        {
            if (IsSimul)
                return "";

            STRUCT_LASER_DATA data;
            return ReadLaserData(out data) ? data.SetRingCoreCurrent.ToString() : "";
        }

        /// <summary>
        /// One entry per set bit, named by register and bit number (for example "Alarm1 bit 3");
        /// an empty list when no bit is set or the read fails.
        /// </summary>
        public List<string> Alarm1String() { return BitStrings("Alarm1", data => data.Alarm1); }
        public List<string> Alarm2String() { return BitStrings("Alarm2", data => data.Alarm2); }
        public List<string> StatusString() { return BitStrings("Status1", data => data.Status1); }

        private List<string> BitStrings(string register, Func<STRUCT_LASER_DATA, UInt32> field)
        {
            var list = new List<string>();
            if (IsSimul)
                return list;

            STRUCT_LASER_DATA data;
            if (ReadLaserData(out data) == false)
                return list;

            for (int bit = 0; bit < 32; bit++)
                if ((field(data) & (1u << bit)) != 0)
                    list.Add($"{register} bit {bit}");
            return list;
        }

        /// <summary>
        /// The laser has no command for these, so they always report false or "" (the pilot set
        /// bit reports true in simulation, like the other status getters).
        /// </summary>
        public bool GetPilotLaserSetBitStatus() { return IsSimul; }
        public string GetControlMode() { return ""; }
        public bool GetControlModeSetStatus() { return false; }
        public bool GetEStop() { return false; }
        public bool GetStartLaserSetBitStatus() { return false; }
        public bool GetLaserStartSetBitStatus() { return false; }
        public bool GetLaserResetSetBitStatus() { return false; }
    }
}
