/*
 * Drives one Coherent Compact laser over a serial link through a LaserCompactMiniSerialConn, or
 * fakes its readings when the device runs in simulation. Activation builds a fresh connection and
 * connects it with the device config. On a real device it then saves the config and publishes a
 * serial-number event when the connection asks for it. Most other methods forward to that
 * connection, so they need activation to have run first. Status and network checks raise alarms
 * whose codes carry this laser's index, and ClearAlarms decodes them to choose between an error
 * reset, a reconnect or a plain clear.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using MathNet.Numerics.Distributions;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reactive.Disposables;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AuroraLaser.Coherent.RapidLX;

namespace AuroraLaser.Coherent.Compact
{
    public class LaserDeviceCompact : Device, ILaserDeviceCoherent, ILaserDevice
    {
        protected readonly Logger Log;

        LaserCompactMiniConfig config;
        /// <summary>
        /// Created anew on each ActivateDevice; methods that dereference it without a null check
        /// need activation to have run first.
        /// </summary>
        LaserCompactMiniSerialConn _laserCompactMiniSerialConn;
        public LaserCompactMiniConfig Config { get => config; set => config = value; }
        /// <summary>
        /// Laser position within the module; it enters every alarm code this device raises as Index
        /// * 100.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Returned by SetOutputPower when the connection rejects the power value.
        /// </summary>
        protected const short FAIL = -1;
        /// <summary>
        /// Last requested power percent; the simulated Update builds its fake power reading from
        /// it.
        /// </summary>
        double _powerPerc;
        /// <summary>
        /// Random sources for simulation, created only by ActivateDevice in simulation mode; the
        /// simulated branch of Update needs them.
        /// </summary>
        Random _randomInt;
        Normal _randomValue;
        /// <summary>
        /// Scales each Normal(0, 0.1) sample by 5, giving simulated power noise with a standard
        /// deviation of 0.5 percent.
        /// </summary>
        const double magForGaussian = 5;
        /// <summary>
        /// Thousands part of every alarm code: 32 * 1000.
        /// </summary>
        const int _alarmPrefix = 32;
        /// <summary>
        /// Serializes callers of ClearAlarms.
        /// </summary>
        private object _alarmObject = new object();
        /// <summary>
        /// Taken with TryEnter in Reconnect, so a second concurrent caller skips the reconnect
        /// instead of waiting.
        /// </summary>
        private readonly object _alarmLockReconnectObj = new object();

        /// <summary>
        /// To support feature of Activation for all laser device in single laser module
        /// </summary>
        public bool IsActivated_InAllLaserDevice = false;
        /// <summary>
        /// Only sets identity, type and logger name; no connection is opened until activation.
        /// </summary>
        public LaserDeviceCompact(string deviceId, int laserIndex = 0)
        {
            DeviceId = deviceId;
            CommType = CommunicationType.Serial;
            Type = DeviceType.Laser;
            Index = laserIndex;
            Log = new Logger("Compact_" + deviceId);
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            // The as cast leaves Config null when a different config type is passed, and
            // ActivateDevice then hands that null to Connect.
            Config = config as LaserCompactMiniConfig;

            return this.ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return this.DeactivateDevice();
        }

        public int ActivateDevice()
        {
            // A new connection object replaces any previous one on every activation.
            _laserCompactMiniSerialConn = new LaserCompactMiniSerialConn(this.DeviceId, this.IsSimul);
            var ret = _laserCompactMiniSerialConn.Connect(Config);

            // In simulation the connect result is returned without logging or config saving, and
            // the random sources used by Update are created.
            if (!IsSimul)
            {
                if (ret == (int)ERROR_CODE.ERR_SUCCESS)
                {                    
                    // The connection sets this flag; the device config is saved and
                    // LaserEvent.EVENT_ID_SerialNumberUpdate is published before the flag is
                    // cleared.
                    if (_laserCompactMiniSerialConn.NeedConfigSave)
                    {
                        Aurora.ApplicationExt.AuroraEnv(Application.Current).DeviceManager.SaveDeviceConfig(DeviceId);
                        base.EventPublisher.Publish(new Aurora.Api.EventMessage("LaserCompactMini", LaserEvent.EVENT_ID_SerialNumberUpdate));
                        _laserCompactMiniSerialConn.NeedConfigSave = false;
                        Log.I($"Serial number ({Config.SerialNumber}) is saved", nameof(ActivateDevice));
                    }

                    Log.I($"Activated Laser : {DeviceId}", nameof(ActivateDevice));
                }
                else
                {
                    Log.E($"Activate Laser : {DeviceId} Fail", nameof(ActivateDevice));
                }
            }
            else
            {
                _randomInt = new Random();
                _randomValue = new Normal(0, 0.1);
            }

            return ret;
        }

        public int DeactivateDevice()
        {
            Log.I($"Deactivate Laser : {DeviceId}", nameof(DeactivateDevice));
            // Only a real device has a connection to close; simulation just reports success.
            if (!IsSimul)
                return _laserCompactMiniSerialConn.Disconnect();
            else 
                return (int)ERROR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Returns ERR_SUCCESS only when it got the lock, found a communication fault or a dropped
        /// link, and the connection's Reconnect succeeded, after which both network alarms are
        /// cleared. Every other path, including a busy lock or a healthy link, returns
        /// LASER_NOT_CONNECTED.
        /// </summary>
        public int Reconnect()
        {
            if (Monitor.TryEnter(_alarmLockReconnectObj))
            {
                try
                {
                    if (this.IsCommError || !_laserCompactMiniSerialConn.IsConnected())
                    {
                        if (_laserCompactMiniSerialConn.Reconnect() == (int)ERROR_CODE.ERR_SUCCESS)
                        {
                            ClearAlarm(CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_NETWORK_ERROR));
                            ClearAlarm(CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_NETWORK_NOTCONNECT));
                            return (int)ERROR_CODE.ERR_SUCCESS;
                        }                    
                    }
                }
                finally
                {
                    // Released in finally so an exception from the connection cannot leave later
                    // Reconnect calls skipping forever.
                    Monitor.Exit(_alarmLockReconnectObj);
                }
            }

            return (int)ERROR_CODE.LASER_NOT_CONNECTED;
        }

        /// <summary>
        /// Updates IsCommError as a side effect; while not activated it returns false without
        /// touching that flag.
        /// </summary>
        public bool IsConnected()
        {
            if (!CanCallLaserFunction())
                return false;

            this.IsCommError = !_laserCompactMiniSerialConn.IsConnected();
            return !this.IsCommError;
        }

        public bool IsNetworkError()
        {
            // With no connection yet, it reports a network error but raises no alarm.
            if (_laserCompactMiniSerialConn == null)
            {
                Log.E($"{DeviceId} is null", nameof(IsNetworkError));
                return true;
            }

            this.IsCommError = _laserCompactMiniSerialConn.IsNetworkError || !_laserCompactMiniSerialConn.IsConnected();
            if (this.IsCommError)
            {
                // A dropped link takes precedence and raises NETWORK_NOTCONNECT; only a live link
                // with a network fault raises NETWORK_ERROR.
                if (!_laserCompactMiniSerialConn.IsConnected())
                    AddAlarm(CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_NETWORK_NOTCONNECT), false);
                else
                    AddAlarm(CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_NETWORK_ERROR), false);
            }
            return this.IsCommError;
        }
        public STRUCT_STATUS_REGISTER GetLaserStatusInfo()
        {
            return _laserCompactMiniSerialConn.GetLaserStatusInfo();
        }

        public STRUCT_LASER_MODE_REGISTER GetLaserModeInfo()
        {
            return _laserCompactMiniSerialConn.GetLaserModeInfo();
        }

        public STRUCT_ERROR_REGISTER GetLaserErrMsgInfo()
        {
            return _laserCompactMiniSerialConn.GetLaserErrMsgInfo();
        }

        /// <summary>
        /// The status register is read only when the connection flags an error, and one call can
        /// raise both the status and the fatal alarm.
        /// </summary>
        public bool IsLaserError()
        {
            var ret = _laserCompactMiniSerialConn.IsLaserError;
            if (ret)
            {
                STRUCT_STATUS_REGISTER status = GetLaserStatusInfo();
                if (status.bErrorStatus)
                {
                    AddAlarm(CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_STATUS_ERROR), false);
                }
                if (status.bFatalError)
                {
                    AddAlarm(CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_STATUS_FATALERR), false);
                }
            }

            return ret;
        }

        public void ErrorReset()
        {
            _laserCompactMiniSerialConn.ErrorReset();
            // Both status alarms are cleared right after the reset request, without reading the
            // status again.
            ClearAlarm(new int[] { CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_STATUS_ERROR), CreateEigenAlarmCode((int)EN_ALARM_ERROR.LASER_STATUS_FATALERR) });
        }       

        /// <summary>
        /// Set modulation value between 0 and 100.
        /// </summary>
        /// <param name="powerPerc">Value Must be between 0 and 100.</param>
        public int SetOutputPower(double powerPerc)
        {
            // Stored before the mode check, so the simulated Update follows the latest request
            // even though nothing is sent.
            _powerPerc = powerPerc;

            if (!IsSimul)
            {
                if (!_laserCompactMiniSerialConn.SetOutputPower(powerPerc))
                {
                    return FAIL;
                }
                
                return (int)ERROR_CODE.ERR_SUCCESS;
            }
            else 
            {
                return (int)ERROR_CODE.ERR_SUCCESS;
            }
        }


        public int LoadLaserCalibrationData()
        {
            // The device config is reloaded before the connection loads calibration data;
            // ERR_SUCCESS is returned without checking either step.
            Aurora.ApplicationExt.AuroraEnv(Application.Current).DeviceManager.LoadDeviceConfig(DeviceId);

            _laserCompactMiniSerialConn.LoadLaserCalibrationData();                      

            return (int)ERROR_CODE.ERR_SUCCESS;
        }

        public List<(double PowerPerc, double PowerWatt)> GetPowerCalData()
        {
            // Null-conditional, so this returns null before the first activation.
            return _laserCompactMiniSerialConn?.GetPowerCalData();
        }

        public double Watt2Power(double watt)
        {
            return _laserCompactMiniSerialConn.Watt2Power(watt);
        }

        public double Watt2Power(double watt, eModelType calibType)
        {
            return _laserCompactMiniSerialConn.Watt2Power(watt, calibType);
        }

        public double Power2Watt(double dPowerPerc)
        {
            // Converts only in simulation; on a real device it logs a warning and returns 0.
            if (IsSimul)
            {
                return _laserCompactMiniSerialConn.Power2Watt(dPowerPerc);
            }
            else
            {
                Log.W("Only for Sim mode", nameof(Power2Watt));
                return 0.0f;
            }
        }

        public void SetLaserPowerCalibMethod(string powerCalibMethod)
        {
            // Both calibration-method accessors do nothing, or return null, before a connection
            // exists.
            _laserCompactMiniSerialConn?.SetLaserPowerCalibMethod(powerCalibMethod);
        }
        public string GetLaserPowerCalibMethod()
        {
            return _laserCompactMiniSerialConn?.GetLaserPowerCalibMethod();
        }




        /// <summary>
        /// Real mode refreshes registers from the link; simulation writes fake readings into the
        /// connection's register in tenths of a percent.
        /// </summary>
        public void Update()
        {
            if (!CanCallLaserFunction())
            {
                return;
            }

            if (!IsSimul)
            {
                _laserCompactMiniSerialConn.Update();
            }
            else
            {
                // Power in tenths: a request of 45.67 percent rounds to 45.7 and becomes 457.
                int nSetPower = (int)(Math.Round(_powerPerc, 1) * 10);
                CLASS_REGISTER register = _laserCompactMiniSerialConn.m_Register;
                // Adds Gaussian noise on the same scale: a sample of 0.12 times 5 gives 0.6, which
                // is 6 tenths, so PowerValue becomes 463.
                register.m_stStatus_Regster.PowerValue = nSetPower + (int)(Math.Round(_randomValue.Sample() * magForGaussian, 1) * 10);
                // Simulated temperature is a whole number from 0 to 50, because Next excludes its
                // upper bound.
                register.m_stStatus_Regster.Temp = _randomInt.Next(0, 51);
            }
        }

        /// <summary>
        /// When the laser is usable, each alarm is handled by its kind: status alarms through
        /// ErrorReset, network alarms only if Reconnect succeeds, and any other code is cleared
        /// directly. Before activation everything goes to the base clear.
        /// </summary>
        public override void ClearAlarms()
        {
            if (CanCallLaserFunction())
            {
                lock (_alarmObject)
                {
                    // Iterates over a copy, so the calls below can remove entries from the alarm
                    // list during the loop.
                    var alarms = GetAlarmList().ToArray();
                    foreach (var alarmCode in alarms)
                    {
                        // Strips prefix and index: 32207 % 100 is 7, which matches the encoding as
                        // long as the alarm values stay below 100.
                        int errCode = alarmCode % 100;
                        switch (errCode)
                        {
                            case (int)EN_ALARM_ERROR.LASER_STATUS_ERROR:
                            case (int)EN_ALARM_ERROR.LASER_STATUS_FATALERR:
                                // If both status alarms are present, ErrorReset runs once for
                                // each.
                                ErrorReset();
                                break;

                            case (int)EN_ALARM_ERROR.LASER_NETWORK_ERROR:
                            case (int)EN_ALARM_ERROR.LASER_NETWORK_NOTCONNECT:
                                Reconnect();
                                break;

                            default:
                                ClearAlarm(alarmCode);
                                break;
                        }
                    }
                }
            }
            else
            {
                base.ClearAlarms();
            }
        }

        private int CreateEigenAlarmCode(int alarmCode)
        {
            // For Index 2 and alarm value 7: 32 * 1000 + 2 * 100 + 7 = 32207.
            return _alarmPrefix * 1000 + Index * 100 + alarmCode;
        }

        private bool CanCallLaserFunction()
        {
            // Either the module-wide activation flag or this device's own activation is enough.
            if (IsActivated_InAllLaserDevice == false && !IsActivated)
                return false;

            return true;
        }

        /// <summary>
        /// The on/off and pilot commands below do nothing and return 1, and most getters that
        /// follow return fixed values.
        /// </summary>
        public int LaserOn()
        {
            return 1; //Compact는 레이저 턴온/오프가 존재하지 않음
        }

        public int LaserOff()
        {
            return 1; //Compact는 레이저 턴온/오프가 존재하지 않음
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

        public bool GetConnected()
        {
            return true;
        }

        public int SetData(int nTarget, int value)
        {
            return 1; //Setdata not supported
        }
        public int ResetLaser()
        {
            return (int)ERROR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Among the getters, only this one, GetEmissionStatus and GetLaserError query the device;
        /// GetEmissionStatus reads the status register directly, without the activation check.
        /// </summary>
        public bool GetInitCommunication()
        {
            return IsConnected();
        }

        public bool GetEmissionStatus()
        {
            return GetLaserStatusInfo().bEmission;
        }

        public bool GetLaserError()
        {
            return IsLaserError();
        }

        public bool GetStartLaserSetBitStatus()
        {
            return true;
        }

        public bool GetLaserStartSetBitStatus()
        {
            return true;
        }

        public bool GetLaserResetSetBitStatus()
        {
            return true;
        }

        public bool GetWarningStatus()
        {
            return false;
        }

        public string GetControlMode()
        {
            return string.Empty;
        }

        public bool GetControlModeSetStatus()
        {
            return true;
        }

        public string GetPowerCenter()
        {
            return string.Empty;
        }

        public string GetPowerRing()
        {
            return string.Empty;
        }

        public bool GetEStop()
        {
            return false;
        }
    }
}
