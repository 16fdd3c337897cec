/*
 * Tests the serial connection class of a compact laser over a link on port 1. Connecting adopts or
 * checks the unit's serial number, and power is sent in tenths. Update pulls status and error
 * flags and ErrorReset clears them. The calibration settings in the config drive the watt and
 * percent conversions. Each test builds a laser object and a SerialLink to its port, then connects
 * with a config from Config.
 */
using System.Linq;
using Aurora.Api.Devices;
using AuroraLaser.Coherent.Compact;
using StandIn;
using Xunit;

namespace AuroraLaser.Tests
{
    /// <summary>
    /// LaserDeviceCompact.ActivateDevice touches WPF's Application, so the serial connection it
    /// builds is tested directly against the stand-in on COM1.
    /// </summary>
    public class CompactTests
    {
        /// <summary>
        /// Starts from the default config, so only the port and the serial number differ between
        /// tests.
        /// </summary>
        private static LaserCompactMiniConfig Config(string serialNumber)
        {
            var config = LaserCompactMiniConfig.GetDefaultConfig();
            ((SerialConnConfig)config.ConnConfig).PortNum = 1;
            config.SerialNumber = serialNumber;
            return config;
        }

        [Fact]
        public void ConnectSetPowerUpdateAndErrorReset()
        {
            using var laser = new CompactLaser(0) { SerialNumber = "CMP-42", ErrorRegister = 0x81 };
            using var link = new SerialLink(1, laser.Port);
            var conn = new LaserCompactMiniSerialConn("cmp", false);
            var config = Config("");

            // an empty serial number adopts the unit's and asks for the config to be saved
            Assert.Equal(0, conn.Connect(config));
            Assert.Equal("CMP-42", config.SerialNumber);
            Assert.True(conn.NeedConfigSave);

            Assert.True(conn.SetOutputPower(45.67));
            // 45.67 % reaches the laser as 457: 456.7 tenths, rounded.
            Assert.Equal(457, laser.SetPower);

            // The getters below are expected to show the laser's state only after Update has run.
            conn.Update();
            // the connect puts laser control on the internal source
            Assert.False(conn.GetLaserModeInfo().bLaser_Control_External);
            Assert.True(conn.IsLaserError);
            Assert.True(conn.GetLaserStatusInfo().bErrorStatus);
            // The error register set above yields two messages separated by CRLF.
            Assert.Equal(2, conn.GetLaserErrMsgInfo().ErrMsg.Split("\r\n").Length);
            Assert.True(conn.GetLaserErrMsgInfo().bOver_Temp_Diode);
            Assert.Equal(25, conn.GetLaserStatusInfo().Temp);
            Assert.Equal(457, conn.GetLaserStatusInfo().PowerValue);

            conn.ErrorReset();
            conn.Update();
            Assert.False(conn.IsLaserError);
            Assert.Equal(string.Empty, conn.GetLaserErrMsgInfo().ErrMsg);
            conn.Disconnect();
        }

        [Fact]
        public void SerialNumberMismatchClosesThePortAndNextConnectRecovers()
        {
            using var laser = new CompactLaser(0) { SerialNumber = "CMP-42" };
            var conn = new LaserCompactMiniSerialConn("cmp", false);
            // socat ends when the port is closed, so each connect gets its own link
            using (new SerialLink(1, laser.Port))
            {
                // A serial number that differs from the unit's fails the connect with -4000000,
                // closes the port and sets the network error flag.
                Assert.Equal(-4000000, conn.Connect(Config("CMP-7")));
                Assert.False(conn.IsConnected());
                Assert.True(conn.IsNetworkError);
            }
            using (new SerialLink(1, laser.Port))
            {
                // The next successful connect clears the network error flag.
                Assert.Equal(0, conn.Connect(Config("CMP-42")));
                Assert.False(conn.IsNetworkError);
                conn.Disconnect();
            }
        }

        [Fact]
        public void CalibrationModelsConvertWattAndPercent()
        {
            using var laser = new CompactLaser(0);
            using var link = new SerialLink(1, laser.Port);
            var conn = new LaserCompactMiniSerialConn("cmp", false);
            var config = Config(laser.SerialNumber);
            // measured table: half a watt per percent; first segment 2 %/W + 1, second 1 %/W + 30
            foreach (var key in config.PowerValue.Keys.ToList())
                config.PowerValue[key] = double.Parse(key) / 2;
            config.ModelType = (int)eModelType.LUT;
            (config.ModelParamA0, config.ModelParamB0, config.ModelParamA1, config.ModelParamB1) = (2, 1, 1, 30);
            Assert.Equal(0, conn.Connect(config));

            var first = conn.GetPowerCalData()[500];
            Assert.Equal((50.0, 25.0), (first.PowerPerc, first.PowerWatt));
            Assert.Equal("LUT", conn.GetLaserPowerCalibMethod());
            // In LUT mode, at half a watt per percent, 20 W is 40 %.
            Assert.Equal(40.0, conn.Watt2Power(20));
            // Lin1Seg uses only the first segment: 2 × 20 + 1 = 41.
            Assert.Equal(41.0, conn.Watt2Power(20, eModelType.Lin1Seg));
            // 2 × 80 + 1 = 161 is held at 100 %.
            Assert.Equal(100.0, conn.Watt2Power(80, eModelType.Lin1Seg));

            // the second segment starts where it gives 50 % (20 W); Power2Watt switches at 50 %
            conn.SetLaserPowerCalibMethod("Lin2Seg");
            // 10 W falls on the first segment (2 × 10 + 1 = 21); 30 W falls on the second (30 + 30
            // = 60).
            Assert.Equal(21.0, conn.Watt2Power(10));
            Assert.Equal(60.0, conn.Watt2Power(30));
            // The inverses: (21 − 1) / 2 = 10 W and 60 − 30 = 30 W.
            Assert.Equal(10.0, conn.Power2Watt(21));
            Assert.Equal(30.0, conn.Power2Watt(60));
            conn.Disconnect();
        }
    }
}
