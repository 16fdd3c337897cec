/*
 * Adapts a laser reached over a UDP socket connection to the ILaserDevice calls. ActivateDevice
 * creates a LaserArmSocketConn and opens it with the LaserArmConfig given to DoActivate. Each
 * laser call from LaserOn onward follows the same pattern. In simulation it returns a fixed value
 * without touching the connection. Before activation, or without a connection, it returns
 * LASER_NOT_ACTIVATE_ERROR, false, an empty string or null. Otherwise it returns the connection's
 * own result unchanged. Nothing is cached in this class; every status call goes to the connection.
 */
using System.Collections.Generic;
using AuroraLaser.Coherent.RapidLX;

namespace AuroraLaser.Coherent.Arm
{
    public class LaserDeviceArm : Aurora.Api.Device, ILaserDeviceCoherent, ILaserDevice
    {
        /// <summary>
        /// Returned by ActivateDevice when the connection object is null.
        /// </summary>
        private const int LASER_ACTIVATE_ERROR = -3000000;
        /// <summary>
        /// Returned by the int-returning calls when CanCallLaserFunction fails; it is the same
        /// number the Satsuma class returns.
        /// </summary>
        private const int LASER_NOT_ACTIVATE_ERROR = -1000000;

        /// <summary>
        /// Stays null until ActivateDevice runs outside simulation. DeactivateDevice disconnects it
        /// but keeps the reference.
        /// </summary>
        private LaserArmSocketConn _laserArmSocktConn = null;

        public LaserArmConfig Config { get; set; }

        protected Aurora.Api.Logger Log = new Aurora.Api.Logger("LaserDeviceArm");
        public bool IsActivated_InAllLaserDevice = false;

        public LaserDeviceArm(string deviceId)
        {
            CommType = Aurora.Api.CommunicationType.SOCKET;
            DeviceId = deviceId;
        }

        /// <summary>
        /// The as-cast leaves Config null for a config of another type, and that null is passed to
        /// Open.
        /// </summary>
        protected override int DoActivate(Aurora.Api.IDeviceConfig config)
        {
            Config = config as LaserArmConfig;
            return ActivateDevice();
        }
        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        public int ActivateDevice()
        {
            // When either flag is set, activation returns 0 without creating another connection.
            if (IsActivated == true || IsActivated_InAllLaserDevice == true) return 0;//Arm laser Device only 1 times       

            //Simulate인경우 
            if (IsSimul == true)
            {
                return 0;
            }

            // Create Laser Interface
            _laserArmSocktConn = new LaserArmSocketConn(DeviceId, IsSimul, Aurora.Api.Devices.SocketProtocol.UDP);

            if (_laserArmSocktConn == null)
            {
                Log.E(string.Format("LaserObj is Null"), "ActivateDevice");
                return LASER_ACTIVATE_ERROR;
            }

            // Open's result is returned unchanged, so success or an error code comes from the
            // connection.
            return _laserArmSocktConn.Open(Config);
        }

        public int DeactivateDevice()
        {
            if (IsSimul == true)
            {
                return 0;
            }

            // Returns 0 whether or not a connection existed.
            if (_laserArmSocktConn != null)
                _laserArmSocktConn.DisConnect();

            return 0;
        }

        /// <summary>
        /// Needs both an activation flag and a connection object. The null check covers an
        /// ActivateDevice that was never run or stopped early, and simulation never gets here
        /// because each caller returns first.
        /// </summary>
        bool CanCallLaserFunction()
        {
            if (IsActivated_InAllLaserDevice == false && IsActivated == false)
                return false;

            if (_laserArmSocktConn == null)
                return false;

            return true;
        }

        public int LaserOn()
        {
            // In simulation the int calls return 0, most bool status calls return true, and the
            // error, reset-bit, start-bit and warning calls return false.
            if (IsSimul == true)
            {
                return 0;
            }

            if (!CanCallLaserFunction())
                return LASER_NOT_ACTIVATE_ERROR;

            return _laserArmSocktConn.LaserOn();
        }

