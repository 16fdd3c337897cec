/*
 * Named option sets for a Satsuma laser: alignment, gate, power transmission, transmission source
 * and trigger.
 */
namespace AuroraLaser.Amplitude.Satsuma
{
    /// <summary>
    /// Values are implicit from 0, so NO is 0 and YES is 1, and a default-initialized value reads
    /// as NO.
    /// </summary>
    public enum eLaserAlignment
    {
        NO,
        YES,
    }

    public enum eLaserGate
    {
        INTERNAL,
        EXTERNAL,
    }

    public enum eLaserPowerTransmission
    {
        RF_POWER,
        LASER_POWER_TRANS,
        LASER_POWER,
    }

    public enum eLaserTransmission
    {
        Software,
        AnalogInput,
    }

    public enum eLaserTrigger
    {
        INTERNAL,
        EXTERNAL,
    }
}
