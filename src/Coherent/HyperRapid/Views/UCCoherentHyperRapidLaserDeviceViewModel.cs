/*
 * Backs a panel that monitors and controls one HyperRapid laser device. While the panel is
 * visible, a one-second DispatcherTimer polls the device and copies its state, shutter, power and
 * transmission readings into bindable properties. It also adds a line to a short newest-first log
 * whenever the key switch or a shutter flips. Commands check activation, cast the device to
 * LaserDeviceHyperRapid and send the values the user has bound, such as OutputPower or
 * Transmission. The external shutter and external shot interfaces are optional, and commands that
 * need them are created only when they were supplied.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora.View;
using Aurora.Api;
using AuroraDeviceCommon.Views;
using Aurora;

namespace AuroraLaser.Coherent.HyperRapid.Views
{
    public class UCCoherentHyperRapidLaserDeviceViewModel : BaseDeviceViewModel
    {
        /// <summary>
        /// Public backing fields; the constructor sets several directly, which raises no change
        /// notification, while the properties below go through SetProperty.
        /// </summary>
        public bool _IsConnection;
        public string _LaserConnect;
        public bool _IsSystemActivated;
        public string _curSystemStatus;
        public bool _IsKeySwitchOn;
        public bool _IsShutterOpened;
        public bool _IsInternalShutterOpened;
        public bool _IsSystemReady;
        public double _CurOutputPower;
        public double _CurTransmission;
        public double _OutputPower;
        public double _Transmission;
        public string _CurAmp;
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, where the bound
        /// properties and the log collection are updated.
        /// </summary>
        readonly DispatcherTimer MonitorTimer;
        readonly IExternalShutter _ExternalShutter;
        readonly IExternalLaserShot _ExternalShot;
        readonly string LaserDeviceId;

        public ICommand CMD_Connect { get; }
        public ICommand CMD_SetShutter { get; }
        public ICommand CMD_SetInternalShutter { get; }
        public ICommand CMD_StartSystem { get; }
        public ICommand CMD_StopSystem { get; }
        public ICommand CMD_ClearSystem { get; }
        public ICommand CMD_SetTransmission { get; }
        public ICommand CMD_SetPower { get; }
        public ICommand CMD_UmacLaserPowerOn { get; }
        public ICommand CMD_UmacLaserPowerOff { get; }
        public bool IsConnection { get => _IsConnection; set => SetProperty(ref _IsConnection, value); }
        public string LaserConnect { get => _LaserConnect; set => SetProperty(ref _LaserConnect, value); }
        public bool IsSystemActivated { get => _IsSystemActivated; set => SetProperty(ref _IsSystemActivated, value); }
        public string curSystemStatus { get => _curSystemStatus; set => SetProperty(ref _curSystemStatus, value); }
        public bool IsKeySwitchOn { get => _IsKeySwitchOn; set => SetProperty(ref _IsKeySwitchOn, value); }
        public bool IsShutterOpened { get => _IsShutterOpened; set => SetProperty(ref _IsShutterOpened, value); }
        public bool IsInternalShutterOpened { get => _IsInternalShutterOpened; set => SetProperty(ref _IsInternalShutterOpened, value); }
        public bool IsSystemReady { get => _IsSystemReady; set => SetProperty(ref _IsSystemReady, value); }
        public double CurOutputPower { get => _CurOutputPower; set => SetProperty(ref _CurOutputPower, value); }
        public double CurTransmission { get => _CurTransmission; set => SetProperty(ref _CurTransmission, value); }
        public double OutputPower { get => _OutputPower; set => SetProperty(ref _OutputPower, value); }
        public double Transmission { get => _Transmission; set => SetProperty(ref _Transmission, value); }
        public string CurAmp { get => _CurAmp; set => SetProperty(ref _CurAmp, value); }

        /// <summary>
        /// Newest entry first; AddLaserLog caps its length.
        /// </summary>
        private ObservableCollection<string> _LaserLogMessage;
        public ObservableCollection<string> LaserLogMessage { get => _LaserLogMessage; }

        public bool ScreenEnable { get => _ScreenEnable; set => SetProperty(ref _ScreenEnable, value); }
        private bool _ScreenEnable = true;

        public UCCoherentHyperRapidLaserDeviceViewModel(IAuroraEnvironment aurora, Device laser, IExternalShutter externalShutter, IExternalLaserShot externalShot)
            : base(aurora, laser)
        {
            _ExternalShutter = externalShutter;
            _ExternalShot = externalShot;

            CMD_Connect = new DelegateCommand(Connect);
            // Without an external shutter the shutter command stays null, so the box sends nothing.
            if (_ExternalShutter != null)
                CMD_SetShutter = new DelegateCommand(SetShutter);
            CMD_SetInternalShutter = new DelegateCommand(SetInternalShutter);
            CMD_StartSystem = new DelegateCommand(StartSystem);
            CMD_StopSystem = new DelegateCommand(StopSystem);
            CMD_ClearSystem = new DelegateCommand(ClearSystem);
            CMD_SetTransmission = new DelegateCommand(SetTransmission);
            CMD_SetPower = new DelegateCommand(SetPower);
            // The power on/off pair drives both the external shutter and the external shot, so it
            // is created only when both exist; otherwise those commands stay null.
            if (_ExternalShutter != null && _ExternalShot != null)
            {
                CMD_UmacLaserPowerOn = new DelegateCommand(SetUmacLaserPowerOn); 
                CMD_UmacLaserPowerOff = new DelegateCommand(SetUmacLaserPowerOff);
            }
            LaserDeviceId = laser.DeviceId;

            //Init value
            _IsKeySwitchOn = false;
            // Written to backing fields, so no change notifications fire during construction;
            // _Transmission and _IsInternalShutterOpened keep their defaults.
            _IsShutterOpened = false;
            _IsSystemReady = false;
            _OutputPower = 0.0;
            _CurOutputPower = 0.0;
            _CurTransmission = 0.0;
            _CurAmp = "";
            _LaserConnect = "";
            _IsSystemActivated = false;
            _curSystemStatus = "";
            _LaserLogMessage = new ObservableCollection<string>();

            //Timer
            MonitorTimer = new DispatcherTimer();
            // The timer is only wired here; VisibleChanged starts and stops it.
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
        }

        private void AddLaserLog(string _message)
        {
            // Trims before inserting: once 101 entries exist, the one at index 100 is dropped and
            // the new one goes to the front, so the log holds at most 101 lines.
            if (LaserLogMessage.Count > 100) LaserLogMessage.RemoveAt(100);
            LaserLogMessage.Insert(0, _message);
        }

        protected override void VisibleChanged(object isVisible)
        {
            // The argument is cast straight to bool, so it must carry a boolean.
            if ((bool)isVisible)
                MonitorTimer.Start();
            else
                MonitorTimer.Stop();
        }
        private bool IsExternalShutterOpened()
        {
            // Without an external shutter the state reads as closed, so IsShutterOpened settles to
            // false.
            if (_ExternalShutter == null) return false;
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            return _ExternalShutter.IsExternalShutterOpened(laser.GetLaserNo()) ;
        }
        private void OnMonitoring(object sender, EventArgs e)
        {
            // Skips the rest of the poll while the device is not activated (also after it
            // deactivates itself on repeated read failures) and shows it disconnected.
            if (_Device.IsActivated == false)
            {
                IsConnection = false;
                LaserConnect = "Disconnected";
                return;
            }

            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            // Runs before any getter in this tick, so every read below comes after the device's
            // update call.
            laser.UpdateMonitoringValue();

            // Always true past the guard above; the guard shows "Disconnected".
            IsConnection = this._Device.IsActivated;
            if (IsConnection) LaserConnect = "Connected";
            else LaserConnect = "Disconnected";

             int state = laser.GetLaserState();
            // LASER_STATE_FAULT leaves IsSystemActivated at its previous value; any unlisted state
            // changes nothing.
            switch (state)
            {
                case (int)LaserDeviceHyperRapid._tagLaserState.LASER_STATE_BOOT:
                    IsSystemActivated = false;
                    curSystemStatus = "Boot";
                    break;
                case (int)LaserDeviceHyperRapid._tagLaserState.LASER_STATE_READY:
                    IsSystemActivated = false;
                    curSystemStatus = "Ready";
                    break;
                case (int)LaserDeviceHyperRapid._tagLaserState.LASER_STATE_ON:
                    IsSystemActivated = true;
                    curSystemStatus = "On";
                    // In the On state the GetPM value is forced to 2 on every tick where it
                    // differs; CurAmp below shows 2 as "Internal & Gated" and any other value as
                    // "Internal".
                    if(laser.GetPM() != 2)
                    {
                        laser.SetPM(2);
                    }
                    break;
                case (int)LaserDeviceHyperRapid._tagLaserState.LASER_STATE_FAULT:
                    curSystemStatus = "Fault";
                    break;
            }

            // Each block compares the shown value with a fresh read and writes and logs only on a
            // change, so the log records transitions rather than every tick.
            if (IsKeySwitchOn != laser.IsKeySwitchOn())
            {
                IsKeySwitchOn = laser.IsKeySwitchOn();
                if (IsKeySwitchOn) AddLaserLog("IsKeySwitchOn : On");
                else AddLaserLog("IsKeySwitchOn : Off");
            }

            // IsExternalShutterOpened is called twice on change, so a flip between the two calls can
            // leave the logged and stored values differing.
            if (IsShutterOpened != IsExternalShutterOpened())
            {
                IsShutterOpened = IsExternalShutterOpened();
                if (IsShutterOpened) AddLaserLog("IsShutterOpened : On");
                else AddLaserLog("IsShutterOpened : Off");
            }

            if (IsInternalShutterOpened != laser.IsInternalShutterOpened())
            {
                IsInternalShutterOpened = laser.IsInternalShutterOpened();
                if (IsInternalShutterOpened) AddLaserLog("IsInternalShutterOpened : On");
                else AddLaserLog("IsInternalShutterOpened : Off");
            }

            // Power and transmission are compared against their backing fields and updated without
            // a log line.
            if (_CurOutputPower != laser.GetOutputAomPercentage())
            {
                CurOutputPower = laser.GetOutputAomPercentage();
            }
            if (this._CurTransmission != laser.GetTransmission())
            {
                CurTransmission = laser.GetTransmission();
            }

            CurAmp = string.Format("{0}", laser.GetPM() == 2 ? "Internal & Gated" : "Internal");
            laser.GetLaserState();
        }

        /// <summary>
        /// Only writes a log line; no device call is made.
        /// </summary>
        private void Connect(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("Connect Click");
        }
        /// <summary>
        /// Sends the currently bound IsShutterOpened value, which the toggle is expected to have
        /// already flipped; bound only when an external shutter was supplied.
        /// </summary>
        private void SetShutter(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("SetShutter Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            this._ExternalShutter.SetExternalShutterOpen(laser.GetLaserNo(), this.IsShutterOpened);
        }

        /// <summary>
        /// Sends the bound IsInternalShutterOpened value as it stands when the command runs.
        /// </summary>
        private void SetInternalShutter(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("SetInternalShutter Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            laser.SetInternalShutterOpen(this.IsInternalShutterOpened);
        }
        /// <summary>
        /// Start and stop both go through SetLaserOn, with true and false.
        /// </summary>
        private void StartSystem(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("StartSystem Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;

            laser.SetLaserOn(true);
        }
        private void StopSystem(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("StopSystem Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            laser.SetLaserOn(false);
        }
        /// <summary>
        /// Asks the device to clear its fault; the shown status only changes on a later monitoring
        /// tick.
        /// </summary>
        private void ClearSystem(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("ClearSystem Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            laser.ClearSystemFault();
        }
        /// <summary>
        /// Sends the user-entered Transmission, not the monitored CurTransmission.
        /// </summary>
        private void SetTransmission(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("SetTransmission Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            laser.SetTransmission(this._Transmission);
        }
        /// <summary>
        /// Sends the user-entered OutputPower as the AOM percentage; CurOutputPower changes only
        /// when a later tick reads the device.
        /// </summary>
        private void SetPower(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("SetPower Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            laser.SetOutputAomPercentage(this._OutputPower);
        }
        /// <summary>
        /// Opens the external shutter before starting the shot, both addressed by the laser number.
        /// There is no null check here because the constructor creates this command only when both
        /// interfaces exist.
        /// </summary>
        private void SetUmacLaserPowerOn(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("SetPower Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            _ExternalShutter.SetExternalShutterOpen(laser.GetLaserNo(), true);
            _ExternalShot.SetLaserShot(laser.GetLaserNo(), true);
        }
        /// <summary>
        /// Mirrors power-on with false for both: the shutter is closed first, then the shot is
        /// stopped.
        /// </summary>
        private void SetUmacLaserPowerOff(object obj)
        {
            if (this._Device.IsActivated == false) return;
            AddLaserLog("SetPower Click");
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            _ExternalShutter.SetExternalShutterOpen(laser.GetLaserNo(), false);
            _ExternalShot.SetLaserShot(laser.GetLaserNo(), false);
        }
    }
}
