/*
 * Tests a serial laser driver on COM2, both directly and through the LaserDevice facade. Each test
 * changes the laser object's State and Warning, then reads emission, error, warning and alarm
 * status back. The constructor opens a SerialLink for each test. Dispose closes the link before
 * disposing the laser and deleting the config directory.
 */
using System;
using System.IO;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Coherent.HyperRapid;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>HyperRapid stand-in on COM2.</summary>
    public class HyperRapidTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("hyperrapid").FullName;
        private readonly HyperRapidLaser _laser = new HyperRapidLaser(0);
        private readonly SerialLink _link;

        /// <summary>
        /// A new link for each test instance, so each test talks to a fresh laser.
        /// </summary>
        public HyperRapidTests() => _link = new SerialLink(2, _laser.Port);

        public void Dispose()
        {
            _link.Dispose();
            _laser.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Both the driver config and the facade's SerialConfig use these settings, so both paths
        /// open the port the same way.
        /// </summary>
        private static SerialConnConfig Serial() => new SerialConnConfig { PortNum = 2, BaudRate = 19200, NewLine = "\r\n" };

        private LaserDeviceHyperRapid ActivatedDriver()
        {
            var device = new LaserDeviceHyperRapid("hr", 1);
            // Registering attaches the config, and Activate must then return 0.
            new DeviceManager(_dir).Register(device, new LaserHyperRapidConfig { ConnConfig = Serial() });
            Assert.Equal(0, device.Activate());
            return device;
        }

        [Fact]
        public void FacadeReadsEmissionFaultAndWarningFromTheLaser()
        {
            var device = new LaserDevice("hr-facade", null);
            new DeviceManager(_dir).Register(device, new LaserConfig { LaserType = eLaserType.Coherent_HyperRapid_Laser, SerialConfig = Serial() });
            Assert.Equal(0, device.Activate());

            Assert.False(device.GetEmissionStatus());
            // Each State or Warning change is seen by the next getter call, with no explicit
            // update step in between.
            _laser.State = 1;
            Assert.True(device.GetEmissionStatus());
            Assert.False(device.GetLaserError());
            _laser.State = 2;
            Assert.True(device.GetLaserError());
            Assert.False(device.GetWarningStatus());
            _laser.Warning = "12";
            Assert.True(device.GetWarningStatus());
            Assert.Equal(0, device.Deactivate());
        }

        [Fact]
        public void LaserOnAndAomPowerReachTheLaser()
        {
            var device = ActivatedDriver();

            Assert.True(device.SetLaserOn(true));
            Assert.True(device.GetEmissionStatus());
            Assert.True(device.SetOutputAomPercentage(12.5));
            Assert.Equal(12.5, device.GetOutputAomPercentage());
            Assert.Equal(0, device.Deactivate());
        }

        [Fact]
        public void FaultStateRaisesPowerOffAlarmUntilClearedAndOn()
        {
            var device = ActivatedDriver();
            _laser.State = 2;

            Assert.True(device.GetLaserError());
            device.CheckAlarm();
            // A fault leaves exactly one alarm: the power-off alarm.
            Assert.Equal(new[] { LaserDeviceHyperRapid._SEQ_M1_LASER_POWER_OFF_ALARM }, device.GetAlarms());

            Assert.NotNull(device.ClearSystemFault());
            Assert.False(device.GetLaserError());
            // Clearing the fault is not enough by itself; the alarm list empties only after the
            // laser is switched on again and CheckAlarm runs.
            device.SetLaserOn(true);
            device.CheckAlarm();
            Assert.Empty(device.GetAlarms());
            device.Deactivate();
        }
    }
}
