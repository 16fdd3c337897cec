using System;
using System.IO;
using System.Threading;
using Aurora.Api.DataType;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Coherent.RapidLX;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>The driver listens on 127.0.0.1:47100; the stand-in connects to it.</summary>
    public class RapidLXTests : IDisposable
    {
        private const int Port = 47100;
        private readonly MachineLock _turn = new MachineLock("rapidlx47100");
        private readonly string _dir = Directory.CreateTempSubdirectory("rapidlx").FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
            // The lock is released only after the directory is deleted.
            _turn.Dispose();
        }

        /// <summary>
        /// TcpServer makes the driver the listening side, so the laser object is created after
        /// Activate.
        /// </summary>
        private static SocketConnConfig Socket() => new SocketConnConfig
        {
            Address = new SocketAddress { IpAddress = "127.0.0.1", PortNumber = Port },
            Protocol = SocketProtocol.TcpServer,
        };

        private LaserDeviceRapidLX ActivatedDriver()
        {
            var device = new LaserDeviceRapidLX("lx");
            new DeviceManager(_dir).Register(device, new LaserRapidLXConfig { ConnConfig = Socket() });
            Assert.Equal(0, device.Activate());
            return device;
        }

        [Fact]
        public void FacadeTakesTheLaserConnectionAndReleasesIt()
        {
            var device = new LaserDevice("lx-facade", null);
            new DeviceManager(_dir).Register(device, new LaserConfig { LaserType = eLaserType.Coherent_RapidLX_Laser, SocketConfig = Socket() });
            Assert.Equal(0, device.Activate());
            using var laser = new RapidLXLaser(Port);

            // The connection is accepted asynchronously, so the test waits up to 5 s for it.
            Assert.True(SpinWait.SpinUntil(() => laser.Connected, 5000));
            Assert.True(device.GetInitCommunication());
            Assert.False(device.GetEmissionStatus());
            Assert.Equal(0, device.Deactivate());
            // Deactivate closes the connection, and the laser object sees the disconnect.
            Assert.True(SpinWait.SpinUntil(() => !laser.Connected, 5000));
        }

        [Fact]
        public void SettingsReachTheLaserAndStatusComesBack()
        {
            var device = ActivatedDriver();
            using var laser = new RapidLXLaser(Port);
            // the driver takes the laser's connection in the background
            Assert.True(SpinWait.SpinUntil(() => device.SetEmission(true) == 0, 5000));

            Assert.Equal(0, device.SetPower(12.34));
            Assert.Equal(0, device.SetRepRate(500));
            Assert.Equal(0, device.SetBurst(3));
            Assert.Equal(0, device.SetTrigger(1));
            // 12.34 reaches the laser as 12.3, with one decimal.
            Assert.Equal((true, 12.3, 500, 3, 1), (laser.On, laser.Power, laser.RepRate, laser.Burst, laser.Trigger));

            laser.Fault = "12";
            device.UpdateStatus();
            // UpdateStatus copies the laser's values into the driver's properties.
            Assert.Equal((true, 12.3, 500, 3, 1), (device.State, device.Power, device.RepRate, device.Burst, device.Trigger));
            Assert.True(device.GetEmissionStatus());
            // The fault set on the laser makes GetLaserError true after the next UpdateStatus.
            Assert.True(device.GetLaserError());

            Assert.Equal(0, device.SetAlarmReset());
            device.UpdateStatus();
            // After SetAlarmReset, the next update shows no error.
            Assert.False(device.GetLaserError());
            Assert.Equal(0, device.Deactivate());
        }

        [Fact]
        public void LostConnectionLatchesCommErrorUntilReactivated()
        {
            var device = ActivatedDriver();
            using (var laser = new RapidLXLaser(Port))
                Assert.True(SpinWait.SpinUntil(() => device.SetEmission(true) == 0, 5000));

            // The laser was disposed at the end of the using block, so this write fails.
            Assert.NotEqual(0, device.SetEmission(false));
            Assert.False(device.IsConnected());
            // Once the link is lost, later calls return -17000.
            Assert.Equal(-17000, device.SetPower(1));

            Assert.Equal(0, device.Deactivate());
            // Deactivating and activating clears the latch and listens again for a new laser.
            Assert.Equal(0, device.Activate());
            using var again = new RapidLXLaser(Port);
            Assert.True(SpinWait.SpinUntil(() => device.SetEmission(false) == 0, 5000));
            Assert.True(device.IsConnected());
            device.Deactivate();
        }
    }
}
