/*
 * Holds calibration tables for a center and a ring beam and converts between power and percent by
 * straight-line interpolation between neighbouring rows. Tables come from tab-separated files
 * through LoadTable, which also records their paths for SaveTable, or InitializeTable builds a
 * linear default. Column 0 holds the percent and column 2 the calibrated power; both conversions
 * walk the rows in order, so both columns must ascend. A table must be loaded or assigned before
 * any conversion, because a null table throws.
 */
using AuroraDeviceCommon.Utils;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace AuroraLaser
{
    public class LaserPowerCalibrationParam
    {
        /// <summary>
        /// Beams arrive as UInt32 and are compared against these values cast; any value other than
        /// Center or Ring selects no table.
        /// </summary>
        public enum beamMode
        {
            Center = 1,
            Ring = 2,
            Error = 3
        };

        DataTable m_centerCalibrationTable = null;
        DataTable m_ringCalibrationTable = null;

        string m_centerBeamPath = null;
        string m_ringBeamPath = null;

        public DataTable CenterCalibrationTable { get => m_centerCalibrationTable; set => m_centerCalibrationTable = value; }
        public DataTable RingCalibrationTable { get => m_ringCalibrationTable; set => m_ringCalibrationTable = value; }
        public string CenterBeamPath { get => m_centerBeamPath; set => m_centerBeamPath = value; }
        public string RingBeamPath { get => m_ringBeamPath; set => m_ringBeamPath = value; }

        public LaserPowerCalibrationParam() { }
        public void Initialize(string centerBeamPath, string ringBeamPath)
        {
            LoadTable(centerBeamPath, ringBeamPath);
        }

        /// <summary>
        /// Rows start at 0 and step by interval while below 100, then a final row at 100 holds
        /// maxPower. With maxPower 50 and interval 25 the rows are 0/0/0, 25/12.5/12.5, 50/25/25,
        /// 75/37.5/37.5 and 100/50/50; with interval 30 the indexes are 0, 30, 60, 90, 100.
        /// interval must be positive or the loop never ends. Only beam Error returns an empty
        /// table, and that table has no columns.
        /// </summary>
        public void InitializeTable(double maxPower, double interval, out DataTable dataTable, UInt32 beam = 0)
        {
            DataTable table = new DataTable();

            if(beam == (UInt32)beamMode.Error )
            {
                dataTable = table;
                return;
            }

            //Parameter 정의
            var columnInd = new DataColumn("Index", typeof(double));
            var columnDesiredPower = new DataColumn("DesiredPower", typeof(double));
            var columnCalibratedPower = new DataColumn("CalibratedPower", typeof(double));

            //Column 추가
            table.Columns.Add(columnInd);
            table.Columns.Add(columnDesiredPower);
            table.Columns.Add(columnCalibratedPower);

            //Row 추가
            double i = 0;
            for(; i < 100; i+= interval)
            {
                var dr = table.NewRow();
                dr.ItemArray = new object[] { i, maxPower * i / 100, maxPower * i / 100 };
                table.Rows.Add(dr);
            }
            var lastDr = table.NewRow();
            lastDr.ItemArray = new object[] { 100, maxPower, maxPower };
            table.Rows.Add(lastDr);
            i += interval;

            dataTable = table;
        }

        /// <summary>
        /// Both paths need an extension containing CSV, in any case; otherwise nothing is loaded
        /// and the stored paths keep their old values.
        /// </summary>
        public void LoadTable(string centerBeamPath, string ringBeamPath)
        {
            if (Path.GetExtension(centerBeamPath).ToUpper().Contains("CSV") && Path.GetExtension(ringBeamPath).ToUpper().Contains("CSV"))
            {
                CenterCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(centerBeamPath, true, '\t');
                RingCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(ringBeamPath, true, '\t');
                m_centerBeamPath = centerBeamPath;
                m_ringBeamPath = ringBeamPath;
            }
        }

        /// <summary>
        /// Replaces the in-memory table and writes it to the path last stored for that beam; a beam
        /// other than Center or Ring does nothing.
        /// </summary>
        public void SaveTable(DataTable dataTable, UInt32 beam = (UInt32)beamMode.Center)
        {
            if (beam == (UInt32)beamMode.Center)
            {
                string path = CenterBeamPath;
                CenterCalibrationTable = dataTable;
                ExcelManagementUnit.ExportToCSV(path, CenterCalibrationTable, "\t", true);
            }

            if (beam == (UInt32)beamMode.Ring)
            {
                string path = RingBeamPath;
                RingCalibrationTable = dataTable;
                ExcelManagementUnit.ExportToCSV(path, RingCalibrationTable, "\t", true);
            }
        }

        /// <summary>
        /// Solves fc = fa + slope * (x - a) for x, where slope = (fb - fa) / (b - a). With a=10,
        /// b=20, fa=20, fb=40 and fc=30, the slope is 2 and the result is 15. When fb equals fa the
        /// slope is zero and the double division gives infinity or NaN instead of throwing. When b
        /// equals a (a flat segment of the calibrated power) the result is a.
        /// </summary>
        public double LinearInterpolation(double a, double b, double fa, double fb, double fc)
        {
            if (b == a) return a;
            double slope = (fb - fa) / (b - a);
            
            return (fc - fa + slope * a) / slope;
        }

        /// <summary>
        /// For example, 45 percent gives 4.5 V. A failed lookup also yields 0 percent, so 0 V can
        /// mean a failure as well as zero power.
        /// </summary>
        public double CalibrateWattToVolt(double power, UInt32 beam = (UInt32)beamMode.Center)
        {
            // percent
            double percent = CalibrateWattToPercent(power, beam);
            
            // voltage (0 ~ 10) (0 ~ 100%)
            if (0 <= percent && percent <= 100)
            {

                return percent / 10;
            }
            else // Error Case
            {
                return 0;
            }
        }

        /// <summary>
        /// Finds the first row whose power range (previous row's power, this row's power] contains
        /// power and interpolates the percent. On the default table for maxPower 50 and interval
        /// 25, power 30 falls between the rows at 25 and 37.5 and gives 60 percent. Zero, negative
        /// or above-table powers return 0.
        /// </summary>
        public double CalibrateWattToPercent(double power, UInt32 beam = (UInt32)beamMode.Center)
        {
            DataTable table;
            if (beam == (UInt32)beamMode.Center)
            {
                table = CenterCalibrationTable;
            }
            else if (beam == (UInt32)beamMode.Ring)
            {
                table = RingCalibrationTable;
            }
            else // Error case
            {
                return 0;
            }

            int percentColumn = 0;
            int powerColumn = 2;

            double lowerPercent = 0;
            double upperPercent = 0;
            double lowerPower = 0;
            double upperPower = 0;

            for (int ii = 1; ii < table.Rows.Count; ++ii)
            {
                // An unparsable cell reads as 0, because TryParse sets its out value to 0 on
                // failure.
                Double.TryParse(Convert.ToString(table.Rows[ii][powerColumn]), out upperPower);
                if (lowerPower < power && power <= upperPower)
                {
                    Double.TryParse(Convert.ToString(table.Rows[ii - 1][percentColumn]), out lowerPercent);
                    Double.TryParse(Convert.ToString(table.Rows[ii][percentColumn]), out upperPercent);


                    return LinearInterpolation(lowerPercent, upperPercent, lowerPower, upperPower, power);
                }
                // Carries this row's power forward as the next lower bound.
                lowerPower = upperPower;
            }

            return 0;
        }

        /// <summary>
        /// Inverse lookup: the argument is a percent, and the result is the
        /// calibrated power interpolated in column 2. Out-of-range percents, including 0, return 0.
        /// </summary>
        public double CalibratePercentToWatt(double percent, UInt32 beam = (UInt32)beamMode.Center)
        {
            DataTable table;
            if (beam == (UInt32)beamMode.Center)
            {
                table = CenterCalibrationTable;
            }
            else if (beam == (UInt32)beamMode.Ring)
            {
                table = RingCalibrationTable;
            }
            else // Error case
            {
                return 0;
            }

            int percentColumn = 0;
            int powerColumn = 2;

            double lowerPercent = 0;
            double upperPercent = 0;
            double lowerPower = 0;
            double upperPower = 0;

            // On the same default table, percent 60 falls between the rows at 50 and 75 and gives
            // power 30.
            for (int ii = 1; ii < table.Rows.Count; ++ii)
            {
                Double.TryParse(Convert.ToString(table.Rows[ii][percentColumn]), out upperPercent);
                if (lowerPercent < percent && percent <= upperPercent)
                {
                    Double.TryParse(Convert.ToString(table.Rows[ii - 1][powerColumn]), out lowerPower);
                    Double.TryParse(Convert.ToString(table.Rows[ii][powerColumn]), out upperPower);

                    return LinearInterpolation(lowerPower, upperPower, lowerPercent, upperPercent, percent);
                }
                lowerPercent = upperPercent;
            }

            return 0;
        }
    }
}
