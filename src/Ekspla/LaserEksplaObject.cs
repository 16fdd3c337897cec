/*
 * Declares the operations that LaserDeviceEkspla forwards to its driver object, so a subclass such
 * as LaserNL202 supplies connection handling, commands and parameter setters. It declares no state
 * getters such as GetState, which is why LaserDeviceEkspla casts to LaserNL202 to read state.
 */
using Aurora.Api;
using AuroraLaser.Ekspla;
using AuroraLaser.Ekspla.NL202;

namespace AuroraLaser.Ekspla
{
    public abstract class LaserEksplaObject
    {
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool GetConnected();
        public abstract double GetTemperature(int diode);
        public abstract void SetError(int errorCode, string errorMsg);
        public abstract bool GetLastError(ref int ErrorCode, ref string ErrorMsg);
        public abstract bool RunLaser();
        public abstract bool StartBurstShot();
        public abstract bool StopLaser();
        public abstract bool StopShot();
        public abstract bool ResetFault();

        public abstract bool SetPumpLevel(double dValue);
        public abstract bool SetBurstCount(int nBurst);
        public abstract bool SetBurstMode(int nFireMode);
        public abstract bool SetRepetitionRate(int nRepetition);
        public abstract bool SetEnergyLevel(int nMod);
        public abstract bool SetWaveLength(int nWaveLength);
        public abstract bool SetAttenuator(double dValue);
        public abstract bool SetSyncMode(int nMode);
        
        /// <summary>
        /// Parameters are addressed by a raw index. GetLaserParam returns a bool, not the
        /// parameter's value.
        /// </summary>
        public abstract bool SetLaserParam(int nIndex, double dValue);
        public abstract bool GetLaserParam(int nIndex);
        public abstract void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt);
    }
}
