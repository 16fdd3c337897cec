using System;
using System.IO;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Trumpf.TruDisk;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>Trumpf TruDisk against the TCP stand-in on a free port.</summary>
    public class TruDiskTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temp directory,
        /// which Dispose removes.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("trudisk").FullName;
        private TruDiskLaser _laser;
        private Device _device;

        private T Activate<T>(T device, IDeviceConfig config, TruDiskLaser laser) where T : Device
        {
            // The fields are set before activation is asserted, so Dispose still cleans up if
            // Activate returns nonzero.
            _laser = laser;
            _device = device;
            new DeviceManager(_dir).Register(device, config);
            Assert.Equal(0, device.Activate());
            return device;
        }

        private static SocketConnConfig Socket(int port)
        {
            var config = new SocketConnConfig();
            config.Address.PortNumber = port;
            return config;
        }

        private LaserDeviceTruDisk Activate(TruDiskLaser laser) => Activate(new LaserDeviceTruDisk("trudisk"), new LaserTruDiskConfig { ConnConfig = Socket(laser.Port) }, laser);

        public void Dispose()
        {
            _device?.Deactivate();
            _laser?.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LaserPilotAndDataSignalsReachTheLaserThroughTheFacade()
        {
            var laser = new TruDiskLaser(0);
            var device = Activate(new LaserDevice("trudisk", null), new LaserConfig { LaserType = eLaserType.Trumpf_TruDisk_Laser, SocketConfig = Socket(laser.Port) }, laser);

            Assert.True(device.GetConnected());
            Assert.True(device.GetLaserReady());
            Assert.Equal(0, device.LaserOn());
            Assert.Equal(1, _laser.Written(csWriteNodeNo.LASER_ON));
            Assert.Equal(0, device.PilotLaserOn());
            // Unlike the on and off calls, SetData through the facade is expected to return 1.
            Assert.Equal(1, device.SetData(csWriteNodeNo.IW06, 500));
            Assert.Equal(500, _laser.Written(csWriteNodeNo.IW06));
            Assert.Equal(0, device.LaserOff());
            Assert.Equal(0, _laser.Written(csWriteNodeNo.LASER_ON));
        }

        [Fact]
        public void ResetLaserClearsTheFaultSoTheLaserIsReady()
        {
            // Fault = true keeps the laser not ready until ResetLaser clears it.
            var device = Activate(new TruDiskLaser(0) { Fault = true });

            Assert.False(device.GetLaserReady());
            Assert.Equal(0, device.ResetLaser());
            Assert.True(device.GetLaserReady());
        }

        [Fact]
        public void RefusedCallsAndAnswersForAnotherSignal()
        {
            var idle = new LaserDeviceTruDisk("idle");
            Assert.Equal(-1000000, idle.LaserOn());
            Assert.Equal(-1000000, idle.ResetLaser());
            Assert.False(idle.GetLaserReady());

            // an answer naming another signal is not taken as this signal's
            var device = Activate(new OtherSignalLaser());
            Assert.Equal(-1000000, device.LaserOn());
            Assert.False(device.GetLaserReady());
        }

        /// <summary>Answers every telegram with the signal number one above the one asked.</summary>
        private class OtherSignalLaser : TruDiskLaser
        {
            public OtherSignalLaser() : base(0) { }

            protected override byte[] OnReceive(byte[] received)
            {
                var reply = base.OnReceive(received);
                // Bumps one byte in each 6-byte block, starting at index 1: in a 12-byte reply,
                // bytes 1 and 7 each rise by one.
                for (int i = 1; i < reply.Length; i += 6) reply[i]++;
                return reply;
            }
        }
    }
}
