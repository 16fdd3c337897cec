/*
 * Named states for power calibration: what started initialization, which phase a run is in, and
 * which calibration model applies.
 */
namespace AuroraLaser.Coherent.Compact.Views
{
    internal enum eInitBy
    {
        LaserActivate = 0,
        LaserChange = 1,
        VisibleChange = 2,
    }

    internal enum ePowerCalibPhase
    {
        /// <summary>
        /// Idle is -1, outside the 0 to 3 steps that run from Init to Finish.
        /// </summary>
        Idle = -1,
        Init = 0,
        Collecting = 1,
        LaserPowerSet = 2,
        Finish = 3,
    }

    /// <summary>
    /// Values match eModelType one for one, so a cast between the two keeps the same model.
    /// </summary>
    public enum ePowerModelCalib
    {
        LUT = 0,
        Lin1Seg = 1,
        Lin2Seg = 2,
    }
}
