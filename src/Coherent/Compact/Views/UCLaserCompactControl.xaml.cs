/*
 * Two view models poll a compact laser device on a 100 ms DispatcherTimer that runs only while the
 * view is visible. The control's code-behind forwards each visibility change to the control view
 * model's visibility command, which starts or stops that timer. The control view model turns a
 * percent or watt target into an output power setting and mirrors the measured power back. The
 * info view model copies status, mode and error data into bindable properties on each tick, makes
 * the error text color blink while a message is present, and resets alarms on command.
 */
namespace AuroraLaser.Coherent.Compact.Views
{
    using Aurora;
    using Aurora.Api;
    using Aurora.View;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// UCLaserCompactControl.xaml에 대한 상호 작용 논리입니다.
    /// </summary>
    public partial class UCLaserCompactControl : UserControl
    {
        /// <summary>
        /// IsVisibleChanged carries the new visibility as a boxed bool. The handler passes it to
        /// the view model's command, which unboxes it. If the DataContext is not a
        /// UCLaserCompactControlViewModel, the null-conditional call does nothing, so the timer is
        /// never started.
        /// </summary>
        public UCLaserCompactControl() { InitializeComponent(); IsVisibleChanged += (s, e) => (DataContext as UCLaserCompactControlViewModel)?.CMD_VisibleChanged.Execute(e.NewValue); }
    }
    /// <summary>
    /// Sets the laser's output power from a percent or watt target and shows the measured power
    /// while the view is visible.
    /// </summary>
    public class UCLaserCompactControlViewModel : NotifyPropertyChangedBase
    {
        private Logger Log = new Logger("Laser Compact Control VM");
        /// <summary>
        /// The cast yields null when the device with the given id is not a LaserDeviceCompact.
        /// Every later use dereferences it without a check.
        /// </summary>
        private LaserDeviceCompact _laser;
        #region Commands
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_LaserPowerSet { get; }
        public ICommand CMD_LaserPowerWattSet { get; }
        #endregion

        #region Propertis
        public bool IsUCViewEnabled
        {
            get { return _isUCViewEnabled; }
            set { SetProperty(ref _isUCViewEnabled, value); }
        }
        private bool _isUCViewEnabled = true;
        public double LaserTargetPower
        {
            get { return _laserTargetPower; }
            set { SetProperty(ref _laserTargetPower, value); }
        }
        private double _laserTargetPower = 0.0;
        public double LaserTargetPowerWatt
        {
            get { return _laserTargetPowerWatt; }
            set { SetProperty(ref _laserTargetPowerWatt, value); }
        }
        private double _laserTargetPowerWatt = 0.0;
        public double LaserActualPower
        {
            get { return _laserActualPower; }
            set { SetProperty(ref _laserActualPower, value); }
        }
        private double _laserActualPower = 0.0;

        #endregion

        private DispatcherTimer MonitorTimer;

        public UCLaserCompactControlViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            _laser = (aurora.DeviceManager.GetDevice(deviceId) as LaserDeviceCompact);
            CMD_VisibleChanged = new DelegateCommand(this.VisibleChanged);
            CMD_LaserPowerSet = new DelegateCommand(this.LaserPowerSet);
            CMD_LaserPowerWattSet = new DelegateCommand(this.LaserPowerWattSet);
            this.IsUCViewEnabled = true;

