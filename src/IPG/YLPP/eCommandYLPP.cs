/*
 * Command identifiers for the YLPP laser, each with an explicit fixed number from 1 to 31 and None
 * as 0.
 */
using AuroraLaser.IPG;
using System.Windows;

namespace AuroraLaser.IPG.YLPP
{
    public enum eCommandYLPP
    {
        // Not Related Error
        None = 0,
        /// <summary>
        /// Codes 1 to 6 only read: first the device identity, then the current set-point limits.
        /// </summary>
        ReadFirmwareVersion = 1,
        ReadPartNumber = 2,
        ReadModelNumber = 3,
        ReadSerialNumber = 4,
        ReadMaximumCurrentSetPoint = 5,
        ReadMinimumCurrentSetPoint = 6,
        /// <summary>
        /// Each setter is followed by its matching read at the next number: 7/8, 9/10 and 11/12.
        /// </summary>
        SetRepetitionRate = 7,
        ReadRepetitionRate = 8,
        SetNumberOfPulses = 9,
        ReadNumberOfPulses = 10,
        SetCurrentSetPoint = 11,
        ReadCurrentSetPoint = 12,
        /// <summary>
        /// Switching commands come in on/off pairs: 13/14, 26/27, 28/29 and 30/31.
        /// </summary>
        StartEmission = 13,
        StopEmission = 14,
        ResetErrors = 15,
        /// <summary>
        /// Status and measurement reads run from 16 to 25.
        /// </summary>
        ReadDevicesStatus = 16,
        ReadEmissionStatus = 17,
        ReadErrorFlags = 18,
        ReadOutputPower = 19,
        ReadPulseEnergy = 20,
        ReadLaserCaseTemperature = 21,
        ReadLaserHeadTemperature = 22,
        ReadBackReflectionLevel = 23,
        ReadElapsedEmissionEnergy = 24,
        ReadEmissionTime = 25,
        ExternalAnalogControlOn = 26,
        ExternalAnalogControlOff = 27,
        EnableEmission = 28,
        DisableEmission = 29,
        ExternalModulationOn = 30,
        ExternalModulationOff = 31,

    }
}
