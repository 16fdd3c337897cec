using AuroraLaser.IPG;
using System;
using System.Runtime.InteropServices;

namespace AuroraLaser.IPG.YLS
{
    /// <summary>
    /// Pack = 1 removes padding, so the byte layout matches the wire packet field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCTUREA
    {
        public UInt16 Parameter1;
        public UInt16 Parameter2;
    };
    //=============================================================
    // Command Structures.	
    //=============================================================
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCT_COMMAND_REQUEST
    {
        public UInt16 nCommandCode;
        public UInt16 nReserve;
        public UInt32 nDataSize;
    };

    // Laser Module Control Commands
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCT_COMMAND_REQUEST_HEADER
    {
        public UInt16 nCommandCode;
        public UInt16 nReserve;
        public UInt32 nDataSize;
    };

    /// <summary>
    /// The byte array is a managed reference, so this struct cannot be marshalled to the wire as
    /// one block; the header, the data and the checksum have to be handled on their own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCT_COMMAND_RESPONSE
    {
        public UInt16 nAnswerCode;
        public UInt16 nExecutionCode;
        public UInt32 nDataSize;
        public Byte[] nData;
        public UInt16 nCheckSum;
    };

    /// <summary>
    /// Used when nDataSize is zero: ten bytes made up of the 8-byte header followed by the 2-byte
    /// checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCT_COMMAND_RESPONSE_NODATA
    {
        public UInt16 nAnswerCode;
        public UInt16 nExecutionCode;
        public UInt32 nDataSize;
        public UInt16 nCheckSum;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCT_COMMAND_RESPONSE_HEADER
    {
        public UInt16 nAnswerCode;
        public UInt16 nExecutionCode;
        public UInt32 nDataSize;
    };
    /// <summary>
    /// Offsets follow field order with no padding, so adding, removing or resizing a field moves
    /// every field after it and breaks parsing of the packet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STRUCT_LASER_DATA
    {
        public UInt16 Version;
        public UInt16 SetILD;
        public UInt32 SetPower;
        public UInt32 OutputPower;
        public UInt16 TemperatureMean;   // Laser State
        public UInt16 TemperatureMin;    // Laser State
        public UInt16 TemperatureMax;    // Laser State
        /// <summary>
        /// The two 1-byte temperatures keep the fields that follow on odd boundaries, which works
        /// only because of Pack = 1.
        /// </summary>
        public Byte nModuleMinTemp;
        public Byte nModuleMaxTemp;
        public UInt16 WaterFlow;         // Laser State
        public UInt32 Status1;           // Laser State
        public UInt32 Status2;           // Laser State
        public UInt32 Alarm1;            // Laser State
        public UInt32 Alarm2;            // Laser State
        public UInt32 Warning1;          // Laser State
        public UInt32 Warning2;          // Laser State
        public UInt32 ModuleUnconnected1;// Laser State
        public UInt32 ModuleUnconnected2;// Laser State
        public UInt32 ModuleUnconnected3;// Laser State
        public UInt32 ModuleUnconnected4;// Laser State
        public UInt32 ModuleDisabled1;   // Laser State
        public UInt32 ModuleDisabled2;   // Laser State
        public UInt32 ModuleDisabled3;   // Laser State
        public UInt32 ModuleDisabled4;   // Laser State
        public UInt32 ModuleReserved1;   // Laser State
        public UInt32 ModuleReserved2;   // Laser State
        public UInt32 ModuleReserved3;   // Laser State
        public UInt32 ModuleReserved4;   // Laser State
        public UInt32 ModuleFatalDisabled1; // Laser State
        public UInt32 ModuleFatalDisabled2; // Laser State
        public UInt32 ModuleFatalDisabled3; // Laser State
        public UInt32 ModuleFatalDisabled4; // Laser State
        public UInt32 ModuleErrors1;     // Laser State
        public UInt32 ModuleErrors2;     // Laser State
        public UInt32 ModuleErrors3;     // Laser State
        public UInt32 ModuleErrors4;     // Laser State
        public UInt32 ModuleFibersInterlocks1;   // Laser State
        public UInt32 ModuleFibersInterlocks2;   // Laser State
        public UInt32 ModuleFibersInterlocks3;   // Laser State
        public UInt32 ModuleFibersInterlocks4;   // Laser State
        public UInt32 HardwiringInputs;  // Laser State
        public UInt32 HardwiringOutputs; // Laser State
        public UInt16 RiseTime;          // Laser State
        public UInt16 FallTime;          // Laser State
        public UInt16 ProgramNumber;     // Laser State
        public UInt16 ProgramEndCode;    // Laser State
        public UInt16 ProgramErrorLine;  // Laser State
        public UInt16 UControl;          // Laser State
        public UInt32 ePCStatus;   // Test Mode
        public UInt16 FFWaterFlow;   // Test Mode
        /// <summary>
        /// Fields tagged for one model family are still part of the layout for every model and have
        /// to stay in place.
        /// </summary>
        public UInt16 SideSpotLaserPower1;  // YLS Only
        public UInt16 SideSpotLaserPower2;  // YLS Only
        public UInt16 SetSideSpotLaserPower1; // YLS Only
        public UInt16 SetSideSpotLaserPower2; // YLS Only
        public UInt32 OutputPeakPower;  // YLP/H/S, YLPP/HP only
        public UInt32 CustomerOutputPower;   // YLP/H/S, YLPP/HP only
        public UInt16 OutputPowerTune;  // YLS only
        public UInt16 SetCentralCoreCurrent; // YLS only
        public UInt16 SetRingCoreCurrent;    // YLS only
        public UInt16 ParamsChangedCounter;  // YLS only
        public UInt16 ExtAnalogControlVoltage1;   // YLS only
        public UInt16 ExtAnalogControlVoltage2;   // YLS only


    }
}
