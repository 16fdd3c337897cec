/*
 * Holds the saved settings for one compact laser device: the simulation flag, serial port
 * settings, the stored serial number, power calibration sweep values, the selected power model
 * with two pairs of linear parameters, and a table of measured watts keyed by power percent. The
 * parameterless constructor supplies a serial connection config for deserialization.
 * GetDefaultConfig also sets concrete port values and fills a 1001-entry power table.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Aurora.Api;
using Aurora.Api.Devices;

using PropertyTools.DataAnnotations;

namespace AuroraLaser.Coherent.Compact
{
    public class LaserCompactMiniConfig : IDeviceConfig
    {
        #region MWLaserParamView
        [CategoryAttribute("Common"), DisplayName("Simulation Mode (this device)")]
        public bool IsSimul { get; set; }

        public IConnConfig ConnConfig { get; set; }

        public double StartPower { get; set; }

        public string SerialNumber { get; set; } = string.Empty;

        [CategoryAttribute("Laser Power Calibration")]
        public int StartDelay { get; set; } = 1000;

        public int MeasureDelay { get; set; } = 100;

        public double EndPower { get; set; } = 100.0;

        public double StepPerc { get; set; } = 0.1;

        /// <summary>
        /// Stored as an int; LaserCompactMiniSerialConn casts it back to eModelType when it loads
        /// calibration.
        /// </summary>
        public int ModelType { get; set; } = (int)eModelType.Lin1Seg;

        public double ModelParamA0 { get; set; } = 1.00;

        public double ModelParamB0 { get; set; } = 1.00;

        public double ModelParamA1 { get; set; } = 1.00;

        public double ModelParamB1 { get; set; } = 1.00;

        /// <summary>
        /// Keys are power percents with one decimal and values are watts;
        /// LaserCompactMiniSerialConn parses each key back with double.Parse and logs a warning
        /// when the count is not 1001.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, double> PowerValue { get; set; } = new Dictionary<string, double>(1001);

        /// <summary>
        /// Constructor for Serializer
        /// </summary>
        public LaserCompactMiniConfig()
        {
            IsSimul = false;
            ConnConfig = new SerialConnConfig();
        }

        /// <summary>
        /// Return device config with defalut value
        /// </summary>
        /// <returns></returns>
        public static LaserCompactMiniConfig GetDefaultConfig()
        {
            LaserCompactMiniConfig conn = new LaserCompactMiniConfig();
            conn.IsSimul = false;
            conn.SerialNumber = string.Empty;
            conn.ConnConfig = new SerialConnConfig() { PortNum = 5, BaudRate = 115200, Parity = Parity.None, StopBits = StopBits.One, DataBits = 8, ReadTimeout = 400 }; // Connect_And_Init에서 Serial Check를 진행함

            if (conn.PowerValue == null || conn.PowerValue.Count == 0)
            {
                // Covers 0.0 to 100.0 percent in 0.1 steps. F1 formatting absorbs floating-point
                // error, so i = 3 gives 0.30000000000000004, which is stored under the key "0.3".
                for (int i = 0; i < 1001; i++)
                {
                    conn.PowerValue.Add((i * 0.1).ToString("F1"), 0.0);
                }
            }

            return conn;
        }
        #endregion
    }
}
