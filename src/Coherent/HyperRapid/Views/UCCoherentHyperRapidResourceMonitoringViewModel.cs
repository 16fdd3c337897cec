/*
 * Shows the operating hours of the seeder diode, three diodes and the module of a HyperRapid
 * laser, refreshed once a second while the view is visible. The constructor reads the values once
 * and creates a stopped DispatcherTimer. VisibleChanged starts or stops that timer. On each tick,
 * if the device is activated, the laser is asked to update its monitoring values, and the hours
 * are then copied into the bound properties.
 */
using System;
using System.Windows.Threading;
using Aurora.Api;
using Aurora;

namespace AuroraLaser.Coherent.HyperRapid.Views
{
    public class UCCoherentHyperRapidResourceMonitoringViewModel : AuroraDeviceCommon.Views.BaseDeviceViewModel
    {
        double _SeederDiodeElapsedTime;
        double _Diode1ElapsedTime;
        double _Diode2ElapsedTime;
        double _Diode3ElapsedTime;
        double _ThgElapsedTime;
        readonly DispatcherTimer MonitorTimer;

        public double SeederDiodeElapsedTime { get => _SeederDiodeElapsedTime; set => SetProperty(ref _SeederDiodeElapsedTime, value); }
        public double Diode1ElapsedTime { get => _Diode1ElapsedTime; set => SetProperty(ref _Diode1ElapsedTime, value); }
        public double Diode2ElapsedTime { get => _Diode2ElapsedTime; set => SetProperty(ref _Diode2ElapsedTime, value); }
        public double Diode3ElapsedTime { get => _Diode3ElapsedTime; set => SetProperty(ref _Diode3ElapsedTime, value); }
        public double ThgElapsedTime { get => _ThgElapsedTime; set => SetProperty(ref _ThgElapsedTime, value); }


        public UCCoherentHyperRapidResourceMonitoringViewModel(IAuroraEnvironment aurora, Device laser)
            : base(aurora, laser)
        {
            _SeederDiodeElapsedTime = 0;
            _Diode1ElapsedTime = 0;
            _Diode2ElapsedTime = 0;
            _Diode3ElapsedTime = 0;
            _ThgElapsedTime = 0;

            // The device must be a LaserDeviceHyperRapid: the as-cast gives null for any other
            // type, and the first getter call then throws.
            UpdateElapsedTimes();
            //Timer
            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            // The timer is created stopped and only VisibleChanged starts it; DispatcherTimer
            // ticks run on the dispatcher thread, so the property setters run there too.
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
        }

        private void UpdateElapsedTimes()
        {
            LaserDeviceHyperRapid laser = this._Device as LaserDeviceHyperRapid;
            SeederDiodeElapsedTime = laser.GetSeederDiode();
            Diode1ElapsedTime = laser.GetDiodeOperatingHours(1);
            Diode2ElapsedTime = laser.GetDiodeOperatingHours(2);
            Diode3ElapsedTime = laser.GetDiodeOperatingHours(3);
            ThgElapsedTime = laser.GetModuleOperatingHours();
        }


        protected override void VisibleChanged(object isVisible)
        {
            // isVisible is unboxed by the cast, so it must be a bool; hiding the view stops
            // polling.
            if ((bool)isVisible) MonitorTimer.Start();
            else MonitorTimer.Stop();
        }
        private void OnMonitoring(object sender, EventArgs e)
        {
            // Ticks are skipped while the device is inactive, so the properties keep their last
            // values and the timer keeps running.
            if (_Device.IsActivated == false) return;
            (this._Device as LaserDeviceHyperRapid).UpdateMonitoringValue();
            UpdateElapsedTimes();
        }
    }
}
