/*
 * Drives a TruDisk laser over a TCP socket connection. Each command method runs through the same
 * guards. DoActivate stores the config and ActivateDevice opens a new LaserTruDiskSocketConn;
 * DeactivateDevice disconnects it. The command methods return success at once in simulation mode.
 * Otherwise they ask CanCallLaserFunction whether the device is activated and has a connection,
 * and only then write a node through that connection. Most commands treat a write result of 1 as
 * success, returning ErrorCode.NORMAL, and map anything else to -1000000.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;

namespace AuroraLaser.Trumpf.TruDisk
{
    public class LaserDeviceTruDisk : Device, ILaserDeviceTrumpf, ILaserDevice
    {
        /// <summary>
        /// Created on each real activation and stays null in simulation mode, so
        /// CanCallLaserFunction would refuse there; this is why the command methods test IsSimul
        /// before the guard.
        /// </summary>
        private LaserTruDiskSocketConn _laserTruDiskSocketConn;
        /// <summary>
        /// Public flag that lets commands run even when this device's own IsActivated is false;
        /// CanCallLaserFunction refuses only when both flags are false.
        /// </summary>
        public bool IsActivated_InAllLaserDevice;

        /// <summary>
        /// ActivateDevice reads ConnConfig from this when it opens the socket, so it has to be
        /// assigned before activation.
        /// </summary>
        public LaserTruDiskConfig Config { get; set; }
        protected Logger Log = new Logger("LaserDeviceYLS");

        public LaserDeviceTruDisk(string deviceId) : base()
        {
            CommType = CommunicationType.Socket;
            DeviceId = deviceId;
        }

        //DeviceExtension에서 호출되는 함수
        protected override int DoActivate(IDeviceConfig config)
        {
            // Stored before activating because ActivateDevice takes the socket settings from
            // Config.ConnConfig.
            Config = config as LaserTruDiskConfig;
            return ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        public int ActivateDevice()
        {
            // An already active or simulated device reports success without building a connection,
            // so a repeated activation does not replace an open socket.
            if (IsActivated)
            {
                return ErrorCode.NORMAL;
            }
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }

            // The protocol is fixed to TCP, and the connection carries this device's id and
            // simulation flag.
            _laserTruDiskSocketConn = new LaserTruDiskSocketConn(DeviceId, IsSimul, SocketProtocol.Tcp, false);         //이미 소켓 Start한 상태의 소켓 Server 접근  

            if (_laserTruDiskSocketConn == null)
            {
                Log.E($"LaserObj is Null");
                return -3000000;
            }
            // The Open result becomes the activation result unchanged, so its codes are whatever
            // the connection reports.
            return _laserTruDiskSocketConn.Open(Config.ConnConfig as SocketConnConfig);
        }

        public int DeactivateDevice()
        {
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }

            // There is nothing to close when activation never created a connection.
            if (_laserTruDiskSocketConn != null)
            {
                _laserTruDiskSocketConn.DisConnect();
            }

            return ErrorCode.NORMAL;
        }
        /// <summary>
        /// Guard shared by the commands: true when either activation flag is set and a connection
        /// object exists. It does not test whether the socket is connected; GetConnected asks the
        /// connection for that.
        /// </summary>
        private bool CanCallLaserFunction()
        {
            if (IsActivated_InAllLaserDevice == false && IsActivated == false)
            {
                return false;
            }
            if (_laserTruDiskSocketConn == null)
            {
                return false;
            }
            return true;
        }

        #region ILaserDeviceTrumpf 구현

        /// <summary>
        /// Only a SetLaserOn result of 1 counts as success; for example 0 or a negative code both
        /// become -1000000, the same value a failed guard gives.
        /// </summary>
        public int LaserOn()                  // communication BIT Set
        {
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }
            if (CanCallLaserFunction() == false)
            {
                return -1000000;
            }

            if (_laserTruDiskSocketConn.SetLaserOn(true) != 1)
            {
                return -1000000;
            }

            return ErrorCode.NORMAL;
        }
        /// <summary>
        /// Takes the same path as LaserOn with false, so the two differ only in the value written.
        /// </summary>
        public int LaserOff()                 // communication BIT Set
        {
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }
            if (CanCallLaserFunction() == false)
            {
                return -1000000;
            }

            if (_laserTruDiskSocketConn.SetLaserOn(false) != 1)
            {
                return -1000000;
            }

            return ErrorCode.NORMAL;
        }

        /// <summary>
        /// Writes 1 to write node PILOT_LASER_ON (0x09); PilotLaserOff writes 0 to the same node.
        /// </summary>
        public int PilotLaserOn()
        {
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }
            if (CanCallLaserFunction() == false)
            {
                return -1000000;
            }

            if (_laserTruDiskSocketConn.SetData(csWriteNodeNo.PILOT_LASER_ON, 1) != 1)
            {
                return -1000000;
            }
            return ErrorCode.NORMAL;
        }          // communication BIT Set
        public int PilotLaserOff()
        {
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }
            if (CanCallLaserFunction() == false)
            {
                return -1000000;
            }

            if (_laserTruDiskSocketConn.SetData(csWriteNodeNo.PILOT_LASER_ON, 0) != 1)
            {
                return -1000000;
            }
            return ErrorCode.NORMAL;
        }         // communication BIT Set
        /// <summary>
        /// Outside simulation the result is false whatever the device state.
        /// </summary>
        public bool GetPilotLaserStatus()     // 옛날 소스에 없음
        {
            if (IsSimul)
            {
                return true;  // 옛날 True 였음
            }
            CanCallLaserFunction();
            return false;
        }
        public bool GetLaserReady()   // communication  // TruDisk 인터페이스 문서에서 System Ready는 Device 설정함에 System Ready 값을 의미... 옛날 소스는 상태 Bit를 가졌기 때문에 상태 Request를 사용했는데 ::: 일단 옛날 소스로 가자
        {
            if (IsSimul)
            {
                return true;  // 옛날 True 였음
            }
            // A failed guard reports not ready rather than an error code, so callers cannot tell
            // an inactive device from a laser that is not ready.
            if (CanCallLaserFunction() == false)
            {
                return false;
            }
            return _laserTruDiskSocketConn.GetLaserReady();
        }
        /// <summary>
        /// Behaves like GetPilotLaserStatus: true in simulation, otherwise false whatever the
        /// device state.
        /// </summary>
        public bool GetPilotLaserSetBitStatus()               // 옛날 소스에 없음
        {
            if (IsSimul)
            {
                return true;  // 옛날 True 였음
            }

            CanCallLaserFunction();
            return false;
        }
        #endregion

        #region Trumpf에서 필요한 기능 function 
      

        /// <summary>
        /// Reports false, not an error, when the device is not activated or has no connection;
        /// otherwise the connection's own state decides.
        /// </summary>
        public bool GetConnected()   // communication, 
        {
            if (IsSimul)
            {
                return true;  // 옛날 True 였음
            }

            if (CanCallLaserFunction() == false)
            {
                return false;
            }

            return _laserTruDiskSocketConn.GetConnected();
        }                   // step화면 구동장치 체크 확인
        #endregion

        #region Trumpf에서 필요없는 function - 구현 미 필요 
        /// <summary>
        /// The members from here to the end of the region throw NotImplementedException, so callers
        /// of the laser interfaces must not invoke them on this device.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Simulation returns 1, the connection's success value; a failed guard returns -1000000,
        /// as the other commands do.
        /// </summary>
        public int SetData(int nTarget, int value)             // step에서 사용하는 함수 - 일부 
        {
            if (IsSimul)
            {
                return 1;
            }

            if (CanCallLaserFunction() == false)
            {
                return -1000000;
            }

            // Passes the connection's result through unchanged, unlike the other commands, which
            // collapse it to ErrorCode.NORMAL or -1000000; nTarget is a write node such as a
            // csWriteNodeNo constant.
            return _laserTruDiskSocketConn.SetData(nTarget, value);
        }
            
        public int ResetLaser()                              // communication BIT Set
        {
            if (IsSimul)
            {
                return ErrorCode.NORMAL;
            }
            if (CanCallLaserFunction() == false)
            {
                return -1000000;
            }

            // Sets LASER_RESET (0x01) to 1; this method writes no 0 afterwards.
            if (_laserTruDiskSocketConn.SetData(csWriteNodeNo.LASER_RESET, 1) != 1)
            {
                return -1000000;
            }
            return ErrorCode.NORMAL;
        }
    }
}
