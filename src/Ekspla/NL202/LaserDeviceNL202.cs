/*
 * Supplies default NL202 settings and a Device wrapper, LaserDeviceNL202, that holds a LaserNL202
 * directly. DoActivate stores the LaserEksplaConfig and calls ActivateDevice, which replaces any
 * earlier driver with a new one and connects it. DoDeactivate disconnects the driver and clears
 * IsSimul. Because the driver is typed as LaserNL202, members forward after an IsActivated check
 * alone, with no type test, and fall back to false or -1. GetConnected instead goes through
 * CanCallLaserFunction, and the laser-on, pilot, SetData and ILaserDeviceEkspla members return
 * fixed values or throw as in LaserDeviceEkspla.
 */
using System;
using Aurora.Api;
using System.Reflection;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;
using System.Windows.Interop;
using MahApps.Metro.Controls;
using System.Diagnostics;
using AuroraLaser.Ekspla.NL202;

namespace AuroraLaser.Ekspla.NL202 {
    public partial class LaserNL202Config : IDeviceConfig
    {
        /// <summary>
        /// Same grid attributes as the outer config: LaserType is hidden and read-only, and
        /// ConnConfig shows under Serial Connection.
        /// </summary>
        [SortIndex(0)]
        [Category("Common")]
        [Browsable(false)]
        [ReadOnly(true)]
        [DisplayName("Device Type")]
        public eLaserEksplaDeviceType LaserType { get; set; }

        [SortIndex(1)]
        [Category("Serial Connection")]
        [DisplayName("Serial Connection")]
        public IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// Gives UNKNOWN and its own serial settings; GetDefaultConfig runs this first and then
        /// overwrites both.
        /// </summary>
        public LaserNL202Config()
        {
            LaserType = eLaserEksplaDeviceType.UNKNOWN;
            ConnConfig = new SerialConnConfig()
            {
                PortNum = 11,
                BaudRate = 115200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,
                ReadTimeout = 1000,
                DtrEnable = true,
                RtsEnable = true,
            };
        }

        /// <summary>
        /// Unlike the constructor, which leaves UNKNOWN, this sets the type to MODEL_AXCEL. The
        /// laser parameter defaults are plain numbers. Nothing in this class applies or checks them.
        /// </summary>
        public static LaserNL202Config GetDefaultConfig()
        {
            // The initializer runs after the constructor, so these parameter values land on an
            // instance that already holds UNKNOWN and the constructor's serial settings. The next
            // two assignments replace those.
            LaserNL202Config config = new LaserNL202Config()
            {
                PUMP_LEVEL = 1,
                BURST_COUNT = 1,
                BURST_MODE = 1,
                REPETITION_RATE = 0.4,
                ENERGY_LEVEL = 1,
                WAVE_LENGTH = 10,
                ATTEN = 2,
                SYNC_MODE = 2
            };

            config.LaserType = eLaserEksplaDeviceType.MODEL_AXCEL;
            // A new SerialConnConfig with the same values replaces the constructor's one, which is
            // discarded.
            config.ConnConfig = new SerialConnConfig()
            {
                PortNum = 11,
                BaudRate = 115200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,
                ReadTimeout = 1000,
                DtrEnable = true,
                RtsEnable = true,
            };

            return config;
        }
    }
}

namespace AuroraLaser.Ekspla.NL202
{
    /// <summary>
    /// Laser device for NL202
    /// </summary>
    public class LaserDeviceNL202 : Device, ILaserDeviceEkspla, ILaserDevice
    {
        public const int MAX_SLAVES = 5;

        protected bool _isConnected = false;
        /// <summary>
        /// Typed as LaserNL202, so getters call it without a cast. It is null until the first
        /// ActivateDevice.
        /// </summary>
        protected LaserNL202 _laserNL202 = null;
        /// <summary>
        /// This is the outer LaserEksplaConfig, not LaserNL202Config. ActivateDevice hands this
        /// whole object to the LaserNL202 constructor.
        /// </summary>
        public LaserEksplaConfig Config { get; set; }

