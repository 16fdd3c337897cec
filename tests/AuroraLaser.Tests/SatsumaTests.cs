/*
 * Tests a Modbus TCP laser driver that queues commands and writes them on its next scan. A
 * SatsumaLaser exposes its coils and holding registers for checking. Other tests cover the facade
 * on the default port 502 and a lost connection. Activate sets the port in a fresh
 * LaserSatsumaConfig, registers the device and activates it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Amplitude.Satsuma;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>Every test of this area that uses Modbus port 502 stays in this one class.</summary>
    public class SatsumaTests
    {
        /// <summary>Polls the condition until it holds or the time is up; the driver writes and reads on its own scan.</summary>
        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            // Returns false as soon as the time is up, with no final check of the condition.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        private static LaserDeviceSatsumaDisplay Activate(string id, int port)
        {
            var config = new LaserSatsumaConfig();
            ((ModbusTcpIpConnConfig)config.ConnConfig).Address.PortNumber = port;
            var laser = new LaserDeviceSatsumaDisplay(id);
            new DeviceManager(Path.GetTempPath()).Register(laser, config);
            Assert.Equal(0, laser.Activate());
            return laser;
        }

        [Fact]
        public void QueuedLaserOnOffAndResetAreWrittenOnTheNextScan()
        {
            // Port 0 is passed, and the real port is read back from standIn.Port.
            using var standIn = new SatsumaLaser(0);
            // A driver that was never activated refuses LaserOn with -1000000.
            Assert.Equal(-1000000, new LaserDeviceSatsumaDisplay("satsuma-off").LaserOn());
            var laser = Activate("satsuma-coil", standIn.Port);
            try
            {
                Assert.Equal(0, laser.LaserOn());
                // LaserOn returns 0 at once, but the coil is set only when a scan writes it.
                Assert.True(WaitFor(() => standIn.Coils[(int)LaserDeviceSatsumaDisplay.e_COIL_INPUT.e_LASER_ON_STANDBY]));
                Assert.True(WaitFor(() => laser.GetEmissionStatus()));
                Assert.True(laser.GetLaserReady());

                Assert.Equal(0, laser.LaserOff());
                Assert.True(WaitFor(() => !standIn.Coils[(int)LaserDeviceSatsumaDisplay.e_COIL_INPUT.e_LASER_ON_STANDBY]));
                Assert.Equal(0, laser.ResetLaser());
                // ResetLaser shows up on the laser as holding register e_RESET set to 1.
                Assert.True(WaitFor(() => standIn.HoldingRegisters[(int)LaserDeviceSatsumaDisplay.e_HOLDING_REGISTER.e_RESET] == 1));
            }
            finally { laser.Deactivate(); }
        }

        [Fact]
        public void FacadeSwitchesTheLaserOnThroughTheStandIn()
        {
            // Port 502 is fixed, so this lock makes every test that uses it take its turn.
            using var turn = new MachineLock("modbus502");
            using var standIn = new SatsumaLaser(502); // the facade keeps Satsuma's default 127.0.0.1:502
            var laser = new LaserDevice("satsuma-facade", null);
            new DeviceManager(Path.GetTempPath()).Register(laser, new LaserConfig { LaserType = eLaserType.Amplitude_Satsuma_Laser });
            Assert.Equal(0, laser.Activate());
            try
            {
                Assert.Equal(0, laser.LaserOn());
                Assert.True(WaitFor(() => standIn.Coils[(int)LaserDeviceSatsumaDisplay.e_COIL_INPUT.e_LASER_ON_STANDBY]));
                Assert.True(WaitFor(() => laser.GetEmissionStatus()));
                Assert.True(laser.GetConnected());
            }
            finally { laser.Deactivate(); }
        }

        [Fact]
        public void ConnectionIsLostAfterMoreFailedScansThanRetryCount()
        {
            // Not in a using block, because the test disposes it halfway through to break the
            // connection.
            var standIn = new SatsumaLaser(0);
            var laser = Activate("satsuma-lost", standIn.Port);
            try
            {
                Assert.True(laser.GetConnected());
                standIn.Dispose();
                // The driver reports a lost connection only after several failed scans, so the
                // test keeps polling.
                Assert.True(WaitFor(() => !laser.GetConnected()));
            }
            finally { laser.Deactivate(); }
        }
    }
}
