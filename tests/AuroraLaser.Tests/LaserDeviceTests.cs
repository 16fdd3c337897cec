/*
 * Tests how the LaserDevice facade picks its driver by laser type. An IO type forwards each call
 * to the ILaserDevice passed to the constructor. Simulation mode answers without any driver. An
 * unknown type refuses calls and activation. Register sets the type through a LaserConfig
 * registered with a DeviceManager rooted at the temp directory.
 */
using System.IO;
using Aurora.Api.Manager;
using AuroraLaser;
using Xunit;

namespace AuroraLaser.Tests
{
    public class LaserDeviceTests
    {
        /// <summary>The injected IO driver: answers from what was last asked of it.</summary>
        private class IoLaser : ILaserDevice
        {
            public bool On;
            public int Target, Value;
            public int ActivateDevice() => 0;
            public int DeactivateDevice() => 0;
            /// <summary>
            /// Returns 7 rather than 0, so the test can tell that the driver's own result reached
            /// the caller.
            /// </summary>
            public int LaserOn() { On = true; return 7; }
            public int LaserOff() { On = false; return 0; }
            public int PilotLaserOn() => 0;
            public int PilotLaserOff() => 0;
            public bool GetPilotLaserStatus() => false;
            public bool GetLaserReady() => true;
            public bool GetPilotLaserSetBitStatus() => false;
            public bool GetConnected() => true;
            public int SetData(int nTarget, int value) { Target = nTarget; Value = value; return 0; }
            public int ResetLaser() => 0;
            public bool GetInitCommunication() => true;
            public bool GetEmissionStatus() => On;
            public bool GetLaserError() => false;
            public bool GetStartLaserSetBitStatus() => false;
            public bool GetLaserStartSetBitStatus() => false;
            public bool GetLaserResetSetBitStatus() => false;
            public bool GetWarningStatus() => false;
            public string GetControlMode() => "IO";
            public bool GetControlModeSetStatus() => false;
            public string GetPowerCenter() => "";
            public string GetPowerRing() => "";
            public bool GetEStop() => false;
        }

        private static LaserDevice Register(eLaserType type, ILaserDevice io = null, bool simul = false)
        {
            // IsSimul is set here, so it is already in place when Activate is called.
            var laser = new LaserDevice("Laser1", io) { IsSimul = simul };
            new DeviceManager(Path.GetTempPath()).Register(laser, new LaserConfig { LaserType = type });
            return laser;
        }

        [Fact]
        public void IoTypeForwardsToTheInjectedDriver()
        {
            var io = new IoLaser();
            var laser = Register(eLaserType.IPG_Laser_IO, io);

            Assert.Equal(0, laser.Activate());
            Assert.Equal(7, laser.LaserOn());
            Assert.True(laser.GetEmissionStatus());
            Assert.Equal(0, laser.SetData(3, 42));
            // Proves SetData reached the driver with both arguments unchanged.
            Assert.Equal((3, 42), (io.Target, io.Value));
            Assert.Equal("IO", laser.GetControlMode());
            // the alarm and status strings belong to YLS and Arm only
            Assert.Null(laser.Alarm1String());
            Assert.Null(laser.AlarmString());
            Assert.Null(laser.StatusString());
            Assert.Equal(0, laser.Deactivate());
            // Deactivate must also clear IsActivated.
            Assert.False(laser.IsActivated);
        }

        [Fact]
        public void SimulationAnswersWithoutADriver()
        {
            // No driver is passed, so simulation mode has to answer on its own.
            var laser = Register(eLaserType.IPG_YLPN_Laser, simul: true);

            Assert.Equal(0, laser.Activate());
            Assert.Equal(0, laser.LaserOn());
            Assert.True(laser.GetPilotLaserStatus());
            Assert.False(laser.GetLaserError());
            Assert.Equal("", laser.GetControlMode());
            Assert.Null(laser.Alarm1String());
        }

        [Fact]
        public void UnknownTypeAndCallsBeforeActivationAreRefused()
        {
            var laser = Register((eLaserType)99);

            // Before Activate, calls return -1000000 and the emission getter returns false.
            Assert.Equal(-1000000, laser.LaserOn());
            Assert.Equal(-1000000, laser.SetData(1, 1));
            Assert.False(laser.GetEmissionStatus());
            // Type 99 matches no driver, so Activate fails with -3000000 and the device stays
            // inactive.
            Assert.Equal(-3000000, laser.Activate());
            Assert.False(laser.IsActivated);
        }
    }
}
