/*
 * Declares the same ten laser commands and state queries as the other vendor interfaces; commands
 * return int codes and queries return bool.
 */
namespace AuroraLaser.Ekspla
{
    public interface ILaserDeviceEkspla
    {
        int LaserOn();
        int LaserOff();
        int PilotLaserOn();
        int PilotLaserOff();
        bool GetPilotLaserStatus();
        bool GetLaserReady();
        bool GetPilotLaserSetBitStatus();
        bool GetConnected();
        int SetData(int nTarget, int value);
        int ResetLaser();
    }
}
