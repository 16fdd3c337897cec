using System.IO;
using Aurora.Api.DataType;
using Aurora.Api.Manager;
using AuroraLaser.IPG.YLS;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    public class YlsTests
    {
        private static LaserDevice Activate(YlsLaser standIn)
        {
            var laser = new LaserDevice("yls", null);
            var config = new LaserConfig { LaserType = eLaserType.IPG_YLS_Laser };
            config.SocketConfig.Address = new SocketAddress { IpAddress = "127.0.0.1", PortNumber = standIn.Port };
            new DeviceManager(Path.GetTempPath()).Register(laser, config);
            Assert.Equal(0, laser.Activate());
            return laser;
        }

        [Fact]
        public void EmissionGuideLaserAndPowersReachTheLaser()
        {
            using var standIn = new YlsLaser(0);
            var laser = Activate(standIn);

            Assert.Equal(0, laser.LaserOn());
            Assert.True(standIn.Emission);
            Assert.True(laser.GetEmissionStatus());
            Assert.Equal(0, laser.PilotLaserOn());
            Assert.True(laser.GetPilotLaserStatus());
            Assert.Equal(0, laser.SetData((int)eCommandYLS.SetCenterPower, 700));
            Assert.Equal(0, laser.SetData((int)eCommandYLS.SetRingPower, 300));
            Assert.Equal("700", laser.GetPowerCenter());
            Assert.Equal("300", laser.GetPowerRing());
            // With emission and the guide laser on, the status word is expected to list bits 0 and
            // 1.
            Assert.Equal(new[] { "Status1 bit 0", "Status1 bit 1" }, laser.StatusString());
        }

        [Fact]
        public void AlarmBitsBecomeOneStringEachUntilReset()
        {
            using var standIn = new YlsLaser(0);
            var laser = Activate(standIn);

            // 0x80000009 is 0x80000000 + 0x8 + 0x1, so bits 31, 3 and 0 are set and three strings
            // come back, lowest bit first.
            standIn.Alarm1 = 0x80000009;
            Assert.True(laser.GetLaserError());
            Assert.False(laser.GetLaserReady());
            Assert.Equal(new[] { "Alarm1 bit 0", "Alarm1 bit 3", "Alarm1 bit 31" }, laser.Alarm1String());
            // Only Alarm1 was changed, so Alarm2 yields no strings.
            Assert.Empty(laser.Alarm2String());

            Assert.Equal(0, laser.ResetLaser());
            Assert.False(laser.GetLaserError());
            Assert.Empty(laser.Alarm1String());
        }

        /// <summary>Answers with the last checksum bit flipped.</summary>
        private class BadCheckSumLaser : YlsLaser
        {
            public BadCheckSumLaser() : base(0) { }
            protected override byte[] OnReceive(byte[] received)
            {
                var reply = base.OnReceive(received);
                // XOR with 1 flips only the lowest bit of the final byte, which is enough to fail
                // the check.
                reply[reply.Length - 1] ^= 1;
                return reply;
            }
        }

        [Fact]
        public void ReplyWithWrongCheckSumIsRejected()
        {
            using var standIn = new BadCheckSumLaser();
            var laser = Activate(standIn);

            Assert.Equal(-2000, laser.LaserOn());
            Assert.True(standIn.Emission);
            Assert.False(laser.GetEmissionStatus());
            Assert.Equal("", laser.GetPowerCenter());
        }
    }
}
