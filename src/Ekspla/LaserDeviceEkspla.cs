/*
 * Holds the serial and NL202 settings for an Ekspla laser and exposes the laser through the Device
 * lifecycle. DoActivate stores the config and calls ActivateDevice, which replaces any earlier
 * driver object with a new LaserNL202 built from DeviceId, Config and IsSimul, then connects it.
 * DoDeactivate reaches DeactivateDevice, which disconnects the driver and clears IsSimul. The
 * command, setter and getter members first check IsActivated, then check that _laserObj is a
 * LaserNL202 before forwarding, and otherwise fall back to false, -1 or 0. The laser-on, pilot and
 * SetData members return fixed values without reaching the driver, and the ILaserDeviceEkspla
 * region throws NotImplementedException.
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

namespace AuroraLaser.Ekspla
{
    /// <summary>
    /// Settings object edited in a PropertyTools grid. SortIndex orders the properties and Category
    /// groups them. Browsable(false) keeps LaserType and IsNL202 out of the grid, so those two are
    /// set from code such as GetDefaultConfig.
    /// </summary>
    public class LaserEksplaConfig : IDeviceConfig
    {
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

        [SortIndex(2)]
        [Category("Laser Parameters")]
        [Browsable(false)]
        [DisplayName("Is NL202 Device")]
        public bool IsNL202 { get; set; }
        /// <summary>
        /// Shown in the grid only while IsNL202 is true. The string must match the IsNL202 property
        /// name, so renaming that property also needs this attribute changed.
        /// </summary>
        [PropertyTools.DataAnnotations.VisibleBy("IsNL202")]
        [DisplayName("NL202 Configs")]
        public LaserNL202Config NL202Config { get; set; }
        

        /// <summary>
        /// Every new instance gets type UNKNOWN, its own SerialConnConfig and a non-null
        /// NL202Config, so code reading NL202Config finds an object even while IsNL202 is false.
        /// </summary>
        public LaserEksplaConfig()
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

            IsNL202 = false;
            NL202Config = new LaserNL202Config();
        }

        /// <summary>
        /// Starts from the constructor's instance, then sets the requested type and a fresh
        /// SerialConnConfig with the same values as the constructor's. Callers can change the
        /// returned connection settings without touching another config.
        /// </summary>
        public static LaserEksplaConfig GetDefaultConfig(eLaserEksplaDeviceType type)
        {
            LaserEksplaConfig config = new LaserEksplaConfig();

            config.LaserType = type;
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

            // Only NL202 turns on the NL202 section and loads its defaults. The other types keep
            // IsNL202 false and the constructor's NL202Config.
            if (type == eLaserEksplaDeviceType.NL202)
            {
                config.IsNL202 = true;
                config.NL202Config = LaserNL202Config.GetDefaultConfig();
            }

            return config;
        }
    }

    /// <summary>
    /// Laser device 
    /// </summary>
    public class LaserDeviceEkspla : Device, ILaserDeviceEkspla, ILaserDevice
    {
        public const int MAX_SLAVES = 5;

        protected bool _isConnected = false;
        /// <summary>
        /// Set from the constructor. ActivateDevice does not read it and builds a LaserNL202
        /// whatever type was passed.
        /// </summary>
        protected eLaserEksplaDeviceType _laserType { set; get; }
        /// <summary>
        /// Null until the first ActivateDevice. The "is NL202.LaserNL202" tests below are false on
        /// null, so the forwarding members also fall back then.
        /// </summary>
        protected LaserEksplaObject _laserObj = null;
        public LaserEksplaConfig Config { get; set; }

        /// <summary>
        /// Public flag, false by default; in this class only CanCallLaserFunction reads it.
        /// </summary>
        public bool IsActivated_InAllLaserDevice = false;

        protected string LOG_TAG = "LaserEkspla";
        protected readonly Logger LOG = new Logger("LaserEkspla");

        /// <summary>
        /// StackFrame(1) skips this method's own frame, so a call from DeactivateDevice returns
        /// "DeactivateDevice" and the log line reads "DeactivateDevice enter".
        /// </summary>
        private string GetFuncName()
        {
            StackFrame stackFrame = new StackFrame(1); // 호출한 함수의 정보를 담고 있음
            MethodBase method = stackFrame.GetMethod();
            return method.Name;
        }

        /// <summary>
        /// Only records identity and the serial comm type; no connection is opened until
        /// activation.
        /// </summary>
        public LaserDeviceEkspla(string deviceId, eLaserEksplaDeviceType type)
        {
            DeviceId = deviceId;
            Type = DeviceType.DEVICE_TYPE_ARM;
            CommType = CommunicationType.CommType_Serial;
            _laserType = type;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            // The as cast leaves Config null when a config of another type arrives, and that null
            // is passed on to the LaserNL202 constructor.
            Config = config as LaserEksplaConfig;

            return ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        /// <summary>
        /// Creates a new LaserNL202 on every call and replaces any earlier one after
        /// disconnecting it. IsSimul goes to the object, which decides whether to simulate.
        /// </summary>
        public int ActivateDevice()
        {
            LOG.I(GetFuncName() + " enter", "ActivateDevice");

            // Closes the earlier object's connection before its reference is dropped, so a
            // repeated activation does not leave it connected.
            _laserObj?.Disconnect();
            _laserObj = new NL202.LaserNL202(DeviceId, Config, IsSimul);
            _laserObj.Connect();

            // Returns -17000 when the new object reports no connection after Connect, and 0
            // otherwise. The object stays in _laserObj either way, so DeactivateDevice can still
            // disconnect it.
            if (!_laserObj.GetConnected())
                return -17000;

            return 0;
        }
        /// <summary>
        /// Dereferences _laserObj without a null check, so it needs an earlier ActivateDevice.
        /// Clearing IsSimul means the next activation passes false to LaserNL202 unless IsSimul is
        /// set again first.
        /// </summary>
        public int DeactivateDevice()
        {
            LOG.I(GetFuncName() + " enter", "DeactivateDevice");
            _laserObj.Disconnect();

            IsSimul = false;
            return 0;
        }

        /// <summary>
        /// Returns -1 when not activated or when _laserObj is not a LaserNL202; otherwise it
        /// returns the driver's value for that diode index.
        /// </summary>
        public double GetTemperature(int diode)
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return _laserObj.GetTemperature(diode);
            return -1;
        }

        /// <summary>
        /// errorCode and errorMsg are written only by the driver. When not activated they keep the
        /// caller's values and the result is false.
        /// </summary>
        public bool GetLastError(ref int errorCode, ref string errorMsg)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.GetLastError(ref errorCode, ref errorMsg) == true)
                return true;
            return false;
        }
        /// <summary>
        /// When not activated the error is dropped without notice.
        /// </summary>
        public void SetError(int errorCode, string errorMsg)
        {
            if (!IsActivated)
                return;
            if (_laserObj is NL202.LaserNL202)
            {
                _laserObj.SetError(errorCode, errorMsg);
                return;
            }
        }

        /// <summary>
        /// RunLaser and the commands and setters below share one pattern: true only when the device
        /// is activated, _laserObj is a LaserNL202 and the driver call returns true. If any of
        /// those fails, the result is false.
        /// </summary>
        public bool RunLaser()
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.RunLaser() == true)
                return true;
            return false;
        }
        public bool StartBurstShot()
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.StartBurstShot() == true)
                return true;
            return false;
        }
        public bool StopLaser()
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.StopLaser() == true)
                return true;
            return false;
        }
        public bool StopShot()
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.StopShot() == true)
                return true;
            return false;
        }
        public bool ResetFault()
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.ResetFault() == true)
                return true;
            return false;
        }


        /// <summary>
        /// Values go to the driver unchanged. No range check happens in this class, so limits are
        /// left to LaserNL202.
        /// </summary>
        public bool SetPumpLevel(double dValue)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetPumpLevel(dValue) == true)
                return true;
            return false;
        }
        public bool SetBurstCount(int nBurst)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetBurstCount(nBurst) == true)
                return true;
            return false;
        }
        public bool SetBurstMode(int nFireMode)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetBurstMode(nFireMode) == true)
                return true;
            return false;
        }
        public bool SetRepetitionRate(int nRepetition)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetRepetitionRate(nRepetition) == true)
                return true;
            return false;
        }
        public bool SetEnergyLevel(int nMod)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetEnergyLevel(nMod) == true)
                return true;
            return false;
        }

        public bool SetWaveLength(int nWaveLength)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetWaveLength(nWaveLength) == true)
                return true;
            return false;
        }
        public bool SetAttenuator(double dValue)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetAttenuator(dValue) == true)
                return true;
            return false;
        }
        public bool SetSyncMode(int nMode)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetSyncMode(nMode) == true)
                return true;
            return false;
        }

        public bool SetLaserParam(int nIndex, double dValue)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.SetLaserParam(nIndex, dValue) == true)
                return true;
            return false;
        }
        /// <summary>
        /// Returns only whether the driver call succeeded; no parameter value comes back through
        /// this method.
        /// </summary>
        public bool GetLaserParam(int nIndex)
        {
            if (!IsActivated)
                return false;
            if (_laserObj is NL202.LaserNL202 && _laserObj.GetLaserParam(nIndex) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Forwards all six values to the driver and returns nothing, so the caller gets no result
        /// here.
        /// </summary>
        public void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt)
        {
            if (!IsActivated)
                return;
            if (_laserObj is NL202.LaserNL202)
            {
                _laserObj.CheckLaserParmeter(nSynMode, nBurstMode, nBurstCount, nWaveLength, nRepetitionRate, dAtt);
                return;
            }
        }

        /// <summary>
        /// The as cast is needed because LaserEksplaObject declares none of these getters; the
        /// preceding is test makes the cast non-null. The getters down to GetShotCnt return -1 on
        /// fallback unless noted.
        /// </summary>
        public int GetState()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetState();
            return -1;
        }
        /// <summary>
        /// Returns -1 when not activated but 0 when _laserObj is not a LaserNL202, so 0 alone does
        /// not show that a level was read.
        /// </summary>
        public double GetPumpLevel()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetPumpLevel();
            return 0;
        }
        public int GetBurstMode()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetBurstMode();
            return -1;
        }
        public int GetBurstCount()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetBurstCount();
            return -1;
        }
        /// <summary>
        /// Same -1 and 0 fallback split as GetPumpLevel.
        /// </summary>
        public double GetAttTrans()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetAttTrans();
            return 0;
        }
        public int GetRepetitionRate()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetRepetitionRate();
            return -1;
        }
        public int GetWaveLength()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetWaveLength();
            return -1;
        }
        public int GetEnergyLevel()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetEnergyLevel();
            return -1;
        }
        public int GetSyncMode()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetSyncMode();
            return -1;
        }
        public int GetQSWadjDelay()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetQSWadjDelay();
            return -1;
        }
        public int GetShotCnt()
        {
            if (!IsActivated)
                return -1;
            if (_laserObj is NL202.LaserNL202)
                return (_laserObj as NL202.LaserNL202).GetShotCnt();
            return -1;
        }

        #region Laser device functions

        /// <summary>
        /// False only when both flags are false. For example, IsActivated_InAllLaserDevice true
        /// with IsActivated false gives true. GetConnected in this class tests IsActivated directly
        /// instead.
        /// </summary>
        private bool CanCallLaserFunction()
        {
            if (!IsActivated_InAllLaserDevice)
                if (!IsActivated)
                    return false;

            return true;
        }

        /// <summary>
        /// LaserOn, LaserOff and the pilot-laser members return fixed values and send nothing to
        /// the driver. The status getters report true whatever the laser's state.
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
        /// Needs IsActivated; otherwise the result is the driver's own connection state.
        /// </summary>
        public bool GetConnected()
        {
            if (!IsActivated)
                return false;

            if (_laserObj is NL202.LaserNL202 && _laserObj.GetConnected())
                return true;
            return false;
        }

        /// <summary>
        /// Ignores both arguments and returns 1.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            return 1;
        }

        /// <summary>
        /// Returns 0 without calling the driver; clearing a fault goes through ResetFault.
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