            // The timer is created stopped. Ticks begin only when VisibleChanged receives true. A
            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, so the
            // property updates in OnMonitoring run on that thread.
            this.MonitorTimer = new DispatcherTimer();
            this.MonitorTimer.Tick += OnMonitoring;
            this.MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        private void VisibleChanged(object obj)
        {
            // The cast throws if the command is executed with anything other than a bool.
            bool bIsVisible = (bool)obj;
            if (bIsVisible)
            {
                this.MonitorTimer.Start();
            }
            else
            {
                this.MonitorTimer.Stop();
            }
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // While the device is not activated, LaserActualPower keeps its last value instead of
            // being cleared.
            if (!this._laser.IsActivated)
                return;
            
            // Update is called before the status is read, so the power value comes from a fresh
            // refresh of the device.
            this._laser.Update();
            var info = this._laser.GetLaserStatusInfo();
            // The raw power value is scaled by one tenth; for example, a raw 523 is shown as 52.3.
            LaserActualPower = info.PowerValue * 0.1;
        }
        private void LaserPowerWattSet(object obj)
        {
            // Watt2Power turns the watt entry into the percent target. Assigning it to
            // LaserTargetPower updates the percent field bound to the view before the same value
            // is sent to the device.
            LaserTargetPower = _laser.Watt2Power(LaserTargetPowerWatt);
            _laser.SetOutputPower(LaserTargetPower);
            // Both values are logged with one decimal, so 12.34 W appears as 12.3.
            Log.I($@"[{_laser.DeviceId}] : [{LaserTargetPowerWatt:f1} [W] ({LaserTargetPower:f1} [%])]", "LaserPowerWattSet");
        }
        private void LaserPowerSet(object obj)
        {
            // Sends whatever percent is currently bound, with no range check here.
            _laser.SetOutputPower(LaserTargetPower);
            Log.I($@"LASER {_laser.DeviceId} SET [{LaserTargetPower:f1}%]", "LaserPowerSet");
        }
    }
    /// <summary>
    /// Mirrors the compact laser's status, mode flags and error message into bindable properties,
    /// and resets its alarms on request.
    /// </summary>
    public class UCLaserCompactInfoViewModel : NotifyPropertyChangedBase
    {
        #region Commands

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_AlarmReset { get; }
        #endregion

