/*
 * Exposes laser control operations as a device by forwarding them to a serial connection object.
 * DoActivate stores the config and calls ActivateDevice, which builds the connection from the
 * device id and opens it with the config's serial settings. DoDeactivate disconnects it. Each
 * laser operation follows the same path: in simulation mode it returns a fixed success value at
 * once. Otherwise CanCallLaserFunction must pass, or the call returns -1000000 or false, and then
 * the request goes to the connection.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;

using static AuroraLaser.IPG.YLPN.LaserYLPNSerialConn;

namespace AuroraLaser.IPG.YLPN
{
    public class LaserDeviceYLPN : Device, ILaserDeviceIPG, ILaserDevice
    {
        /// <summary>
        /// Stays null until a non-simulated activation creates it, and CanCallLaserFunction refuses
        /// every call while it is null.
        /// </summary>
        private LaserYLPNSerialConn _laserYLPNSerialConn;
        /// <summary>
        /// When true, ActivateDevice skips opening the connection, and laser functions may run even
        /// if IsActivated is false.
        /// </summary>
        public bool IsActivated_InAllLaserDevice = false;

        protected override int DoActivate(IDeviceConfig config)
        {
            // The `as` cast leaves Config null for any other config type, and ActivateDevice then
            // reads Config.ConnConfig.
            Config = config as LaserYLPNConfig;

            return ActivateDevice();
        }
        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }


        /// <summary>
        /// The constructor only records the id; no connection exists until activation.
        /// </summary>
        public LaserDeviceYLPN(string deviceId)
        {
            CommType = CommunicationType.NOCOMM;
            DeviceId = deviceId;
        }

        protected Logger Log = new Logger("LaserDeviceYLPN");
        public int ActivateDevice()
        {
            // If either flag says the device is already active, this returns 0 and keeps the
            // existing connection rather than opening a new one.
            if (IsActivated || IsActivated_InAllLaserDevice)
                return 0;
            // In simulation the connection is never created, so every laser method must return its
            // simulated value before it reaches CanCallLaserFunction.
            if (IsSimul)
                return 0;

            _laserYLPNSerialConn = new LaserYLPNSerialConn(DeviceId, IsSimul);
            if (_laserYLPNSerialConn == null)
            {
                Log.E($"LaserObj is Null");
                return -3000000;
            }

            // The result of Open is returned unchanged as the activation result.
            return _laserYLPNSerialConn.Open(Config.ConnConfig as SerialConnConfig);
        }
        public int DeactivateDevice()
        {
            if (IsSimul)
                return 0;

            // The connection object is disconnected but not cleared, and this method always
            // reports 0.
            if (_laserYLPNSerialConn != null)
                _laserYLPNSerialConn.DisConnect();

            return 0;
        }

        /// <summary>
        /// Returns true only when at least one activation flag is set and a connection object
        /// exists.
        /// </summary>
        bool CanCallLaserFunction()
        {
            if (IsActivated_InAllLaserDevice == false && IsActivated == false)
                return false;

            if (_laserYLPNSerialConn == null)
                return false;

            return true;
        }
        public int LaserOn()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLPNSerialConn.SetEmissionEnable(true);
        }
        public int LaserOff()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            return _laserYLPNSerialConn.SetEmissionEnable(false);
        }
        public int PilotLaserOn()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            // A false from the connection maps to -1000000, the same code used for "not callable",
            // so callers cannot tell the two cases apart.
            if(_laserYLPNSerialConn.SetGuideLaser(true) == false)
                return -1000000;

            return 0;
        }
        public int PilotLaserOff()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            if (_laserYLPNSerialConn.SetGuideLaser(false) == false)
                return -1000000;

            return 0;
        }
        public bool GetPilotLaserStatus()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            return false;
        }
        public bool GetLaserReady()
        {
            if (IsSimul)
                return true;

            if (CanCallLaserFunction() == false)
                return false;

            // Refreshes the status before IsEmissionReady is read, so the result reflects the
            // latest update.
            _laserYLPNSerialConn.UpdateStatus();
            return _laserYLPNSerialConn.IsEmissionReady;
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

            return _laserYLPNSerialConn.IsConnected();
        }

        public int SetData(Int32 nTarget, Int32 value)
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            // nTarget is cast straight to eSetCommand with no range check. A failed send returns
            // -2000, which is distinct from the -1000000 returned when the laser cannot be called.
            if (_laserYLPNSerialConn.SendCommand((eSetCommand)nTarget, value, 1) == false)
                return -2000;

            return 0; 
        }

        public int ResetLaser()
        {
            if (IsSimul)
                return 0;

            if (CanCallLaserFunction() == false)
                return -1000000;

            // The connection's reset result is passed through as is.
            return _laserYLPNSerialConn.ResetAlarm();
        }


        /// <summary>
        /// DoActivate assigns this, and it must hold a serial ConnConfig before ActivateDevice
        /// opens the port.
        /// </summary>
        public LaserYLPNConfig Config { get; set; }

        public string GetControlMode()
        {
            throw new NotImplementedException();
        }

        public bool GetControlModeSetStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetEmissionStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetEStop()
        {
            throw new NotImplementedException();
        }

        public bool GetInitCommunication()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserError()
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

        public bool GetWarningStatus()
        {
            throw new NotImplementedException();
        }
    }
}