        public bool IsActivated_InAllLaserDevice = false;

        protected string LOG_TAG = "LaserDeviceNL202";
        protected readonly Logger LOG = new Logger("LaserDeviceNL202");

        /// <summary>
        /// StackFrame(1) is the caller's frame, so a call from ActivateDevice returns
        /// "ActivateDevice" for the log line.
        /// </summary>
        private string GetFuncName()
        {
            StackFrame stackFrame = new StackFrame(1); // 호출한 함수의 정보를 담고 있음
            MethodBase method = stackFrame.GetMethod();
            return method.Name;
        }

        /// <summary>
        /// Records identity and serial comm type only; unlike LaserDeviceEkspla it takes no laser
        /// type.
        /// </summary>
        public LaserDeviceNL202(string deviceId)
        {
            DeviceId = deviceId;
            Type = DeviceType.DEVICE_TYPE_ARM;
            CommType = CommunicationType.CommType_Serial;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            // The as cast leaves Config null for a config of another type, and ActivateDevice
            // passes that null on.
            Config = config as LaserEksplaConfig;

            return ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        /// <summary>
        /// Builds a new LaserNL202 on every activation and replaces the earlier one after
        /// disconnecting it.
        /// </summary>
        public int ActivateDevice()
        {
            LOG.I(GetFuncName() + " enter", "ActivateDevice");

            // Disconnects the earlier driver before its reference is replaced.
            _laserNL202?.Disconnect();
            _laserNL202 = new NL202.LaserNL202(DeviceId, Config, IsSimul);
            // Connect runs on the new driver, and its outcome is read back through GetConnected
            // just below.
            _laserNL202.Connect();

            // Returns -17000 when the new driver reports no connection, and 0 otherwise. The
            // driver stays in _laserNL202 either way.
            if (!_laserNL202.GetConnected())
                return -17000;

            return 0;
        }
        /// <summary>
        /// Dereferences _laserNL202 without a null check, so it needs an earlier ActivateDevice.
        /// Clearing IsSimul makes the next activation pass false unless it is set again.
        /// </summary>
        public int DeactivateDevice()
        {
            LOG.I(GetFuncName() + " enter", "DeactivateDevice");
            _laserNL202.Disconnect();

            IsSimul = false;
            return 0;
        }

        /// <summary>
        /// No type test here: once IsActivated is true, the call relies on _laserNL202 having been
        /// set by ActivateDevice.
        /// </summary>
        public double GetTemperature(int diode)
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetTemperature(diode);
        }

