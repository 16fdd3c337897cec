using Aurora;
using AuroraLaser.Coherent.Compact.Views;
using AuroraPowerMeter;
using MathNet.Numerics;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuroraLaser.Coherent.Compact
{
    /// <summary>
    /// Power is given as a percentage from 0 to 100 and converted to watts through the active
    /// calibration model.
    /// </summary>
    internal interface ILaserCoherentCompact
    {
        double LaserTargetPower { get; set; }
        bool NeedConfigSave { get; set; }
        int Connect(LaserCompactMiniConfig conn);
        int Disconnect();
        int Reconnect();
        bool IsConnected();
        bool IsNetworkError { get; }
        bool IsLaserError { get; }
        void ErrorReset();
        bool SetOutputPower(double powerPerc);
        void LoadLaserCalibrationData();
        List<(double PowerPerc, double PowerWatt)> GetPowerCalData();
        /// <summary>
        /// The overload without a model type uses the current calibration method, so its result
        /// changes when that method is changed.
        /// </summary>
        double Watt2Power(double watt);
        double Watt2Power(double watt, eModelType calibType);

        /// <summary>
        /// Power %를 받아서(powerPerc) calibration 방식에 따라 환산된 값을 전달한다(Watt를 return한다)
        /// </summary>
        /// <param name="powerPerc">0 ~ 100% of power</param>
        /// <returns>return of converted</returns>
        double Power2Watt(double powerPerc);

        void SetLaserPowerCalibMethod(string powerCalibMethod);
        string GetLaserPowerCalibMethod();

        /// <summary>
        /// Each getter returns a struct copy, so changing the result does not alter the laser's
        /// state.
        /// </summary>
        STRUCT_LASER_MODE_REGISTER GetLaserModeInfo();
        STRUCT_STATUS_REGISTER GetLaserStatusInfo();
        STRUCT_ERROR_REGISTER GetLaserErrMsgInfo();

        void Update();
    }

    //*********************************************************************************
    // LASER : STRUCT_MODE_REGISTER (32bit)Information
    //*********************************************************************************
    // BIT     INIT           LABEL                 Description
    //-------------------------------------------------------------   
    // 0       0              PC Heating/Cooling    1
    // 1       0              Current set External
    // 2       0              Laser control External
    // 3       - 31          (reserved)            Unused, open for future use
    //*********************************************************************************
    public struct STRUCT_LASER_MODE_REGISTER
    {
        /// <summary>
        /// The bit table above lists only the first three flags; the last two apply only to the SX
        /// model.
        /// </summary>
        public bool bPeltierCooler_HeatingCooling;
        public bool bCurrent_Set_External;
        public bool bLaser_Control_External;
        public bool bPulserOn;      // Model SX 만 해당됨       
        public bool bVT100On;       // Model SX 만 해당됨
    }      

    //**********************************************************************************
    // LASER : STRUCT_STATUS_REGISTER (32bit)
    //*********************************************************************************
    // BIT     INIT            LABEL                 Description
    //-------------------------------------------------------------   
    // 0      0                Emission              1
    // 1      0                Error Status                
    // 3      - 31             (reserved)            Unused, open for future use
    //*********************************************************************************
    public struct STRUCT_STATUS_REGISTER
    {
        /// <summary>
        /// PowerValue, Temp and SerialNumber are plain values stored next to the register flags,
        /// not bits within the register.
        /// </summary>
        public bool bPowerOn;
        public bool bLaserOn;
        public bool bErrorStatus;
        public bool bFatalError;
        public bool bEmission;
        public int PowerValue;                      //Compact Laser Power
        public int Temp;                            //Temperature TEC
        public string SerialNumber;                 //SerialNumber        
    }        

    //*********************************************************************************
    // LASER : STRUCT_ERROR_REGISTER (32bit)
    //*********************************************************************************
    // BIT  INIT              LABEL                 Description
    //-------------------------------------------------------------   
    // E00   0            Peltier Cooler Temp Over  1 (E:  Device is in the Error Condition)
    // E02   0            Fiber Over Temp           1
    // E03   0            Error from plug control   1
    // E04   0            Error during Laser ON     1
    // E05   0            Peltier Cooler Temp >40 from set point  1
    // E06   0            Peltier Cooler Temp <10 from set point  1
    // E10   0            Diode Over temperature    1
    // E13   0            USB Interface Broken      1       
    //  - 31              (reserved)            Unused, open for future use
    //*********************************************************************************
    public struct STRUCT_ERROR_REGISTER
    {
        /// <summary>
        /// The error codes in the table above have gaps, and there is no table entry for
        /// under-temperature diode, so fields cannot be mapped to bit positions by their order.
        /// </summary>
        public bool bPeltier_Cooler_Over_Temp;    // Compact Only 
        public bool bPeltier_Cooler_Under_Temp;    // Compact Only 
        public bool bFiber_Over_Temp;             // Compact Only 
        public bool bFiber_Plug_Control_Error;    // Compact Only 
        public bool bError_During_Laser_On;
        public bool bPeltier_Cooler_Temp_Upper_40;
        public bool bPeltier_Cooler_Temp_Under_10;
        public bool bOver_Temp_Diode;
        public bool bUnder_Temp_Diode;
        public bool bUSB_Interface_Broken;

        public string ErrMsg;
    }               

    /// <summary>
    /// The numeric values match ePowerModelCalib one for one, so a cast between the two enums keeps
    /// the same model.
    /// </summary>
    public enum eModelType
    {
        LUT = 0,
        Lin1Seg = 1,
        Lin2Seg = 2,
    }

    /// <summary>
    /// ERR_SUCCESS is 0, the same value Connect returns on success.
    /// </summary>
    internal enum ERROR_CODE
    {
        ERR_SUCCESS = 0,
        LASER_NOT_CONNECTED,
    }

    /// <summary>
    /// Kinds of alarm this device raises; each is the last two digits of an alarm code (see
    /// CreateEigenAlarmCode), so the values stay below 100.
    /// </summary>
    internal enum EN_ALARM_ERROR
    {
        LASER_NETWORK_ERROR = 1,
        LASER_NETWORK_NOTCONNECT = 2,
        LASER_STATUS_ERROR = 3,
        LASER_STATUS_FATALERR = 4,
    }

    internal enum eLaserControlType
    {
        Internal = 0,
        External,
    }
}
