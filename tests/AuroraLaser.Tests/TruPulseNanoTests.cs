using System;
using System.IO;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using AuroraLaser.Trumpf.TruPulseNano;
using StandIn;
using Xunit;
using static AuroraLaser.Trumpf.TruPulseNano.LaserDeviceTruPulseNano;

namespace AuroraLaser.Tests
{
    /// <summary>Trumpf TruPulse nano raw command frames against the TCP stand-in on a free port.</summary>
    public class TruPulseNanoTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("trupulsenano").FullName;
        private readonly TruPulseNanoLaser _laser = new TruPulseNanoLaser(0);
        private readonly LaserDeviceTruPulseNano _device = new LaserDeviceTruPulseNano("trupulsenano");

        public void Dispose()
        {
            _device.Deactivate();
            _laser.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Activate()
        {
            var config = new LaserTruPulseNanoConfig();
            ((SocketConnConfig)config.ConnConfig).Address.PortNumber = _laser.Port;
            _device.DeviceId = "trupulsenano"; // the driver keeps its id to itself; the host names it
            new DeviceManager(_dir).Register(_device, config);
            Assert.Equal(0, _device.Activate());
        }

        /// <summary>
        /// Sends a frame and parses the reply in one step; the caller checks Error before trusting
        /// Command or Arguments.
        /// </summary>
        private (byte Command, byte[] Arguments, string Error) Send(byte[] packet) => _device.ParseResponse(_device.SendandReceive(packet));

        [Fact]
        public void PulseRateIsSetAndReadBackInRawFrames()
        {
            Activate();

            var set = Send(_device.CreateCommandPacket(TrupulseNanoCommand.SetPulseRate, new[] { "50000" }));
            Assert.Null(set.Error);
            Assert.Equal((byte)TrupulseNanoCommand.SetPulseRate, set.Command);
            // A set is acknowledged with the single byte 1, while the get below returns the stored
            // 50000 as an unsigned value.
            Assert.Equal(new object[] { (byte)1 }, _device.ParseArguments(TrupulseNanoCommand.SetPulseRate, set.Arguments));

            var get = Send(_device.CreateCommandPacket(TrupulseNanoCommand.GetPulseRate, null));
            Assert.Null(get.Error);
            Assert.Equal((byte)TrupulseNanoCommand.GetPulseRate, get.Command);
            Assert.Equal(new object[] { 50000u }, _device.ParseArguments(TrupulseNanoCommand.GetPulseRate, get.Arguments));
        }

        [Fact]
        public void AReplyCarryingItsCommandInByte3IsNormal()
        {
            // in simulation the request comes back as the reply, with the command in byte 3
            var simul = new LaserDeviceTruPulseNano("trupulsenano-simul") { IsSimul = true };
            var reply = simul.ParseResponse(simul.SendandReceive(simul.CreateCommandPacket(TrupulseNanoCommand.SetControlMode, new[] { "1" })));
            Assert.Null(reply.Error);
            Assert.Empty(reply.Arguments);
        }

        [Fact]
        public void ErrorFramesAndBrokenFramesGiveTheirErrorNames()
        {
            Activate();

            var packet = _device.CreateCommandPacket(TrupulseNanoCommand.GetBaudRate, null);
            packet[packet.Length - 1]++;
            Assert.Equal("ChecksumError", Send(packet).Error);
            Assert.Equal("CommandNotSupported", Send(_device.CreateCommandPacket(TrupulseNanoCommand.QueryLaserTemperatures, null)).Error);

            var reply = _device.SendandReceive(_device.CreateCommandPacket(TrupulseNanoCommand.GetBaudRate, null));
            Assert.Equal(new object[] { 115200u }, _device.ParseArguments(TrupulseNanoCommand.GetBaudRate, _device.ParseResponse(reply).Arguments));
            // Inverting byte 5 of a good reply makes ParseResponse itself reject the frame with a
            // fixed message, not a device error name.
            reply[5] ^= 0xFF;
            Assert.Equal("Invalid response packet.", _device.ParseResponse(reply).Error);
        }
    }
}
