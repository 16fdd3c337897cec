/*
 * Lists laser kinds, each with an explicit number, so every code stays fixed whatever the entry
 * order.
 */
namespace AuroraLaser
{
    public enum eLaserType
    {
        Amplitude_Satsuma_Laser = 0,
        Coherent_Arm_Laser = 1,
        Coherent_Compact_Laser = 2,
        Coherent_HyperRapid_Laser = 3,
        Coherent_RapidLX_Laser = 4,
        Ekspla_NL202_Laser = 5,
        IPG_YLPN_Laser = 6,
        IPG_YLPP_Laser = 7,
        IPG_YLS_Laser = 8,
        Trumpf_TruDisk_Laser = 9,
        Trumpf_TruPulseNano_Laser = 10,
        /// <summary>
        /// Entries 11 to 13 name IO variants, placed after models 0 to 10 and leaving their numbers
        /// unchanged.
        /// </summary>
        Coherent_Arm_Laser_IO = 11,
        IPG_Laser_IO = 12,
        Trumpf_Laser_IO = 13,
    }
}