        #region Propertis
        public string LaserInfo
        {
            get { return _laserInfo; }
            set { SetProperty(ref _laserInfo, value); }
        }
        string _laserInfo;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }
        string _serialNumber;
        public bool IsActivated
        {
            get { return _isActivated; }
            set { SetProperty(ref _isActivated, value); }
        }
        bool _isActivated = false;
        public string LaserModePeltierCtrl
        {
            get { return _laserModePeltierCtrl; }
            set { SetProperty(ref _laserModePeltierCtrl, value); }
        }
        string _laserModePeltierCtrl = null;
        public bool IsPeltierCtrlHeatingCooling
        {
            get { return _isPeltierCtrlHeatingCooling; }
            set { SetProperty(ref _isPeltierCtrlHeatingCooling, value); }
        }
        bool _isPeltierCtrlHeatingCooling = false;
        public bool IsCurrentSetExternal
        {
            get { return _isCurrentSetExternal; }
            set { SetProperty(ref _isCurrentSetExternal, value); }
        }
        bool _isCurrentSetExternal = false;
        public bool IsLaserCtrlExternal
        {
            get { return _isLaserCtrlExternal; }
            set { SetProperty(ref _isLaserCtrlExternal, value); }
        }
        bool _isLaserCtrlExternal = false;
        public bool IsPulseOn
        {
            get { return _isPulseOn; }
            set { SetProperty(ref _isPulseOn, value); }
        }
        bool _isPulseOn = false;
        public bool IsVT100On
        {
            get { return _isVT100On; }
            set { SetProperty(ref _isVT100On, value); }
        }
        bool _isVT100On = false;
        public double LaserActualPower
        {
            get { return _laserActualPower; }
            set { SetProperty(ref _laserActualPower, value); }
        }
        double _laserActualPower = 0.0;
        public int LaserActualTemp
        {
            get { return _laserActualTemp; }
            set { SetProperty(ref _laserActualTemp, value); }
        }
        int _laserActualTemp;
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { SetProperty(ref _errorMsg, value); }
        }
        string _errorMsg = null;
        public string ErrorMsgFgColor
        {
            get { return _ErrorMsgFgColor; }
            set { SetProperty(ref _ErrorMsgFgColor, value); }
        }
        string _ErrorMsgFgColor = null;
        public bool IsPowerOn
        {
            get { return _isPowerOn; }
            set { SetProperty(ref _isPowerOn, value); }
        }
        bool _isPowerOn = false;
        public bool IsLaserOn
        {
            get { return _isLaserOn; }
            set { SetProperty(ref _isLaserOn, value); }
        }
        bool _isLaserOn = false;
        public bool IsLaserErrStatus
        {
            get { return _isLaserErrStatus; }
            set { SetProperty(ref _isLaserErrStatus, value); }
        }
        bool _isLaserErrStatus = false;
        public bool IsLaserFatalErr
        {
            get { return _isLaserFatalErr; }
            set { SetProperty(ref _isLaserFatalErr, value); }
        }
        bool _isLaserFatalErr = false;
        public bool IsLaserEmission
        {
            get { return _isLaserEmission; }
            set { SetProperty(ref _isLaserEmission, value); }
        }
        bool _isLaserEmission = false;
        #endregion
        private DispatcherTimer MonitorTimer;
        /// <summary>
        /// Sets the pace of the error color blink. OnMonitoring changes the color only once more
        /// than 500 ms have passed since the last restart.
        /// </summary>
        private System.Diagnostics.Stopwatch swErrMsg = new System.Diagnostics.Stopwatch();
        private LaserDeviceCompact _laser;
        public UCLaserCompactInfoViewModel(LaserDeviceCompact laser)
        {
            CMD_VisibleChanged = new DelegateCommand(this.VisibleChanged);
            CMD_AlarmReset = new DelegateCommand(this.OnAlarmReset);
            _laser = laser;
            Init();
            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
            MonitorTimer.Tick += OnMonitoring;
            // Starting the stopwatch here means the first color change can happen no earlier than
            // 500 ms after construction.
            swErrMsg.Restart();
        }

        private void VisibleChanged(object obj)
        {
            bool bIsVisible = (bool)obj;
            if (bIsVisible)
            {
                this.MonitorTimer.Start();
            }
            else
            {
                this.MonitorTimer.Stop();
            }
        }

        private void OnAlarmReset(object obj)
        {
            var list = _laser.GetAlarmList();
            // ClearAlarms runs only when the alarm list is non-null and has at least one entry.
            // ErrorReset below runs in every case.
            if (list != null && list?.Count > 0)
            {
                _laser.ClearAlarms();
            }
            _laser.ErrorReset();
        }

        private void Init()
        {
            LaserInfo = $"Laser Info: {_laser.DeviceId}";
            LaserModePeltierCtrl = $"Peltier Ctrl : Only Cooling";

            // Writing the backing field directly sets the starting color without raising a change
            // notification.
            _ErrorMsgFgColor = @"Black";

            IsPowerOn = false;
            IsLaserOn = false;
            IsLaserErrStatus = false;
            IsLaserFatalErr = false;
            IsLaserEmission = false;
            IsPeltierCtrlHeatingCooling = false;
            IsCurrentSetExternal = false;
            IsLaserCtrlExternal = false;
            IsPulseOn = false;
            IsVT100On = false;
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // IsActivated is refreshed on every tick. The other properties change only while it is
            // true, so they keep their last values after deactivation.
            IsActivated = this._laser.IsActivated;
            if (IsActivated)
            {
                // Unlike the control view model, this tick does not call Update before reading the
                // status.
                var info = this._laser.GetLaserStatusInfo();
                LaserActualPower = info.PowerValue * 0.1;
                LaserActualTemp = info.Temp;
                SerialNumber = info.SerialNumber;

                IsPowerOn = info.bPowerOn;
                IsLaserOn = info.bLaserOn;
                IsLaserErrStatus = info.bErrorStatus;
                IsLaserFatalErr = info.bFatalError;
                IsLaserEmission = info.bEmission;

                var modeInfo = this._laser.GetLaserModeInfo();

                IsPeltierCtrlHeatingCooling = modeInfo.bPeltierCooler_HeatingCooling;
                IsCurrentSetExternal = modeInfo.bCurrent_Set_External;
                IsLaserCtrlExternal = modeInfo.bLaser_Control_External;
                IsPulseOn = modeInfo.bPulserOn;
                IsVT100On = modeInfo.bVT100On;

                var errorInfo = this._laser.GetLaserErrMsgInfo();
                // Assigns only when the text differs, so an unchanged message is not written
                // again.
                if(ErrorMsg != errorInfo.ErrMsg)
                {
                    this.ErrorMsg = errorInfo.ErrMsg;
                }

                // With 100 ms ticks, the color logic runs on the first tick after more than 500 ms
                // have passed, about every 600 ms.
                if(swErrMsg.ElapsedMilliseconds > 500)
                {
                    // An empty message resets the color to Black.
                    if (errorInfo.ErrMsg == string.Empty)
                    {
                        if(ErrorMsgFgColor != "Black")
                            this.ErrorMsgFgColor = @"Black";
                    }
                    else
                    {
                        // A present message alternates the color: any color other than Red becomes
                        // Red, and Red becomes Yellow. From Black this gives Red, Yellow, Red, and
                        // so on for as long as the message stays.
                        if(ErrorMsgFgColor != "Red")
                            this.ErrorMsgFgColor = @"Red";
                        else
                            this.ErrorMsgFgColor = @"Yellow";
                    }
                    swErrMsg.Restart();
                }
            }
        }
    }
}
