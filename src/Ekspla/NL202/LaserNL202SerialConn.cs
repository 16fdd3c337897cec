/*
 * Builds and sends text commands to a laser over a serial port. The enums ReadParam and SendParam
 * select a command. GetReadCommand and GetSendCommand turn that choice, plus a numeric value for
 * setters, into a "/?RDVAR/..." or "/?EXE/..." line ending in "\r\n". RS232_SendString encodes the
 * line as UTF-8 and writes it through RS232_SendBuf. A selector with no matching case yields an
 * empty command, and the send returns FAIL without writing. RS232_OpenComport must succeed before
 * sending or reading, and it takes its port from the config given at construction.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace AuroraLaser.Ekspla.NL202
{
    public class LaserNL202SerialConn : SerialConn
    {
        /// <summary>
        /// RS232_OpenComport accepts port numbers 0 through 16 inclusive.
        /// </summary>
        protected const int MAX_PORT_NUMBER = 16;
        protected LaserEksplaConfig _config;
        /// <summary>
        /// Returned by the send helpers when Write reports false or when no command text was
        /// produced.
        /// </summary>
        protected const short FAIL = -1;
        public const short BUF_MAX = 32;
        protected string LOG_TAG = "NL202";      // Log tag
        protected readonly Logger LOG = new Logger("NL202");  // Logger
        /// <summary>
        /// Values select the query string in GetReadCommand. NL202_Get_MaxCnt has no case there, so
        /// it yields an empty command and sending it returns FAIL.
        /// </summary>
        public enum ReadParam : int
        {
            NL202_Get_State,
            NL202_Get_FaultCode,
            NL202_Get_FaultMsg,
            NL202_Get_PumpLevel,
            NL202_Get_Wavelenth,
            NL202_Get_EnergyLevel,
            NL202_Get_TTec1,
            NL202_Get_BurstMode,
            NL202_Get_QSWAdjDelay,
            NL202_Get_BurstLenth,
            NL202_Get_SyncMode,
            NL202_Get_SH1Temp,
            NL202_Get_AttnTrans,
            NL202_Get_RepetitionRate,
            NL202_Get_ShotCnt,
            NL202_Get_MaxCnt,
        }
        /// <summary>
        /// Values select the command in GetSendCommand. NL202_Set_MaxCnt has no case there, so it
        /// yields an empty command and sending it returns FAIL.
        /// </summary>
        public enum SendParam : int
        {
            NL202_Set_Run,
            NL202_Set_Stop,
            NL202_Set_ResetFAULT,
            NL202_Set_OutLev,
            NL202_Set_PumpLevel,
            NL202_Set_Wavelength,
            NL202_Set_BurstMode,
            NL202_Set_Burstlenth,
            NL202_Set_TriggerBurst,
            NL202_Set_AdjDelay,
            NL202_Set_TTec1,
            NL202_Set_SyncMode,
            NL202_Set_SH1Temp,
            NL202_Set_AttnTrans,
            NL202_Set_RepetitionRate,
            NL202_Set_MaxCnt,
        }
        public enum IntensityLevel_Diode : int { IntensityLevel_Diode_0, IntensityLevel_Diode_1 }
        /// <summary>
        /// The numeric values line up with the dValue codes GetSendCommand expects. EnergyLevel 0,
        /// 1 and 2 map to OutLev OFF, Adjustment and Maximum. BurstMode and SyncMode 0 and 1 map to
        /// OFF/ON and Internal/External.
        /// </summary>
        public enum EnergyLevel : int { EnergyLevel_Off, EnergyLevel_Adjustment, EnergyLevel_Max }
        public enum BurstMode : int { BurstMode_Off, BurstMode_On }
        public enum SyncMode : int { SyncMode_Internal, SyncMode_External }
        public LaserNL202SerialConn(string deviceId, LaserEksplaConfig config, bool isSimul = false) : base(deviceId, isSimul)
        {
            // Only the reference is kept. The port settings are read from it each time
            // RS232_OpenComport runs.
            _config = config;
        }
        public int RS232_OpenComport()
        {
            // ConnConfig must be a SerialConnConfig, or this cast yields null before PortNum is
            // read.
            SerialConnConfig config = _config.ConnConfig as SerialConnConfig;
            if (IsConnected() || config.PortNum < 0 || config.PortNum > MAX_PORT_NUMBER)
            {
                return 0;
            }
            return Open(config);
        }
        /// <summary>
        /// Reads at most size bytes into the start of readBuff.
        /// </summary>
        public int RS232_ReadBytes(ref byte[] readBuff, int size)
        {
            // A temporary buffer of size bytes receives the data, and only the nRead bytes
            // actually read are copied. readBuff must therefore hold at least nRead bytes.
            byte[] buff = new byte[size];
            int nRead = Read(buff);
            Array.Copy(buff, readBuff, nRead);
            return nRead;
        }
        public int RS232_SendBuf(byte[] sendBuff, int length)
        {
            // Converts Write's true/false into the 0/FAIL code used by every send helper.
            if (Write(sendBuff, length))
            {
                return 0;
            }
            return FAIL;
        }
        public int RS232_SendByte(byte sendByte)
        {
            byte[] sendBuf = { sendByte };
            return RS232_SendBuf(sendBuf, 1);
        }
        public int RS232_SendString(SendParam index, double dValue = 0)
        {
            // An empty string from GetSendCommand, for an unmatched selector or an out-of-range
            // value, returns FAIL without touching the port.
            string command = GetSendCommand(index, dValue);
            if (command.Length > 0)
            {
                byte[] byteArry = Encoding.UTF8.GetBytes(command);
                return (RS232_SendBuf(byteArry, byteArry.Length));
            }
            return FAIL;
        }
        public int RS232_SendString(ReadParam index)
        {
            string command = GetReadCommand(index);
            if (command.Length > 0)
            {
                byte[] byteArry = Encoding.UTF8.GetBytes(command);
                return (RS232_SendBuf(byteArry, byteArry.Length));
            }
            return FAIL;
        }
        public void RS232_CloseComport()
        {
            Close();
        }
        /// <summary>
        /// Numeric arguments are truncated toward zero by the (int) cast before use, so 1.9 sends
        /// as 1 and -0.5 as 0. Selector-style values outside their listed codes fall through to the
        /// empty string.
        /// </summary>
        public string GetSendCommand(SendParam index, double dValue)
        {
            switch (index)
            {
                case SendParam.NL202_Set_Run:
                    return "/?EXE/Run" + "\r\n";
                case SendParam.NL202_Set_Stop:
                    return "/?EXE/Stop" + "\r\n";
                case SendParam.NL202_Set_ResetFAULT:
                    return "/?EXE/ResetFAULT" + "\r\n";
                case SendParam.NL202_Set_OutLev:
                    {
                        // Only 0, 1 and 2 are valid here. For example, dValue 3 reaches the break
                        // and the method returns "".
                        if (((int)dValue) == 0)
                        {
                            return "/?EXE/SetOutLev" + "/" + "OFF" + "\r\n";
                        }
                        else if (((int)dValue) == 1)
                        {
                            return "/?EXE/SetOutLev" + "/" + "Adjustment" + "\r\n";
                        }
                        else if (((int)dValue) == 2)
                        {
                            return "/?EXE/SetOutLev" + "/" + "Maximum" + "\r\n";
                        }
                    }
                    break;
                case SendParam.NL202_Set_PumpLevel:
                    {
                        return "/?EXE/SetPumpLevel" + "/" + ((int)dValue).ToString() + "\r\n";
                    }
                case SendParam.NL202_Set_Wavelength:
                    {
                        if (((int)dValue) == 0)
                        {
                            return "/?EXE/SetWavelength" + "/" + "1064nm" + "\r\n";
                        }
                        else if (((int)dValue) == 1)
                        {
                            return "/?EXE/SetWavelength" + "/" + "532nm" + "\r\n";
                        }
                    }
                    break;
                case SendParam.NL202_Set_BurstMode:
                    {
                        if (((int)dValue) == 0)
                        {
                            return "/?EXE/SetBurstMode" + "/" + "OFF" + "\r\n";
                        }
                        else if (((int)dValue) == 1)
                        {
                            return "/?EXE/SetBurstMode" + "/" + "ON" + "\r\n";
                        }
                    }
                    break;
                case SendParam.NL202_Set_Burstlenth:
                    {
                        // The value is sent plus one. For example, dValue 4 produces
                        // "/?EXE/SetBurstLength/5\r\n".
                        return "/?EXE/SetBurstLength" + "/" + (((int)dValue) + 1).ToString() + "\r\n";
                    }
                case SendParam.NL202_Set_TriggerBurst:
                    {
                        // This command takes no value, so dValue is ignored.
                        return "/?EXE/TriggerBurst" + "/" + "Trigger" + "\r\n";
                    }
                case SendParam.NL202_Set_AdjDelay:
                    {
                        return "/?EXE/SetAdjDelay" + "/" + ((int)dValue).ToString() + "\r\n";
                    }
                case SendParam.NL202_Set_TTec1:
                    {
                        return "/?EXE/SetTTec1" + "/" + ((int)dValue).ToString() + "\r\n";
                    }
                case SendParam.NL202_Set_SyncMode:
                    {
                        if (((int)dValue) == 0)
                        {
                            return "/?EXE/SetSyncMode" + "/" + "Internal" + "\r\n";
                        }
                        else if (((int)dValue) == 1)
                        {
                            return "/?EXE/SetSyncMode" + "/" + "External" + "\r\n";
                        }
                    }
                    break;
                case SendParam.NL202_Set_SH1Temp:
                    {
                        return "/?EXE/SetSH1Temp" + "/" + ((int)dValue).ToString() + "\r\n";
                    }
                case SendParam.NL202_Set_AttnTrans:
                    {
                        // Sent with two decimals and a decimal point whatever the culture, e.g. 0.5
                        // becomes 0.50.
                        return "/?EXE/SetAttnTrans" + "/" + dValue.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
                    }
                case SendParam.NL202_Set_RepetitionRate:
                    {
                        return "/?EXE/SetRepetitionRate" + "/" + ((int)dValue).ToString() + "\r\n";
                    }
                default:
                    break;
            }
            return "";
        }
        /// <summary>
        /// Each ReadParam maps to a fixed "/?RDVAR/&lt;name&gt;\r\n" query, and no value is
        /// involved. The reply must be read separately through RS232_ReadBytes.
        /// </summary>
        public string GetReadCommand(ReadParam index)
        {
            switch (index)
            {
                case ReadParam.NL202_Get_State:
                    return "/?RDVAR/State" + "\r\n";
                case ReadParam.NL202_Get_FaultCode:
                    return "/?RDVAR/FaultCode" + "\r\n";
                case ReadParam.NL202_Get_FaultMsg:
                    return "/?RDVAR/FaultMsg" + "\r\n";
                case ReadParam.NL202_Get_PumpLevel:
                    return "/?RDVAR/PumpLevel" + "\r\n";
                case ReadParam.NL202_Get_Wavelenth:
                    return "/?RDVAR/Wavelength" + "\r\n";
                case ReadParam.NL202_Get_EnergyLevel:
                    return "/?RDVAR/EnergyLevel" + "\r\n";
                case ReadParam.NL202_Get_TTec1:
                    return "/?RDVAR/Temperature_TTec1" + "\r\n";
                case ReadParam.NL202_Get_BurstMode:
                    return "/?RDVAR/BurstMode" + "\r\n";
                case ReadParam.NL202_Get_QSWAdjDelay:
                    return "/?RDVAR/QSWAdjDelay" + "\r\n";
                case ReadParam.NL202_Get_BurstLenth:
                    return "/?RDVAR/BurstLength" + "\r\n";
                case ReadParam.NL202_Get_SyncMode:
                    return "/?RDVAR/SyncMode" + "\r\n";
                case ReadParam.NL202_Get_SH1Temp:
                    return "/?RDVAR/SH1Temp" + "\r\n";
                case ReadParam.NL202_Get_AttnTrans:
                    return "/?RDVAR/AttenTrans" + "\r\n";
                case ReadParam.NL202_Get_RepetitionRate:
                    return "/?RDVAR/RepetitionRate" + "\r\n";
                case ReadParam.NL202_Get_ShotCnt:
                    // The shot count query asks for TotalOpticalShots.
                    return "/?RDVAR/TotalOpticalShots" + "\r\n";
                default:
                    break;
            }
            return "";
        }
    }
}