        public int LaserOff()
        {
            if (IsSimul == true)
            {
                return 0;
            }

            if (!CanCallLaserFunction())
                return LASER_NOT_ACTIVATE_ERROR;

            return _laserArmSocktConn.LaserOff();
        }
        public int PilotLaserOn()
        {
            if (IsSimul == true)
            {
                return 0;
            }

            if (!CanCallLaserFunction())
                return LASER_NOT_ACTIVATE_ERROR;

            return _laserArmSocktConn.PilotLaserOn();
        }
        public int PilotLaserOff()
        {
            if (IsSimul == true)
            {
                return 0;
            }

            if (!CanCallLaserFunction())
                return LASER_NOT_ACTIVATE_ERROR;

            return _laserArmSocktConn.PilotLaserOff();
        }
        public bool GetPilotLaserStatus()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetPilotLaserStatus();
        }
        public bool GetLaserReady()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetLaserReady();
        }
        public bool GetPilotLaserSetBitStatus()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetPilotLaserSetBitStatus();
        }
        public bool GetConnected()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetConnected();
        }
        public string GetControlMode()
        {
            if (IsSimul == true)
            {
                // An empty mode can mean simulation, no activation, or a value from the
                // connection.
                return "";
            }

            if (!CanCallLaserFunction())
                return "";
           
            return _laserArmSocktConn.GetControlMode();
        }
        public bool GetControlModeSetStatus()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;
            
            return _laserArmSocktConn.GetControlModeSetStatus();
        }
        public bool GetEmissionStatus()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;
            
            return _laserArmSocktConn.GetEmissionStatus();
        }
        public bool GetEStop()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetEStop();
        }
        public bool GetInitCommunication()
        {
            if (IsSimul == true)
            {
                return true;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetInitCommunication();
        }
        public bool GetLaserError()
        {
            if (IsSimul == true)
            {
                // Simulation reports no error.
                return false;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetLaserError();
        }
        public bool GetLaserResetSetBitStatus()
        {
            if (IsSimul == true)
            {
                return false;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetLaserResetSetBitStatus();
        }
        public bool GetLaserStartSetBitStatus()
        {
            if (IsSimul == true)
            {
                return false;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetLaserStartSetBitStatus();
        }
        public string GetPowerCenter()
        {
            if (IsSimul == true)
            {
                return "";
            }

            if (!CanCallLaserFunction())
                return "";

            return _laserArmSocktConn.GetPowerCenter();
        }
        public string GetPowerRing()
        {
            if (IsSimul == true)
            {
                return "";
            }

            if (!CanCallLaserFunction())
                return "";

            return _laserArmSocktConn.GetPowerRing();
        }
        public bool GetStartLaserSetBitStatus()
        {
            if (IsSimul == true)
            {
                return false;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetStartLaserSetBitStatus();
        }
        public bool GetWarningStatus()
        {
            if (IsSimul == true)
            {
                return false;
            }

            if (!CanCallLaserFunction())
                return false;

            return _laserArmSocktConn.GetWarningStatus();
        }
        public int SetData(int nTarget, int value)
        {
            if (IsSimul == true)
            {
                return 0;
            }

            if (!CanCallLaserFunction())
                return LASER_NOT_ACTIVATE_ERROR;

            // nTarget and value are passed through unchanged; their meaning is defined by the
            // connection.
            return _laserArmSocktConn.SetData(nTarget, value);
        }
        public int ResetLaser()
        {
            if (IsSimul == true)
            {
                return 0;
            }

            if (!CanCallLaserFunction())
                return LASER_NOT_ACTIVATE_ERROR;

            return _laserArmSocktConn.ResetLaser();
        }

        public string GetErrorMessage()
        {
            if (IsSimul == true)
            {
                return "";
            }
            // Returns an empty string before activation, the same as in simulation.
            if (!CanCallLaserFunction())
                return "";

            return _laserArmSocktConn.GetErrorMessage();
        }

        /// <summary>
        /// In simulation or before activation this returns null rather than an empty list, so
        /// callers must check for null.
        /// </summary>
        public List<string> GetErrorMessages()
        {
            if (IsSimul == true)
            {
                return null;
            }

            if (!CanCallLaserFunction())
                return null;

            return _laserArmSocktConn.GetErrorMessages();
        }
    }
}
