using Aurora.Api;
using Aurora.Api.Devices;
using System;

namespace AuroraLaser.IPG.YLPP
{
    /// <summary>
    /// Driver for a fiber laser on a TCP link. In simulation mode every call returns success
    /// without touching hardware, and status getters report true.
    /// </summary>
    public class LaserDeviceYLPP : Device, ILaserDeviceIPG, ILaserDevice
    {
        private LaserYLPPSocketConn _laserYLPPSocketConn;
        public bool IsActivated_InAllLaserDevice = false;

        protected override int DoActivate(IDeviceConfig config)
        {
            // The config must be a LaserYLPPConfig. Any other type leaves Config null, and
            // ActivateDevice then throws when it reads ConnConfig.
            Config = config as LaserYLPPConfig;

            return ActivateDevice();
        }
        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }


        public LaserDeviceYLPP(string deviceId)
        {
            CommType = CommunicationType.Socket;
            DeviceId = deviceId;
        }

        protected Logger Log = new Logger("LaserDeviceYLPP");
        public int ActivateDevice()
        {
            // Either activation flag short-circuits activation, so a second call never opens the
            // socket again.
            if (IsActivated || IsActivated_InAllLaserDevice)
                return 0;
            if (IsSimul)
                return 0;

            // The connection is created only here, so in simulation mode the field stays null.
            _laserYLPPSocketConn = new LaserYLPPSocketConn(DeviceId, IsSimul);
            if (_laserYLPPSocketConn == null)
            {
                Log.E($"LaserObj is Null");
                return -3000000;
            }

            // The result of Open is passed back unchanged.
            return _laserYLPPSocketConn.Open(Config.ConnConfig as SocketConnConfig);
        }
        public int DeactivateDevice()
        {
            if (IsSimul)
                return 0;

            if (_laserYLPPSocketConn != null)
                _laserYLPPSocketConn.DisConnect();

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

            if (_laserYLPPSocketConn == null)
                return false;

            return true;
        }
        public int LaserOn()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLPPSocketConn.SetEmission(true);
        }
        public int LaserOff()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLPPSocketConn.SetEmission(false);
        }
        /// <summary>
        /// The laser has no guide laser command, so past the gate the call is refused.
        /// </summary>
        public int PilotLaserOn()
        {
            if (IsSimul)
                return 0;

            return -1000000;
        }
        public int PilotLaserOff()
        {
            if (IsSimul)
                return 0;

            return -1000000;
        }
        public bool GetPilotLaserStatus()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            // The YLPP has no guide-laser command, so no pilot state can be read.
            return false;
        }
        public bool GetLaserReady()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            return _laserYLPPSocketConn.GetLaserReady();
        }
        public bool GetPilotLaserSetBitStatus()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            return false;
        }
        public bool GetConnected()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            return _laserYLPPSocketConn.IsConnected();
        }
        public bool GetInitCommunication()
        {
            return GetConnected();
        }
        public bool GetEmissionStatus()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            return _laserYLPPSocketConn.GetEmissionStatus();
        }
        public bool GetLaserError()
        {
            if (IsSimul)
                return false;

            if (CanCallLaserFunction() == false)
                return false;

            return _laserYLPPSocketConn.GetLaserError();
        }
        /// <summary>
        /// The laser reports no warnings apart from its error flags, so this is always false.
        /// </summary>
        public bool GetWarningStatus()
        {
            return false;
        }

        /// <summary>
        /// nTarget is cast straight to eCommandYLPP without a range check, so it selects the
        /// command by number (SetRepetitionRate 7, SetNumberOfPulses 9, SetCurrentSetPoint 11, ...).
        /// </summary>
        public int SetData(Int32 nTarget, Int32 value)
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            // A failed or unanswered command returns -2000, which callers can tell apart from
            // -1000000 for a refused call.
            if (_laserYLPPSocketConn.SendCommand((eCommandYLPP)nTarget, value) == false)
                return -2000;

            return 0;
        }

        public int ResetLaser()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLPPSocketConn.ResetErrors();
        }


        public LaserYLPPConfig Config { get; set; }

        public string GetControlMode()
        {
            throw new NotImplementedException();
        }

        public bool GetControlModeSetStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetEStop()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserResetSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserStartSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public string GetPowerCenter()
        {
            throw new NotImplementedException();
        }

        public string GetPowerRing()
        {
            throw new NotImplementedException();
        }

        public bool GetStartLaserSetBitStatus()
        {
            throw new NotImplementedException();
        }
    }
}
