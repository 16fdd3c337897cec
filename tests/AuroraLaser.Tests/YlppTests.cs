using System.IO;
using System.Text;
using Aurora.Api.DataType;
using Aurora.Api.Manager;
using AuroraLaser.IPG.YLPP;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    public class YlppTests
    {
        private static LaserDevice Activate(YlppLaser standIn)
        {
            var laser = new LaserDevice("ylpp", null);
            var config = new LaserConfig { LaserType = eLaserType.IPG_YLPP_Laser };
            config.SocketConfig.Address = new SocketAddress { IpAddress = "127.0.0.1", PortNumber = standIn.Port };
            new DeviceManager(Path.GetTempPath()).Register(laser, config);
            Assert.Equal(0, laser.Activate());
            return laser;
        }

        [Fact]
        public void EmissionSetPointAndErrorsReachTheLaser()
        {
            using var standIn = new YlppLaser(0);
            var laser = Activate(standIn);

            Assert.Equal(0, laser.LaserOn());
            Assert.True(standIn.Emission);
            Assert.True(laser.GetEmissionStatus());
            Assert.Equal(0, laser.SetData((int)eCommandYLPP.SetCurrentSetPoint, 50));
            // Values holds each set command's argument as a string, keyed by the command number.
            Assert.Equal("50", standIn.Values[(int)eCommandYLPP.SetCurrentSetPoint]);

            standIn.ErrorFlags = 4;
            Assert.True(laser.GetLaserError());
            Assert.False(laser.GetLaserReady());
            Assert.Equal(0, laser.ResetLaser());
            Assert.False(laser.GetLaserError());
            Assert.Equal(0, laser.LaserOff());
            Assert.False(laser.GetEmissionStatus());
        }

        /// <summary>Once Misnumber is set, answers every command as if it were ReadDevicesStatus (16).</summary>
        private class OtherCommandLaser : YlppLaser
        {
            public bool Misnumber;
            public OtherCommandLaser() : base(0) { }
            protected override byte[] OnReceive(byte[] received)
            {
                var reply = Encoding.ASCII.GetString(base.OnReceive(received));
                // Keeps everything from the first ';' and puts 16 in front, so "x;y" is re-sent as
                // "16;y".
                return Encoding.ASCII.GetBytes(Misnumber ? "16" + reply.Substring(reply.IndexOf(';')) : reply);
            }
        }

        [Fact]
        public void ReplyAnsweringAnotherCommandIsRejected()
        {
            using var standIn = new OtherCommandLaser();
            var laser = Activate(standIn);

            Assert.Equal(0, laser.LaserOn());
            // While Misnumber is false the replies are untouched, so emission reads true.
            Assert.True(laser.GetEmissionStatus());

            standIn.Misnumber = true;
            Assert.False(laser.GetEmissionStatus());
            Assert.Equal(-2000, laser.SetData((int)eCommandYLPP.SetRepetitionRate, 100));
            Assert.Equal("100", standIn.Values[(int)eCommandYLPP.SetRepetitionRate]);
        }
    }
}
