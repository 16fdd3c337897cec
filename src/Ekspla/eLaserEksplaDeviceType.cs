/*
 * Identifies which Ekspla device model a laser is, with UNKNOWN at -1 below the real models.
 */
using LiveChartsCore.Drawing;
using LiveChartsCore.Geo;
using LiveChartsCore.Kernel;
using MahApps.Metro.Controls;
using System.IO.Ports;
using System.Security.Policy;
using System.Timers;
using System.Windows;

namespace AuroraLaser.Ekspla
{
    public enum eLaserEksplaDeviceType
    {
        UNKNOWN = -1,
        NL202 = 0,
        /// <summary>
        /// Numbering continues implicitly from NL202, so MODEL_AXCEL is 1 and MODEL_LDPS_AMP is 2.
        /// </summary>
        MODEL_AXCEL,
        MODEL_LDPS_AMP,
    }
}
