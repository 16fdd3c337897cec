
/*
 * Declares the operations a laser device offers: activation, switching the main and pilot lasers,
 * reset, writing a value to a numbered target, and status, error and control-mode queries.
 */
namespace AuroraLaser
{
    public interface ILaserDevice
    {
        int ActivateDevice();
        int DeactivateDevice();

        int LaserOn();
        int LaserOff();
        int PilotLaserOn();
        int PilotLaserOff();
        bool GetPilotLaserStatus();
        bool GetLaserReady();
        bool GetPilotLaserSetBitStatus();
        bool GetConnected();
        /// <summary>
        /// Takes a target number and a value; the interface fixes no meaning for either of them or
        /// for the result.
        /// </summary>
        int SetData(int nTarget, int value);
        int ResetLaser();
        bool GetInitCommunication();
        bool GetEmissionStatus();
        bool GetLaserError();
        bool GetStartLaserSetBitStatus();
        bool GetLaserStartSetBitStatus();
        bool GetLaserResetSetBitStatus();
        bool GetWarningStatus();
        string GetControlMode();
        bool GetControlModeSetStatus();
        string GetPowerCenter();
        string GetPowerRing();
        bool GetEStop();
    }
}
