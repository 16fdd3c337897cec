using System;
using System.Globalization;
using System.IO;
using System.Text;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.IPG.YLPN;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>IPG YLPN on COM9, linked by socat to the stand-in.</summary>
    public class YlpnTests : IDisposable
    {
        /// <summary>
        /// The same number feeds both the driver's serial config and the SerialLink path, so the
        /// two must match.
        /// </summary>
        private const int PortNum = 9;
        private readonly string _dir = Directory.CreateTempSubdirectory("ylpn").FullName;
        private YlpnLaser _laser;
        private SerialLink _link;
        private Device _device;

        /// <summary>
        /// A fresh config is built on each read, so a test cannot change one that another test
        /// uses.
        /// </summary>
        private static SerialConnConfig Serial => new SerialConnConfig { PortNum = PortNum, BaudRate = 19200, NewLine = "\r\n" };

        private T Activate<T>(T device, IDeviceConfig config, YlpnLaser laser) where T : Device
        {
            _laser = laser;
            // The link must exist before Activate, because the driver opens COM9 during
            // activation.
            _link = new SerialLink(PortNum, laser.Port);
            _device = device;
            new DeviceManager(_dir).Register(device, config);
            Assert.Equal(0, device.Activate());
            return device;
        }

        private LaserDeviceYLPN Activate(YlpnLaser laser) => Activate(new LaserDeviceYLPN("ylpn"), new LaserYLPNConfig { ConnConfig = Serial }, laser);

        public void Dispose()
        {
            _device?.Deactivate();
            _link?.Dispose();
            _laser?.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void EmissionPowerAndReadyReachTheLaserThroughTheFacade()
        {
            var device = Activate(new LaserDevice("ylpn", null), new LaserConfig { LaserType = eLaserType.IPG_YLPN_Laser, SerialConfig = Serial }, new YlpnLaser(0));

            Assert.Equal(0, device.LaserOn());
            Assert.Equal(0, device.SetData((int)LaserYLPNSerialConn.eSetCommand.OperatingPower, 40));
            Assert.True(device.GetLaserReady());
            Assert.Equal(40f, _laser.Power);
            Assert.Equal(0, device.LaserOff());
            // After LaserOff the laser is expected to report not ready again.
            Assert.False(device.GetLaserReady());
        }

        [Fact]
        public void ResetLaserClearsTheAlarmSoTheLaserIsReady()
        {
            // With Alarm set, LaserOn still returns 0, but the laser is not ready until ResetLaser
            // clears the alarm.
            var device = Activate(new YlpnLaser(0) { Alarm = true });

            Assert.Equal(0, device.LaserOn());
            Assert.False(device.GetLaserReady());
            Assert.Equal(0, device.ResetLaser());
            Assert.True(device.GetLaserReady());
        }

        [Fact]
        public void PowerAndRangeAreReadInTheirUnitsWithDotDecimalsOnACommaCulture()
        {
            _laser = new YlpnLaser(0);
            _link = new SerialLink(PortNum, _laser.Port);
            var conn = new LaserYLPNSerialConn("ylpn-conn", false);
            Assert.Equal(0, conn.Open(Serial));
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes 37.5 as "37,5", so the assertions below show that both writing and
            // reading use dot decimals whatever the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0, conn.SetPower(37.5));
                Assert.Equal(37.5, conn.GetPower());
                Assert.Equal(37.5f, _laser.Power);
                Assert.True(conn.GetPRRRange(out float min, out float max));
                Assert.Equal((1.5f, 100f), (min, max));
            }
            finally
            {
                // Restoring the culture in finally keeps de-DE from leaking into later tests when
                // an assertion fails.
                CultureInfo.CurrentCulture = culture;
                conn.DisConnect();
            }
        }

        [Fact]
        public void RefusedCallsAndRepliesToAnotherCommand()
        {
            var idle = new LaserDeviceYLPN("idle");
            Assert.Equal(-1000000, idle.LaserOn());
            Assert.Equal(-1000000, idle.ResetLaser());
            Assert.False(idle.GetLaserReady());

            // a status reply carrying another command's code is not taken as the status
            var device = Activate(new OtherCodeLaser());
            // LaserOn still succeeds, but a status reply whose code does not match the request
            // leaves the laser not ready.
            Assert.Equal(0, device.LaserOn());
            Assert.False(device.GetLaserReady());
        }

        /// <summary>Answers every read with the code one above the one asked.</summary>
        private class OtherCodeLaser : YlpnLaser
        {
            public OtherCodeLaser() : base(0) { }

            protected override byte[] OnReceive(byte[] received)
            {
                var reply = Encoding.ASCII.GetString(base.OnReceive(received));
                // The code is the text before the first ';' or '\r', so a reply "4;x\r\n" is
                // re-sent as "5;x\r\n".
                int sep = reply.IndexOfAny(new[] { ';', '\r' });
                // A reply with neither separator is replaced by an empty one.
                return sep < 0 ? new byte[0] : Encoding.ASCII.GetBytes((int.Parse(reply.Substring(0, sep)) + 1) + reply.Substring(sep));
            }
        }
    }
}