        /// <summary>
        /// When not activated, errorCode and errorMsg keep the caller's values and the result is
        /// false.
        /// </summary>
        public bool GetLastError(ref int errorCode, ref string errorMsg)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.GetLastError(ref errorCode, ref errorMsg) == true);
        }
        public void SetError(int errorCode, string errorMsg)
        {
            // Dropped without notice when not activated.
            if (!IsActivated)
                return;
            _laserNL202.SetError(errorCode, errorMsg);
        }

        /// <summary>
        /// The commands and setters below return false when not activated and otherwise the
        /// driver's own result. The == true comparison gives the same value as the driver's bool.
        /// </summary>
        public bool RunLaser()
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.RunLaser() == true);
        }
        public bool StartBurstShot()
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.StartBurstShot() == true);
        }
        public bool StopLaser()
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.StopLaser() == true);
        }
        public bool StopShot()
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.StopShot() == true);
        }
        public bool ResetFault()
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.ResetFault() == true);
        }


        /// <summary>
        /// Values pass to the driver unchanged; this class checks no range.
        /// </summary>
        public bool SetPumpLevel(double dValue)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetPumpLevel(dValue) == true);
        }
        public bool SetBurstCount(int nBurst)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetBurstCount(nBurst) == true);
        }
        public bool SetBurstMode(int nFireMode)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetBurstMode(nFireMode) == true);
        }
        public bool SetRepetitionRate(int nRepetition)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetRepetitionRate(nRepetition) == true);
        }
        public bool SetEnergyLevel(int nMod)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetEnergyLevel(nMod) == true);
        }

        public bool SetWaveLength(int nWaveLength)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetWaveLength(nWaveLength) == true);
        }
        public bool SetAttenuator(double dValue)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetAttenuator(dValue) == true);
        }
        public bool SetSyncMode(int nMode)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetSyncMode(nMode) == true);
        }

        public bool SetLaserParam(int nIndex, double dValue)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.SetLaserParam(nIndex, dValue) == true);
        }
        /// <summary>
        /// Reports only whether the driver call succeeded, not the parameter's value.
        /// </summary>
        public bool GetLaserParam(int nIndex)
        {
            if (!IsActivated)
                return false;
            return (_laserNL202.GetLaserParam(nIndex) == true);
        }

        public void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt)
        {
            if (!IsActivated)
                return;
            // Forwards the six values; no result comes back to the caller.
            _laserNL202.CheckLaserParmeter(nSynMode, nBurstMode, nBurstCount, nWaveLength, nRepetitionRate, dAtt);
        }

        /// <summary>
        /// The getters down to GetShotCnt return -1 when not activated, GetPumpLevel and
        /// GetAttTrans included. In LaserDeviceEkspla those two can also return 0.
        /// </summary>
        public int GetState()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetState();
        }
        public double GetPumpLevel()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetPumpLevel();
        }
        public int GetBurstMode()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetBurstMode();
        }
        public int GetBurstCount()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetBurstCount();
        }
        public double GetAttTrans()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetAttTrans();
        }
        public int GetRepetitionRate()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetRepetitionRate();
        }
        public int GetWaveLength()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetWaveLength();
        }
        public int GetEnergyLevel()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetEnergyLevel();
        }
        public int GetSyncMode()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetSyncMode();
        }
        public int GetQSWadjDelay()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetQSWadjDelay();
        }
        public int GetShotCnt()
        {
            if (!IsActivated)
                return -1;
            return _laserNL202.GetShotCnt();
        }

        #region Laser device functions

        /// <summary>
        /// Returns true when either IsActivated_InAllLaserDevice or IsActivated is true. GetConnected
        /// calls it, so it also answers when the LaserDevice facade activated this driver.
        /// </summary>
        private bool CanCallLaserFunction()
        {
            // For example, IsActivated_InAllLaserDevice true with IsActivated false gives true,
            // while both false gives false.
            if (!IsActivated_InAllLaserDevice)
                if (!IsActivated)
                    return false;

            return true;
        }

        /// <summary>
        /// These return fixed values without reaching the driver. The status getters report true
        /// whatever the laser's state.
        /// </summary>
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
        public bool GetPilotLaserStatus()
        {
            return true;
        }
        public bool GetLaserReady()
        {
            return true;
        }
        public bool GetPilotLaserSetBitStatus()
        {
            return true;
        }

        /// <summary>
        /// When only IsActivated_InAllLaserDevice is set, _laserNL202 must already exist, since it
        /// is dereferenced without a null check. The result is then the driver's own connection
        /// state.
        /// </summary>
        public bool GetConnected()
        {
            if (!CanCallLaserFunction())
                return false;
            return _laserNL202.GetConnected();
        }

        /// <summary>
        /// Ignores both arguments and returns 1.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            return 1;
        }

        /// <summary>
        /// Returns 0 without calling the driver; fault clearing goes through ResetFault.
        /// </summary>
        public int ResetLaser()
        {
            return 0;
        }

        #endregion
        #region ILaserDeviceEkspla interface members
        /// <summary>
        /// A caller reaching any member in this region gets NotImplementedException.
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
    }
}
