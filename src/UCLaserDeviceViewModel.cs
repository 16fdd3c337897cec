/*
 * Exposes a laser device's status flags, power readings and alarm text to a WPF view, and turns
 * view commands into calls on that device. The constructor looks the device up by id, wraps each
 * action in a DelegateCommand and resets the bound values. For a non-simulated device it also
 * builds a 100 ms DispatcherTimer. The timer runs while the view is visible or after Connect, and
 * each tick copies the device status into the bound properties. Alarm text is built only when
 * CMD_ShowAlarm runs, and its content depends on the laser type.
 */
using Aurora;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuroraLaser
{
    public class UCLaserDeviceViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Used only in the constructor to resolve the device by id.
        /// </summary>
        readonly IDeviceManager _deviceManger;
        /// <summary>
        /// Tagged "Laser"; the timer tick logs read errors and the device-not-activated case here.
        /// </summary>
        private readonly Aurora.Api.Logger Log = new Aurora.Api.Logger("Laser");

        #region UI Property
        /// <summary>
        /// Backing fields; each public property below writes through SetProperty from
        /// NotifyPropertyChangedBase.
        /// </summary>
        private bool _bInitComm;
        private bool _bEmission;
        private bool _bPilotLaser;
        private bool _bLaserReady;
        private bool _bLaserWarning;
        private bool _bLaserError;
        private bool _bEStop;
        private bool _bStartLaser;
        private bool _bLaserOn;
        private bool _bPilotLaserOn;
        private bool _bResetLaserOn;
        private bool _bProgramActived;
        private bool _bProgramInterrupted;
        private bool _bGetModeLocal;
        private bool _bGetModeRemote;
        private bool _bSetModeLocal;
        private bool _bSetModeRemote;

        /// <summary>
        /// Power readings are shown exactly as the device returns them; they start at "0.000V".
        /// </summary>
        private string _strPowerCenter;
        private string _strPowerRing;
        /// <summary>
        /// Filled only by ShowAlarmStatus (or ShowLaserStatus) as text with a separator after each
        /// entry.
        /// </summary>
        private string _Alarm1Status;
        private string _Alarm2Status;


        public bool bInitComm
        {
            get => _bInitComm;
            set => SetProperty(ref _bInitComm, value);
        }
        public bool bEmission
        {
            get => _bEmission;
            set => SetProperty(ref _bEmission, value);
        }
        public bool bPilotLaser
        {
            get => _bPilotLaser;
            set => SetProperty(ref _bPilotLaser, value);
        }
        public bool bLaserReady
        {
            get => _bLaserReady;
            set => SetProperty(ref _bLaserReady, value);
        }
        public bool bLaserWarning
        {
            get => _bLaserWarning;
            set => SetProperty(ref _bLaserWarning, value);
        }
        public bool bLaserError
        {
            get => _bLaserError;
            set => SetProperty(ref _bLaserError, value);
        }
        public bool bEStop
        {
            get => _bEStop;
            set => SetProperty(ref _bEStop, value);
        }
        public bool bStartLaser
        {
            get => _bStartLaser;
            set => SetProperty(ref _bStartLaser, value);
        }
        public bool bLaserOn
        {
            get => _bLaserOn;
            set => SetProperty(ref _bLaserOn, value);
        }
        public bool bPilotLaserOn
        {
            get => _bPilotLaserOn;
            set => SetProperty(ref _bPilotLaserOn, value);
        }
        public bool bResetLaserOn
        {
            get => _bResetLaserOn;
            set => SetProperty(ref _bResetLaserOn, value);
        }
        public bool bProgramActived
        {
            get => _bProgramActived;
            set => SetProperty(ref _bProgramActived, value);
        }
        public bool bProgramInterrupted
        {
            get => _bProgramInterrupted;
            set => SetProperty(ref _bProgramInterrupted, value);
        }
        public bool bGetModeLocal
        {
            get => _bGetModeLocal;
            set => SetProperty(ref _bGetModeLocal, value);
        }
        public bool bGetModeRemote
        {
            get => _bGetModeRemote;
            set => SetProperty(ref _bGetModeRemote, value);
        }
        public bool bSetModeLocal
        {
            get => _bSetModeLocal;
            set => SetProperty(ref _bSetModeLocal, value);
        }
        public bool bSetModeRemote
        {
            get => _bSetModeRemote;
            set => SetProperty(ref _bSetModeRemote, value);
        }
        public string strPowerCenter
        {
            get => _strPowerCenter;
            set => SetProperty(ref _strPowerCenter, value);
        }
        public string strPowerRing
        {
            get => _strPowerRing;
            set => SetProperty(ref _strPowerRing, value);
        }

        public string Alarm1Status
        {
            get => _Alarm1Status;
            set => SetProperty(ref _Alarm1Status, value);
        }

        public string Alarm2Status
        {
            get => _Alarm2Status;
            set => SetProperty(ref _Alarm2Status, value);
        }
        #endregion

        #region COMMAND PROPERTY

        /// <summary>
        /// UCLaserDevice executes this with the boxed bool from IsVisibleChanged; the others are
        /// meant for view bindings.
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_Connect { get; }
        public ICommand CMD_DisConnect { get; }
        public ICommand CMD_LaserON { get; }
        public ICommand CMD_LaserOFF { get; }
        public ICommand CMD_PilotLaserON { get; }
        public ICommand CMD_PilotLaserOFF { get; }
        public ICommand CMD_Reset { get; }   
        public ICommand CMD_ShowAlarm { get; }
                                           
        #endregion

        /// <summary>
        /// Null for a simulated device, so every use goes through ?.
        /// </summary>
        readonly DispatcherTimer _CurrentStatusUpdateTimer;
        /// <summary>
        /// Result of an "as" cast. The constructor reads IsSimul from it, so deviceId must resolve
        /// to a LaserDevice.
        /// </summary>
        readonly LaserDevice _Laser;

        public UCLaserDeviceViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            _deviceManger = aurora.DeviceManager;
            _Laser = (_deviceManger[deviceId] as LaserDevice);


            CMD_VisibleChanged  = new DelegateCommand(VisibleChanged);
            CMD_Connect         = new DelegateCommand(Connect);
            CMD_DisConnect      = new DelegateCommand(DisConnect);
            CMD_LaserON         = new DelegateCommand(LaserON);
            CMD_LaserOFF        = new DelegateCommand(LaserOFF);
            CMD_PilotLaserON    = new DelegateCommand(PilotLaserON);
            CMD_PilotLaserOFF   = new DelegateCommand(PilotLaserOFF);
            CMD_Reset           = new DelegateCommand(ResetLaser);
            CMD_ShowAlarm       = new DelegateCommand(ShowAlarmStatus);


            // Initial view values; the first successful tick overwrites them.
            bInitComm = false; 
            bEmission = false; 
            bPilotLaser = false;
            bLaserReady = false;
            bLaserWarning = false; 
            bLaserError = false; 
            bStartLaser = false;
            bLaserOn = false;
            bPilotLaserOn = false;
            bResetLaserOn = false;
            bGetModeLocal = false;
            bGetModeRemote = false;
            bSetModeLocal = false;
            bSetModeRemote = false;
            strPowerCenter = "0.000V";
            strPowerRing = "0.000V";


            // A simulated device gets no timer, so its status properties keep these initial
            // values.
            if (!_Laser.IsSimul)
            {
                _CurrentStatusUpdateTimer = new DispatcherTimer();
                _CurrentStatusUpdateTimer.Tick += OuCurrentStatusUpdateTimer;
                // At 100 ms the device is queried up to ten times per second for each status
                // value.
                _CurrentStatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
            }

        }

        /// <summary>
        /// Hiding the view stops polling and showing it restarts it, so a hidden view makes no
        /// device reads.
        /// </summary>
        private void VisibleChanged(object isVisible)
        {

            if ((bool)isVisible)
            {
                _CurrentStatusUpdateTimer?.Start();
            }
            else
            {
                _CurrentStatusUpdateTimer?.Stop();
            }
        }

        void OuCurrentStatusUpdateTimer(object sender, EventArgs e)
        {
            // Polls only an activated, real device.
            if (_Laser.IsActivated && !_Laser.IsSimul)
            {
                // An exception ends this tick after logging. Properties assigned earlier in the
                // tick keep their new values, and later ones keep their old ones. The timer keeps
                // running, so the next tick retries.
                try
                {
                    bEmission       = _Laser.GetEmissionStatus();
                    bPilotLaser     = _Laser.GetPilotLaserStatus();
                    bLaserReady     = _Laser.GetLaserReady();
                    bLaserWarning   = _Laser.GetWarningStatus();
                    bLaserError     = _Laser.GetLaserError();
                    bEStop          = _Laser.GetEStop();

                        bStartLaser     = _Laser.GetStartLaserSetBitStatus();
                        bLaserOn        = _Laser.GetLaserStartSetBitStatus();
                        bPilotLaserOn   = _Laser.GetPilotLaserSetBitStatus();
                        bResetLaserOn   = _Laser.GetLaserResetSetBitStatus();
                  
                        // The mode is compared exactly with "LOCAL" and "REMOTE"; any other string
                        // clears both flags.
                        bGetModeLocal   = _Laser.GetControlMode() == "LOCAL";
                        bGetModeRemote  = _Laser.GetControlMode() == "REMOTE";

                        strPowerCenter  = _Laser.GetPowerCenter();
                        strPowerRing    = _Laser.GetPowerRing();

                }catch(Exception ex)
                {
                    Log.E($"[OuCurrentStatusUpdateTimer]" + ex.Message, System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            else
            {
                // Once the device is deactivated, polling stops until the next visibility change
                // to true or the next connect.
                _CurrentStatusUpdateTimer?.Stop();
                Log.D($"[OuCurrentStatusUpdateTimer]Check Scanner device Connect",System.Reflection.MethodBase.GetCurrentMethod().Name);
            }


        }

        /// <summary>
        /// Starts polling right after Activate. If the device still reports not activated, the
        /// first tick stops the timer again.
        /// </summary>
        private void Connect(object obj)
        {
            _Laser?.Activate();
            _CurrentStatusUpdateTimer?.Start();
        }

        /// <summary>
        /// Only deactivates the device. The timer keeps running until the next tick sees
        /// IsActivated false and stops itself.
        /// </summary>
        private void DisConnect(object obj)
        {
            _Laser?.Deactivate();
        }
        
        /// <summary>
        /// These commands forward straight to the device. Their effect shows up only through the
        /// next polled status values.
        /// </summary>
        private void LaserON(object obj)
        {
            _Laser?.LaserOn();
        }

        private void LaserOFF(object obj)
        {
            _Laser?.LaserOff();
        }

        private void PilotLaserON(object obj)
        {
            _Laser?.PilotLaserOn();
        }

        private void PilotLaserOFF(object obj)
        {
            _Laser?.PilotLaserOff();
        }

        private void ResetLaser(object obj)
        {
            _Laser?.ResetLaser();
        }

        /// <summary>
        /// Clears both texts first, so a run that finds no alarms shows them empty. Each entry gets
        /// ", " appended, so entries "A" and "B" become "A, B, ".
        /// </summary>
        private void ShowAlarmStatus(object obj)
        {
            Alarm1Status = "";
            Alarm2Status = "";
            List<string> _alarm1 = new List<string>();
            List<string> _alarm2 = new List<string> ();

            // For this type, alarms are read only when bLaserError from the last poll is set.
            if (_Laser.Config.LaserType == eLaserType.IPG_YLS_Laser)
            {
                if (bLaserError)
                {
                    _alarm1 = _Laser.Alarm1String();
                    _alarm2 = _Laser.Alarm2String();

                    for (int i = 0;i < _alarm1.Count;i++)
                        Alarm1Status += _alarm1[i] + ", ";

                    for (int i = 0; i < _alarm2.Count; i++)
                        Alarm2Status += _alarm2[i] + ", ";

                }


            }
            // For this type, all entries go into Alarm1Status, each followed by ", " and a
            // newline. Laser types other than these two leave both texts empty.
            if(_Laser.Config.LaserType == eLaserType.Coherent_Arm_Laser)
            {
                List<string> _arm_alarm = new List<string>();

                _arm_alarm = _Laser.AlarmString();

                for(int i = 0; i < _arm_alarm.Count; i++)
                    Alarm1Status += _arm_alarm[i] + ", \n";
            }
        }


        /// <summary>
        /// Acts only for IPG_YLS_Laser. It writes the device status entries into Alarm1Status in
        /// the same ", " format and clears Alarm2Status.
        /// </summary>
        private void ShowLaserStatus(object obj)
        {
            if(_Laser.Config.LaserType != eLaserType.IPG_YLS_Laser)
            {
                return;
            }

            Alarm1Status = "";
            Alarm2Status = "";

            List<string> _status = new List<string>();
            _status = _Laser.StatusString();

            for (int i = 0; i < _status.Count; i++)
                Alarm1Status += _status[i] + ", ";
        }
    }
}
