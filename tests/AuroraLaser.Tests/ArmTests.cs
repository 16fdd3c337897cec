using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Coherent.Arm;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>
    /// Holds a lock file while a fixed port or name is in use, so that test runs on one machine take
    /// turns.
    /// </summary>
    internal sealed class MachineLock : IDisposable
    {
        /// <summary>
        /// The lock is this open stream: FileShare.None makes any other open of the same file fail
        /// until Dispose closes it.
        /// </summary>
        private readonly FileStream _file;

        public MachineLock(string name)
        {
            // An IOException means another process holds the file, so this retries every 200 ms
            // with no time limit.
            while (_file == null)
            {
                try { _file = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(200); }
            }
        }

        public void Dispose() => _file.Dispose();
    }

    /// <summary>
    /// The Arm driver binds local UDP port = device port, so its stand-in runs in a network namespace
    /// (10.231.0.2, reached over a veth pair from 10.231.0.1) as a separate process.
    /// </summary>
    public sealed class ArmLaserNamespace : IDisposable
    {
        public const string Address = "10.231.0.2";
        public const int Port = 5022;
        /// <summary>
        /// Field initializers run before the constructor body, so the turn is held before any
        /// namespace or link is touched.
        /// </summary>
        private readonly MachineLock _turn = new MachineLock("laserarm");
        private readonly Process _standIn;

        public ArmLaserNamespace()
        {
            // Removes a namespace or link left behind by an interrupted run; on a clean machine
            // both commands fail and Ip ignores that.
            TearDown();
            Ip("netns add laserarm");
            Ip("link add armveth0 type veth peer name armveth1");
            Ip("link set armveth1 netns laserarm");
            Ip("addr add 10.231.0.1/24 dev armveth0");
            Ip("link set armveth0 up");
            Ip("netns exec laserarm ip addr add 10.231.0.2/24 dev armveth1");
            Ip("netns exec laserarm ip link set armveth1 up");
            Ip("netns exec laserarm ip link set lo up");
            var dll = typeof(StandIn.ArmLaser).Assembly.Location;
            _standIn = Process.Start(new ProcessStartInfo("ip", $"netns exec laserarm dotnet {dll} arm {Port}") { RedirectStandardOutput = true, UseShellExecute = false });
            _standIn.StandardOutput.ReadLine(); // "arm stand-in on port 5022" once it listens
        }

        private static void Ip(string args)
        {
            // Standard error is drained before WaitForExit so a full pipe cannot block the child;
            // the exit code is never checked.
            var p = Process.Start(new ProcessStartInfo("ip", args) { RedirectStandardError = true, UseShellExecute = false });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
        }

        private static void TearDown()
        {
            Ip("netns del laserarm");
            Ip("link del armveth0");
        }

        public void Dispose()
        {
            if (!_standIn.HasExited) _standIn.Kill(true);
            _standIn.WaitForExit();
            TearDown();
            // The turn is released last so another run cannot start building the namespace while
            // this one is still removing it.
            _turn.Dispose();
        }
    }

    /// <summary>Every test here uses UDP port 5022, so they stay in this one class (run one after another).</summary>
    public class ArmTests : IClassFixture<ArmLaserNamespace>
    {
        private static LaserArmConfig Config()
        {
            // The casts require the default ConnConfig of a new LaserArmConfig to be a
            // SocketConnConfig; any other type throws InvalidCastException.
            var config = new LaserArmConfig();
            ((SocketConnConfig)config.ConnConfig).Address.IpAddress = ArmLaserNamespace.Address;
            ((SocketConnConfig)config.ConnConfig).Address.PortNumber = ArmLaserNamespace.Port;
            return config;
        }

        private static LaserDeviceArm Activate(string id)
        {
            var laser = new LaserDeviceArm(id);
            // The device must be registered with its config before Activate, which these tests
            // expect to return 0.
            new DeviceManager(Path.GetTempPath()).Register(laser, Config());
            Assert.Equal(0, laser.Activate());
            return laser;
        }

        [Fact]
        public void EmsReplySetsEmissionStatus()
        {
            var laser = Activate("arm-ems");
            try
            {
                Assert.True(SatsumaTests.WaitFor(() => laser.GetConnected()));
                Assert.True(laser.LaserOn() > 0); // bytes sent
                Assert.True(SatsumaTests.WaitFor(() => laser.GetEmissionStatus()));
                Assert.True(laser.LaserOff() > 0);
                Assert.True(SatsumaTests.WaitFor(() => !laser.GetEmissionStatus()));
            }
            finally { laser.Deactivate(); }
        }

        [Fact]
        public void FacadeSwitchesTheLaserOnThroughTheStandIn()
        {
            var config = new LaserConfig { LaserType = eLaserType.Coherent_Arm_Laser };
            config.SocketConfig.Address.IpAddress = ArmLaserNamespace.Address;
            config.SocketConfig.Address.PortNumber = ArmLaserNamespace.Port;
            var laser = new LaserDevice("arm-facade", null);
            new DeviceManager(Path.GetTempPath()).Register(laser, config);
            Assert.Equal(0, laser.Activate());
            try
            {
                Assert.True(SatsumaTests.WaitFor(() => laser.GetConnected()));
                Assert.True(laser.LaserOn() > 0);
                Assert.True(SatsumaTests.WaitFor(() => laser.GetEmissionStatus()));
                Assert.Empty(laser.AlarmString()); // the Arm's own (empty) error list, not null
            }
            finally { laser.Deactivate(); }
        }

        [Fact]
        public void SetDataIsSentByTheStatusPollAndFreesTheSlot()
        {
            var laser = Activate("arm-setdata");
            try
            {
                Assert.Equal(0, laser.SetData(csWriteCOH.POWER_CENTER, 55));
                // The read-back is compared as a string, so 55 set through SetData must come back
                // as "55" once the poll has sent it.
                Assert.True(SatsumaTests.WaitFor(() => laser.GetPowerCenter() == "55"));
                Assert.Equal(0, laser.SetData(csWriteCOH.POWER_RING, 7));
                Assert.True(SatsumaTests.WaitFor(() => laser.GetPowerRing() == "7"));
            }
            finally { laser.Deactivate(); }
        }

        [Fact]
        public void PowerSettersReachTheLaserAndItsPowerIsReadBack()
        {
            var conn = new LaserArmSocketConn("arm-power", false, SocketProtocol.UDP);
            conn.Open(Config());
            try
            {
                Assert.True(conn.SetPowerCenter(55) > 0);
                Assert.True(conn.SetPowerRing(7) > 0);
                // Each poll reads both powers again; the wait ends only when center is 55 and ring
                // is 7 together.
                Assert.True(SatsumaTests.WaitFor(() => { conn.GetLaserPower(out double center, out double ring); return center == 55 && ring == 7; }));
            }
            finally { conn.DisConnect(); }
        }

        [Fact]
        public void StatusBeforeActivationIsFalse()
        {
            // A device that was never registered or activated reports no E-stop.
            Assert.False(new LaserDeviceArm("arm-idle").GetEStop());
        }
    }
}
