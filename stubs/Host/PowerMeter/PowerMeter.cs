// Stand-in for the power-meter device (AuroraPowerMeter.PowerMeter): no meter is rebuilt. In
// simulation it measures the power fed with SimSetActualPowerWatt, minus the offset SetZero took.
using Aurora.Api;

namespace AuroraPowerMeter
{
    public class PowerMeter : Device
    {
        private double _actualWatt;
        private double _zeroWatt;

        public PowerMeter(string deviceId)
        {
            DeviceId = deviceId;
            IsSimul = true;
        }

        protected override int DoActivate(IDeviceConfig config) => IsSimul ? 0 : -3000000;

        protected override int DoDeactivate() => 0;

        public bool Reconnect() => Deactivate() == 0 && Activate() == 0;

        public void SimSetActualPowerWatt(double watt) => _actualWatt = watt;

        public void SetZero() => _zeroWatt = _actualWatt;

        public bool Measure(out double watt)
        {
            watt = _actualWatt - _zeroWatt;
            return IsActivated;
        }
    }
}
