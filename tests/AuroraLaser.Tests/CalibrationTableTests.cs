/*
 * Tests that LaserPowerCalibrationParam loads two tab-separated tables, one for the center beam
 * and one for the ring beam, and converts between watts, percent and volts by reading them. It
 * also checks that an edited table is written back over the loaded file and that a path not ending
 * in .csv is ignored. Each test instance gets its own temporary directory, where WriteTable and
 * the tests put their table files, and Dispose removes that directory with everything in it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using AuroraLaser;
using Xunit;

namespace AuroraLaser.Tests
{
    public class CalibrationTableTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own directory and
        /// files never collide.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("calib").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>A tab-separated linear table file: percent, desired and calibrated power.</summary>
        private string WriteTable(string name, double maxPower)
        {
            // Eleven rows at 0, 10, ..., 100 percent with equal desired and calibrated power, so
            // the table is a straight line; with maxPower 200 the 30 % row holds 60 in both power
            // columns.
            var lines = new[] { "Index\tDesiredPower\tCalibratedPower" }
                .Concat(Enumerable.Range(0, 11).Select(i => $"{i * 10}\t{maxPower * i / 10}\t{maxPower * i / 10}"));
            var path = Path.Combine(_dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void LoadedTablesConvertWattPercentAndVolt()
        {
            var calib = new LaserPowerCalibrationParam();
            calib.Initialize(WriteTable("center.csv", 200), WriteTable("ring.csv", 100));

            // With 200 W at 100 %, 30 W is 15 %, and the test expects 15 % to come out as 1.5 V.
            Assert.Equal(15, calib.CalibrateWattToPercent(30), 9);
            Assert.Equal(1.5, calib.CalibrateWattToVolt(30), 9);
            Assert.Equal(30, calib.CalibratePercentToWatt(15), 9);
            // beam 2 reads the ring table (100 W at 100 %)
            Assert.Equal(30, calib.CalibrateWattToPercent(30, 2), 9);
            Assert.Equal(15, calib.CalibratePercentToWatt(15, 2), 9);
        }

        [Fact]
        public void FlatSegmentBelowTheLasingThresholdGivesItsPower()
        {
            var center = Path.Combine(_dir, "threshold.csv");
            // Between 0 % and 10 % the calibrated column is 0 at both ends, so there is no output
            // below 10 %.
            File.WriteAllLines(center, new[] { "Index\tDesiredPower\tCalibratedPower", "0\t0\t0", "10\t20\t0", "100\t200\t180" });
            var calib = new LaserPowerCalibrationParam();
            calib.Initialize(center, WriteTable("ring.csv", 100));

            Assert.Equal(0, calib.CalibratePercentToWatt(5));
            // 55 % is halfway from 10 % to 100 %, so interpolating the calibrated column gives 0 +
            // 180 × 0.5 = 90 W; the desired column would have given 110.
            Assert.Equal(90, calib.CalibratePercentToWatt(55), 9);
        }

        [Fact]
        public void SaveTableOverwritesTheLoadedFile()
        {
            var calib = new LaserPowerCalibrationParam();
            var center = WriteTable("center.csv", 200);
            calib.Initialize(center, WriteTable("ring.csv", 100));

            // The test expects a five-row table whose last calibrated cell is the string "400", so
            // that 200 W maps to 50 % after the reload.
            calib.InitializeTable(400, 25, out DataTable table);
            calib.SaveTable(table);

            var reloaded = new LaserPowerCalibrationParam();
            // The ring path is taken from the first object, so the reload uses the same ring file.
            reloaded.Initialize(center, calib.RingBeamPath);
            Assert.Equal(5, reloaded.CenterCalibrationTable.Rows.Count);
            Assert.Equal("400", reloaded.CenterCalibrationTable.Rows[4][2]);
            Assert.Equal(50, reloaded.CalibrateWattToPercent(200), 9);
        }

        [Fact]
        public void NonCsvExtensionLeavesTablesAndPaths()
        {
            var calib = new LaserPowerCalibrationParam();
            var center = WriteTable("center.csv", 200);
            calib.Initialize(center, WriteTable("ring.csv", 100));
            var before = calib.CenterCalibrationTable;

            // The .txt center path is refused, so the table object and center path from the first
            // load must survive unchanged.
            calib.Initialize(WriteTable("other.txt", 50), WriteTable("other2.csv", 50));

            Assert.Same(before, calib.CenterCalibrationTable);
            Assert.Equal(center, calib.CenterBeamPath);
        }
    }
}
