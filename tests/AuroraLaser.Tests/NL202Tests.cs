/*
 * Tests LaserDeviceNL202, LaserDeviceEkspla and the LaserDevice facade against a laser object
 * reached through a SerialLink on ports 5 to 8. Parameters are set, fetched with GetLaserParam,
 * and then read from the getters. A monitoring run built with LaserNL202Monitoring polls the
 * device and ends through either OnStopped or OnForceError. Other tests cover a reply that fails
 * to parse, decimal values under a culture that writes a comma, activating twice without leaking
 * the port, activating without a link, and the default configs.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Ekspla;
using AuroraLaser.Ekspla.NL202;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    public class NL202Tests
    {
        /// <summary>
        /// Each test passes its own port, so links for different ports can exist side by side.
        /// </summary>
        private static LaserEksplaConfig Config(int portNum)
        {
            var config = LaserEksplaConfig.GetDefaultConfig(eLaserEksplaDeviceType.NL202);
            ((SerialConnConfig)config.ConnConfig).PortNum = portNum;
            return config;
        }

        /// <summary>
        /// A fresh directory on every call keeps one test's saved configs apart from another's.
        /// </summary>
        private static DeviceManager Manager() => new DeviceManager(Path.Combine(Path.GetTempPath(), "nl202-" + Guid.NewGuid()));

        /// <summary>
        /// Polls every 50 ms until the condition holds or ms elapses, then checks once more, so a
        /// condition met right at the deadline still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int ms)
        {
            var sw = Stopwatch.StartNew();
            while (!condition() && sw.ElapsedMilliseconds < ms) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void MonitoringSequence_TakesTheLaserValues_AndStopEndsTheRun()
        {
            using var laser = new NL202Laser(0);
            using var link = new SerialLink(5, laser.Port);
            var device = new LaserDeviceNL202("nl202-mon");
            var dm = Manager();
            // Registration ties the name "nl202-mon" to this device, and the monitoring builder
            // below is given that same name.
            dm.Register(device, Config(5));
            Assert.Equal(0, device.Activate());
            Assert.True(device.SetPumpLevel(45));
            Assert.True(device.SetWaveLength(1));
            // The monitoring run must pick up this fault as the last error, with code 17.
            laser.Fault(17, "Pump fault");

            var builder = LaserNL202Monitoring.Builder("nl202-mon");
            var stopped = new ManualResetEventSlim();
            string error = null;
            builder.OnStopped(c => stopped.Set());
            builder.OnForceError((c, msg) => error = msg);
            // After Start the test polls the device rather than waiting on the builder, and the
            // callbacks report how the run ended.
            builder.Start(dm);
            int code = 0;
            string msg = "";
            // Passes only once the monitoring run has read the fault message and the wavelength
            // set above; any force-error message becomes the failure text.
            Assert.True(WaitFor(() => device.GetLastError(ref code, ref msg) && msg == "Pump fault" && device.GetWaveLength() == 1, 15000), error);
            Assert.Equal((int)LaserNL202.State.LASER_ERROR, device.GetState());
            Assert.Equal(45, device.GetPumpLevel());
            Assert.Equal(17, code);

            // Stop must end the run through OnStopped within 10 s, and OnForceError must not have
            // fired at all.
            builder.Stop();
            Assert.True(stopped.Wait(10000));
            Assert.Null(error);
            device.Deactivate();
        }

        [Fact]
        public void Facade_ActivatesTheNL202OnItsLink_AndForwards()
        {
            using var laser = new NL202Laser(0);
            using var link = new SerialLink(7, laser.Port);
            var facade = new LaserDevice("nl202-facade", null);
            // The facade takes its serial settings from the NL202 default config, passed as
            // LaserConfig.SerialConfig.
            Manager().Register(facade, new LaserConfig { LaserType = eLaserType.Ekspla_NL202_Laser, SerialConfig = Config(7).ConnConfig as SerialConnConfig });
            Assert.Equal(0, facade.Activate());
            Assert.True(facade.GetConnected());
            // the NL202 driver answers these without a command to the laser
            Assert.Equal(1, facade.LaserOn());
            Assert.Equal(0, facade.ResetLaser());
            Assert.Equal(0, facade.Deactivate());
            // Deactivate must leave the facade disconnected.
            Assert.False(facade.GetConnected());
        }

        [Fact]
        public void EksplaDevice_SetsParameters_RunsTheLaser_AndReadsThemBack()
        {
            using var laser = new NL202Laser(0);
            using var link = new SerialLink(6, laser.Port);
            var device = new LaserDeviceEkspla("ekspla", eLaserEksplaDeviceType.NL202);
            Manager().Register(device, Config(6));
            Assert.Equal(0, device.Activate());
            Assert.True(device.GetConnected());

            // Sets sync mode 1, burst mode 1, burst count 4, wavelength 1, repetition rate 20 and
            // transmission 0.5, the values read back below; afterwards the laser is expected to be
            // running.
            device.CheckLaserParmeter(1, 1, 4, 1, 20, 0.5);
            Assert.True(device.SetEnergyLevel(2));
            // Each parameter is fetched from the laser first, and the getters that follow return
            // what these reads stored.
            foreach (var p in new[] { LaserNL202SerialConn.ReadParam.NL202_Get_State, LaserNL202SerialConn.ReadParam.NL202_Get_SyncMode,
                LaserNL202SerialConn.ReadParam.NL202_Get_BurstMode, LaserNL202SerialConn.ReadParam.NL202_Get_BurstLenth,
                LaserNL202SerialConn.ReadParam.NL202_Get_Wavelenth, LaserNL202SerialConn.ReadParam.NL202_Get_RepetitionRate,
                LaserNL202SerialConn.ReadParam.NL202_Get_AttnTrans, LaserNL202SerialConn.ReadParam.NL202_Get_EnergyLevel })
                Assert.True(device.GetLaserParam((int)p));
            Assert.Equal((int)LaserNL202.State.LASER_RUNNING, device.GetState());
            Assert.Equal(1, device.GetSyncMode());
            Assert.Equal(1, device.GetBurstMode());
            Assert.Equal(4, device.GetBurstCount());
            Assert.Equal(1, device.GetWaveLength());
            Assert.Equal(20, device.GetRepetitionRate());
            Assert.Equal(0.5, device.GetAttTrans());
            Assert.Equal(2, device.GetEnergyLevel());

            // After StopLaser the state has to be read again before GetState shows idle.
            Assert.True(device.StopLaser());
            Assert.True(device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_State));
            Assert.Equal((int)LaserNL202.State.LASER_IDLE, device.GetState());
            Assert.Equal(0, device.Deactivate());
        }

        [Fact]
        public async Task Replies_LongOrFractional_AreRead_AndAReplyThatFailsToParseFreesTheLaser()
        {
            using var laser = new NL202Laser(0);
            using var link = new SerialLink(5, laser.Port);
            var device = new LaserDeviceNL202("nl202-replies");
            Manager().Register(device, Config(5));
            Assert.Equal(0, device.Activate());
            string message = "Pump diode temperature out of range, check the chiller";
            // A long message containing a comma checks that the whole reply is kept.
            laser.Fault(3, message);
            Assert.True(device.SetPumpLevel(45));
            Assert.True(device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_FaultMsg));
            Assert.True(device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_PumpLevel));
            int code = 0;
            string msg = "";
            Assert.True(device.GetLastError(ref code, ref msg));
            Assert.Equal(message, msg);
            Assert.Equal(45, device.GetPumpLevel());

            // a non-numeric delay reaches the driver's integer parse; the next query must not wait forever
            using (var raw = new TcpClient("127.0.0.1", laser.Port))
                raw.GetStream().Write(Encoding.ASCII.GetBytes("/?EXE/SetAdjDelay/none\r\n"));
            // The parse failure reaches the caller as a FormatException.
            Assert.Throws<FormatException>(() => device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_QSWAdjDelay));
            // Runs on its own task, so a hang shows up as losing the race against the 5 s delay
            // rather than blocking the test.
            var query = Task.Run(() => device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_State));
            Assert.Same(query, await Task.WhenAny(query, Task.Delay(5000)));
            Assert.Equal(0, device.Deactivate());
        }

        [Fact]
        public void Values_UnderACommaCulture_GoToTheLaserAndComeBackWithAPoint()
        {
            using var laser = new NL202Laser(0);
            using var link = new SerialLink(6, laser.Port);
            var device = new LaserDeviceNL202("nl202-culture");
            Manager().Register(device, Config(6));
            Assert.Equal(0, device.Activate());
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes 0.5 as "0,5", so values must go out and come back with a point
                // whatever the current culture is.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(device.SetAttenuator(0.5));
                Assert.True(device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_AttnTrans));
                Assert.True(device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_TTec1));
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave the comma culture in
                // place for later tests.
                CultureInfo.CurrentCulture = culture;
            }
            // These are read after the culture is restored, but they hold the values parsed under
            // de-DE.
            Assert.Equal(0.5, device.GetAttTrans());
            Assert.Equal(25.0, device.GetTemperature(0));
            Assert.Equal(0, device.Deactivate());
        }

        [Fact]
        public void ActivatingAgain_ThenDeactivating_LeavesThePortClosed()
        {
            using var laser = new NL202Laser(0);
            using var link = new SerialLink(7, laser.Port);
            // The path behind COM7, compared below with every open file descriptor of this
            // process.
            string pty = new FileInfo("COM7").LinkTarget;
            var dm = Manager();
            // Both driver classes go through the same activate-twice check on the same port.
            foreach (Device device in new Device[] { new LaserDeviceNL202("nl202-again"), new LaserDeviceEkspla("ekspla-again", eLaserEksplaDeviceType.NL202) })
            {
                dm.Register(device, Config(7));
                Assert.Equal(0, device.Activate());
                // A second Activate on a device that is already active still returns 0.
                Assert.Equal(0, device.Activate());
                Assert.Equal(0, device.Deactivate());
                // no file descriptor of this process still holds the laser's port
                Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget == pty);
            }
        }

        [Fact]
        public void Activation_WithoutALink_Returns17000_AndGettersStayUnset()
        {
            // Removing the COM8 entry makes the port impossible to open.
            File.Delete("COM8");
            var device = new LaserDeviceNL202("nl202-nolink");
            Manager().Register(device, Config(8));
            // With no port, activation fails with -17000 and the state getter then returns -1.
            Assert.Equal(-17000, device.Activate());
            Assert.False(device.IsActivated);
            Assert.False(device.GetConnected());
            Assert.Equal(-1, device.GetState());
            Assert.False(device.GetLaserParam((int)LaserNL202SerialConn.ReadParam.NL202_Get_State));
        }

        [Fact]
        public void DefaultConfig_TurnsOnTheNL202Section_OnlyForNL202()
        {
            var nl202 = LaserEksplaConfig.GetDefaultConfig(eLaserEksplaDeviceType.NL202);
            Assert.True(nl202.IsNL202);
            // The test expects the NL202 section's LaserType to be MODEL_AXCEL, even in the NL202
            // default.
            Assert.Equal(eLaserEksplaDeviceType.MODEL_AXCEL, nl202.NL202Config.LaserType);
            Assert.Equal(1, nl202.NL202Config.PUMP_LEVEL);
            var axcel = LaserEksplaConfig.GetDefaultConfig(eLaserEksplaDeviceType.MODEL_AXCEL);
            Assert.False(axcel.IsNL202);
            // For MODEL_AXCEL the NL202 section's pump level stays at 0.
            Assert.Equal(0, axcel.NL202Config.PUMP_LEVEL);
        }

        [Fact]
        public void MonitoringSequence_ForAMissingDevice_EndsThroughOnForceError()
        {
            // No device with this name is registered in the fresh manager passed to Start.
            var builder = LaserNL202Monitoring.Builder("nl202-missing");
            var errored = new ManualResetEventSlim();
            bool stopped = false;
            builder.OnStopped(c => stopped = true);
            builder.OnForceError((c, msg) => errored.Set());
            builder.Start(Manager());
            Assert.True(errored.Wait(5000));
            // A run that ends by error is not expected to report OnStopped as well.
            Assert.False(stopped);
        }
    }
}
