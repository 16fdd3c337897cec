/*
 * Drives a compact laser over a serial port with short text commands, keeps its register state,
 * and converts between output watts and the laser's percent setting. Connect stores the
 * LaserCompactMiniConfig and calls ConnectAndInit, which reloads calibration, opens the port,
 * checks the serial number and runs LaserInit. Reconnect repeats ConnectAndInit after closing, so
 * Connect has to come first. Every exchange goes through Laser_CMD_Send, and any failed read there
 * raises IsNetworkError. Update polls the device registers into m_Register, where CLASS_REGISTER
 * decodes them bit by bit, and SetOutputPower, Watt2Power and Power2Watt work from the model and
 * list that LoadLaserCalibrationData copies out of the config.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Aurora.Api.Devices;
using AuroraDeviceCommon.Utils;

namespace AuroraLaser.Coherent.Compact
{
    /// <summary>
    /// Open, Close, ReadExisting, IsPortOpen and IsConnected are not defined here and come from the
    /// SerialConn base; the explicit ILaserCoherentCompact.IsConnected at the end forwards to it.
    /// </summary>
    class LaserCompactMiniSerialConn : SerialConn, ILaserCoherentCompact
    {
        /// <summary>
        /// Commands are sent as-is, each followed by a CR in Laser_CMD_Send. CMD_SetLaserPower
        /// takes the setting value appended, so 37.5 % is sent as Sti375.
        /// </summary>
        public const string CMD_SetLaserPower = "Sti";
        public const string CMD_GetInternalSetPower = "Rdk";
        public const string CMD_GetSerialNumber = "Rdn";
        public const string CMD_SetPowerOff = "Stp0";
        public const string CMD_SetPowerOn = "Stp1";
        public const string CMD_SetVT100ModeOff = "Wrv0";
        public const string CMD_SetVT100ModeOn = "Wrv1";
        public const string CMD_SourceForLaserControlByInternal = "Wrml0";
        public const string CMD_SourceForLaserControlByExternal = "Wrml1";
        public const string CMD_SourceForPresettingLaserCurrentByInternal = "Wrmc0";
        public const string CMD_SourceForPresettingLaserCurrentByExternal = "Wrmc1";
        public const string CMD_GetLaserMode = "Rdm";
        public const string CMD_ResetError = "Str";
        public const string CMD_GetErrorRegister = "Rde";
        public const string CMD_GetStatusRegister = "Rdx";
        public const string CMD_GetTemperature = "Rdh";

        private SerialConnConfig _connConfig;                                   // passed to SerialConn class Connect method, created from LaserCompactMiniConfig
        private LaserCompactMiniConfig _rawConfig;                              // passed from device.cs Connect method from IDeviceConfig, save CalibSave
        public STRUCT_LASER_POWERMODEL stPowerModel;                            // created in constructor, loaded from config

        public double LaserTargetPower { get; set; }
        public bool NeedConfigSave { get; set; } = false;                       // passed to LaserDevice save config
        public bool IsNetworkError { get; private set; } = false;               // Cannot Connect_or_Init the Laser, passed from LaserDevice class to top level
        public bool IsLaserError { get; private set; } = false;                 // error register > 0

        #region Calibration
        private bool _isSimul = false;

        #endregion
        #region Serial CMD
        private const int asciiCR = 13;                                         // asciiCR
        #endregion
        #region Local Info
        /// <summary>
        /// Latest decoded register values. ConnectAndInit clears them, and Update and
        /// SetOutputPower refresh them from replies.
        /// </summary>
        public CLASS_REGISTER m_Register = new CLASS_REGISTER();
        /// <summary>
        /// Each entry holds the percent parsed from the config key and the measured watts.
        /// </summary>
        public List<(double PowerPerc, double PowerWatt)> _powerCalData = new List<(double, double)>();

        #endregion
        #region Contructor
        /// <summary>
        /// Starts with a LUT model whose parameters are all zero; LoadLaserCalibrationData replaces
        /// them with the config's values during ConnectAndInit.
        /// </summary>
        public LaserCompactMiniSerialConn(string deviceId, bool isSimul = false)
            :base(deviceId, isSimul, null)
        {
            stPowerModel = new STRUCT_LASER_POWERMODEL(eModelType.LUT); 
            _isSimul = isSimul;
        }

        #endregion
        #region Connect NDisconnect
        /// <summary>
        /// Must run before ConnectAndInit or Reconnect, because both read the _rawConfig and
        /// _connConfig set here. A ConnConfig that is not a SerialConnConfig leaves _connConfig
        /// null.
        /// </summary>
        public int Connect(LaserCompactMiniConfig conn)
        {
            _connConfig = (conn.ConnConfig as SerialConnConfig);
            _rawConfig = conn;

            return ConnectAndInit();
        }

        public int ConnectAndInit()
        {
            try
            {
                // Calibration is reloaded on every call, reconnects included, so a model chosen
                // with SetLaserPowerCalibMethod is replaced by the config's ModelType again.
                LoadLaserCalibrationData();

                m_Register.Clear_Register();

                // An already open port returns success right after the registers are cleared,
                // without checking the serial number or rerunning LaserInit.
                if (IsPortOpen())
                {
                    return 0;
                }

                bool bLaser_ON_OK = false;

                if (Open(_connConfig) == 0)
                {
                    // A newly opened port starts clean, so LaserInit judges only its own reads.
                    IsNetworkError = false;
                    string strData = Laser_CMD_Send(CMD_GetSerialNumber);

                    // With no stored serial number, the first reply is adopted and NeedConfigSave
                    // tells the owner to persist it. The Contains check below then passes whenever
                    // that reply is not empty.
                    if (string.IsNullOrEmpty(_rawConfig.SerialNumber))
                    {
                        _rawConfig.SerialNumber = strData;
                        NeedConfigSave = true;
                    }

                    // Uses Contains rather than equality, so a reply holding the stored number
                    // plus extra text still matches. An empty reply, such as from a timed-out
                    // read, always fails here.
                    if (strData.Length > 0 && strData.Contains(_rawConfig.SerialNumber))
                    {
                        bLaser_ON_OK = LaserInit();
                    }
                    else
                    {
                        // A mismatch closes the port again, so the next ConnectAndInit goes
                        // through Open instead of taking the early return for an open port.
                        Close();

                        Log.E($"SN mismatch: {_rawConfig.SerialNumber} ≠ {strData}", nameof(ConnectAndInit));

                        bLaser_ON_OK = false;
                    }
                }

                // bLaser_ON_OK is also false when Open fails, which returns -4000000 with
                // IsNetworkError set.
                if (bLaser_ON_OK)
                {
                    IsNetworkError = false;
                    return 0;
                }
                else
                {
                    IsNetworkError = true;
                    return -4000000;
                }
            }
            catch (Exception Ex)
            {
                // Any exception in the sequence is reported as a network error with -17000 instead
                // of propagating.
                IsNetworkError = true;
                return -17000;
            }
        }

        /// <summary>
        /// Only IsLaserError is reset here; IsNetworkError keeps its value until a later
        /// ConnectAndInit opens the port successfully.
        /// </summary>
        public int Disconnect()
        {
            // LaserDevice 단에서도 연결이 제대로 되었는지를 체크하기 위함
            IsLaserError = false;

            return Close();
        }

        public int Reconnect()
        {
            // A failed close is only logged. ConnectAndInit still runs, and if the port still
            // reports itself open it returns 0 at once.
            if (Disconnect() != 0)
            {
                Log.E("Reconnect: Port Close is failed", nameof(Reconnect));
            }
            return ConnectAndInit();
        }

        public void ErrorReset()
        {
            // Compares the trimmed reply with "OK". An empty reply from a failed read also fails
            // this check and additionally sets IsNetworkError.
            if (Laser_CMD_Send(CMD_ResetError) != "OK")
            {
                Log.E("Error Reset Fail", nameof(ErrorReset));
            }
        }

        /// <summary>
        /// Returns true when the laser's set-power register ends up equal to the requested setting.
        /// The cached value in m_Register is used to skip a write that would change nothing.
        /// </summary>
        public bool SetOutputPower(double powerPerc)
        {
            // The percent becomes an integer setting in tenths: 37.46 rounds to 37.5, times 10
            // gives 375, and the cast truncates toward zero.
            int val = (int)(Math.Round(powerPerc, 1) * 10);

            // Read Power Setting Value 읽어서 비교해서 동일하면 skip
            if (m_Register.m_stStatus_Regster.PowerValue == val)
            {
                return true; // already set the value
            }

            // The write's reply is ignored; success is judged by reading the set value back below.
            this.Laser_CMD_Send(CMD_SetLaserPower + val.ToString());

            Thread.Sleep(10);

            // rd register check
            string strRes = this.Laser_CMD_Send(CMD_GetInternalSetPower);
            int curVal;

            // If the readback is empty or not an integer, the cached value stays, so the result
            // compares the old cache with val.
            if (strRes != string.Empty && Int32.TryParse(strRes, out curVal))
            {
                m_Register.m_stStatus_Regster.PowerValue = curVal;
            }

            return m_Register.m_stStatus_Regster.PowerValue == val;
        }

        /// <summary>
        /// Appends CR and reads up to the next CR. Any failed read sets IsNetworkError, which only
        /// ConnectAndInit clears.
        /// </summary>
        private string Laser_CMD_Send(string strCMD)
        {
            // CR is char 13, so CMD_GetSerialNumber goes out as "Rdn" followed by CR.
            string strSend = strCMD + Convert.ToChar(asciiCR);
            string strRet;

            if (ReadExisting(strSend, out strRet, Convert.ToChar(asciiCR)) == false)
            {
                IsNetworkError = true;
                return string.Empty;
            }
            else
            {
                // Strips CR, LF and spaces from both ends so callers can compare and parse the
                // bare reply.
                return strRet.Trim("\r\n ".ToCharArray());
            }
        }

        /// <summary>
        /// Sends a fixed setup sequence and ignores the content of each reply. It returns false if
        /// any of these reads has raised IsNetworkError.
        /// </summary>
        private bool LaserInit()
        {
            // mode is fixed at 0 here, so the internal control source command is the one sent.
            int mode = 0; // laser operation mode, 0 : internal, 1 : external

            Laser_CMD_Send(CMD_SetPowerOff);
            Laser_CMD_Send(CMD_SetVT100ModeOff);

            // laser control by mode
            if (mode == (int)eLaserControlType.Internal)
            {
                Laser_CMD_Send(CMD_SourceForLaserControlByInternal);
            }
            else
            {
                Laser_CMD_Send(CMD_SourceForLaserControlByExternal);
            }

            // preset current source control by mode
            Laser_CMD_Send(CMD_SourceForPresettingLaserCurrentByInternal);
            // The mode reply is read but not stored; m_Register gets the mode only from Update.
            Laser_CMD_Send(CMD_GetLaserMode);

            return !IsNetworkError;
        }

        #endregion

        #region Getter/Setter
        /// <summary>
        /// CLASS_REGISTER.m_stMode_Register returner
        /// </summary>
        /// <returns>STRUCT_LASER_MODE_REGISTER</returns>
        public STRUCT_LASER_MODE_REGISTER GetLaserModeInfo()
        {
            // These getters return m_Register's current fields as refreshed by Update; before
            // that, they hold the values set by Clear_Register.
            return m_Register.m_stMode_Register;
        }

        /// <summary>
        /// CLASSS_REGIOSTER.m_stStatus_Register returner
        /// </summary>
        /// <returns>STRUCT_STATUS_REGISTER</returns>
        public STRUCT_STATUS_REGISTER GetLaserStatusInfo()
        {
            return m_Register.m_stStatus_Regster;
        }

        /// <summary>
        /// CLSAA_REGISTER.m_stError_Register returner
        /// </summary>
        /// <returns>STRUCT_ERROR_REGISTER</returns>
        public STRUCT_ERROR_REGISTER GetLaserErrMsgInfo()
        {
            return m_Register.m_stError_Register;
        }
        #endregion

        #region Calibration Methond
        /// <summary>
        /// LUT 형태로 Calibration Data를 보관함, Laser Power(%) 0, 0.1, 0.2, ..., 100.0 의 각 Data에 대응하는 Power값(W) 보관
        /// Config의 PowerValue 및 Model Parameter에서 로드해옴
        /// </summary>
        public void LoadLaserCalibrationData()
        {
            try
            {
                // Model type and both parameter pairs are copied from the config, overwriting
                // anything set through SetLaserPowerCalibMethod.
                stPowerModel._modelType = (eModelType)_rawConfig.ModelType;
                stPowerModel._paramA[0] = _rawConfig.ModelParamA0;
                stPowerModel._paramB[0] = _rawConfig.ModelParamB0;
                stPowerModel._paramA[1] = _rawConfig.ModelParamA1;
                stPowerModel._paramB[1] = _rawConfig.ModelParamB1;

                // The list is rebuilt from scratch. An exception while parsing leaves it holding
                // only the entries added before the failure.
                _powerCalData.Clear();

                // A count other than 1001 only logs a warning; whatever entries exist are still
                // loaded.
                if (_rawConfig.PowerValue.Count != 1001)
                {
                    Log.W($"Total No. of Config's Power Measure Data is not equal to 1001!: ${_rawConfig.PowerValue.Count}", nameof(LoadLaserCalibrationData));
                }

                foreach (var kv in _rawConfig.PowerValue)
                {
                    // Each key is parsed as the percent, so key "37.5" with value 2.1 becomes
                    // (37.5, 2.1). The list order follows the dictionary's enumeration.
                    _powerCalData.Add((double.Parse(kv.Key), kv.Value));
                }
            }
            catch(Exception Ex)
            {
                Log.W($"LoadLaserCalibrationData() is failed: {Ex.Message}", nameof(LoadLaserCalibrationData));
            }
        }

        /// <summary>
        /// Return Calibration data for test device power calib inverse function
        /// </summary>
        /// <returns></returns>
        public List<(double PowerPerc, double PowerWatt)> GetPowerCalData()
        {
            // Hands out the live list, not a copy, so its contents change whenever
            // LoadLaserCalibrationData reloads.
            return _powerCalData;
        }

        /// <summary>
        /// stPowerModel 설정값에 따른 파라미터로 Power('%') 값 변환
        /// </summary>
        /// <param name="watt"></param>
        /// <returns>Power in LD Current</returns>
        public double Watt2Power(double watt)
        {
            // Uses the currently selected model; the overload below lets a caller convert with
            // another model without changing stPowerModel.
            return Watt2PowerLogic(watt, stPowerModel._modelType);
        }

        public double Watt2Power(double watt, eModelType calibType)
        {
            return Watt2PowerLogic(watt, calibType);
        }

        /// <summary>
        /// 보정모델을 사용하여 LD Current[%] -> Laser Power[Watt] 역변환
        /// </summary>
        /// <param name="powerPerc"></param>
        /// <returns></returns>
        public double Power2Watt(double powerPerc)
        {
            // An empty calibration list returns 0 W for every model, including the linear ones
            // that never read the list.
            if (_powerCalData.Count == 0) return 0.0;

            try
            {
                double watt = 0.0;

                switch (stPowerModel._modelType)
                {
                    // LUT has no inverse here and falls through to the front linear segment, watt
                    // = (percent - B0) / A0. With A0 = 2, B0 = 1 and 21 %, this gives (21 - 1) / 2
                    // = 10 W.
                    case eModelType.LUT:
                    case eModelType.Lin1Seg:                                                    // 선형모델 사용하여 역변환
                        watt =  (powerPerc - stPowerModel._paramB[0]) / stPowerModel._paramA[0];
                        break;
                    case eModelType.Lin2Seg:
                        // The segment is chosen from the percent itself, split at 50 %, matching
                        // the split that Watt2PowerLogic derives in watts.
                        if (powerPerc < 50)
                        {
                            watt = (powerPerc - stPowerModel._paramB[0]) / stPowerModel._paramA[0];
                        }
                        else
                        {
                            watt = (powerPerc - stPowerModel._paramB[1]) / stPowerModel._paramA[1];
                        }
                        break;
                }
                // Only negative results are clamped; there is no upper limit on the watts
                // returned.
                if (watt < 0) watt = 0;

                return watt;
            }
            catch(Exception Ex)
            {
                Log.E($"Exception: {Ex.Message}", nameof(Power2Watt));
                return 0.0;
            }
        }

        /// <summary>
        /// Watt => Power % (power calibration by mode)
        /// </summary>
        /// <param name="watt"></param>
        /// <returns></returns>
        private double Watt2PowerLogic(double watt, eModelType modelType)
        {
            // Converts watts to a percent with the given model, clamps the result to 0..100 and
            // rounds it to one decimal. An exception is logged and yields 0.0.
            try
            {
                double val = 0.0;

                switch (modelType)
                {
                    // Picks the calibration entry whose measured watts are nearest the request.
                    // Because the comparison is a strict <, the first of several equally near
                    // entries wins.
                    case eModelType.LUT:
                        double wattErr = 0.0;                                       // watt와 가장 오차가 작은 Watt
                        // The error starts at 10000 W, so if the list is empty, or every entry
                        // misses by at least that much, powerPerc stays 0.0.
                        double minWattErr = 10000.0;
                        double powerPerc = 0.0;

                        foreach (var item in _powerCalData)
                        {
                            wattErr = Math.Abs(item.PowerWatt - watt);

                            if (wattErr < minWattErr)
                            {
                                powerPerc = item.PowerPerc;
                                minWattErr = wattErr;
                            }
                        }
                        val = powerPerc;

                        break;
                    // Straight line percent = A0 * watt + B0. With A0 = 2 and B0 = 1, 10 W gives
                    // 21.0, while 60 W gives 121, which is clamped to 100 below.
                    case eModelType.Lin1Seg:
                        {
                            val = stPowerModel._paramA[0] * watt + stPowerModel._paramB[0];
                            break;
                        }
                    case eModelType.Lin2Seg:
                        {
                            // With A1 = 1.5 and B1 = 5 the turning point is (50 - 5) / 1.5 = 30 W,
                            // so 20 W uses the front line and 30 W or more uses the rear line.
                            double wattCritical = (50.0 - stPowerModel._paramB[1]) / stPowerModel._paramA[1]; // 바뀔때의 Watt를 가져옴, 50 [%]을 이용하여 역연산
                            if (watt < wattCritical)
                            {
                                val = stPowerModel._paramA[0] * watt + stPowerModel._paramB[0];
                            }
                            else
                            {
                                val = stPowerModel._paramA[1] * watt + stPowerModel._paramB[1];
                            }

                            break;
                        }
                }

                // 100%를 넘어가거나 0보다 작은 값에 대한 Handling
                if (val < 0.0)
                {
                    val = 0.0;
                }
                else if (val > 100.0)
                {
                    val = 100.0;
                }

                return Math.Round(val, 1);                          // 1자리 소숫점이 있는 값을 내보냄 (이후 *10 => Setting Value로 변환)
            }
            catch(Exception Ex)
            {
                Log.E($"Exception: {Ex.Message}", nameof(Watt2PowerLogic));
                return 0.0;
            }
        }

        /// <summary>
        /// Change power calibration model by its name
        /// </summary>
        /// <param name="powerCalibMethod"></param>
        public void SetLaserPowerCalibMethod(string powerCalibMethod)
        {
            // Compares with the enum name of the current model, so an unchanged name returns
            // before any check or log.
            if (string.Equals(powerCalibMethod, stPowerModel._modelType.ToString()))
            {
                return;
            }

            // LUT is accepted without any check on the calibration list.
            if (powerCalibMethod == eModelType.LUT.ToString())
            {
                stPowerModel._modelType = eModelType.LUT;
            }
            else if (powerCalibMethod == eModelType.Lin1Seg.ToString())
            {
                // Switching to Lin1Seg needs A0 of at least 0.3, and Lin2Seg needs at least 0.5.
                // Below that, a warning is logged and the current model stays.
                if (stPowerModel._paramA[0] < 0.300)
                {
                    Log.W($"Please check the Laser calib. status. Perhaps, there is no calibration model", nameof(SetLaserPowerCalibMethod));
                    return;
                }
                stPowerModel._modelType = eModelType.Lin1Seg;
            }
            else if (powerCalibMethod == eModelType.Lin2Seg.ToString())
            {
                if (stPowerModel._paramA[0] < 0.500)
                {
                    Log.W($"Please check the Laser calib. status. Perhaps, there is no calibration model", nameof(SetLaserPowerCalibMethod));
                    return;
                }
                stPowerModel._modelType = eModelType.Lin2Seg;
            }
            else
            {
                // Unknown names leave the model unchanged. The choice is never written to the
                // config, so the next LoadLaserCalibrationData restores the config's ModelType.
                Log.E($"Not supported CalibMethod: {powerCalibMethod}", nameof(SetLaserPowerCalibMethod));
            }
        }

        public string GetLaserPowerCalibMethod()
        {
            // Returns the enum name, the same form that SetLaserPowerCalibMethod accepts.
            return stPowerModel._modelType.ToString();
        }

        #endregion

        /// <summary>
        /// Polls five values in a fixed order with a 10 ms pause between commands. A value whose
        /// reply comes back empty keeps its previous content in m_Register.
        /// </summary>
        public void Update()
        {
            // Error Register 확인
            var ret = Laser_CMD_Send(CMD_GetErrorRegister);
            if (ret != string.Empty)
            {
                // Any "h" in the reply is removed before Utils.Hex2short converts the text.
                var nVal = Utils.Hex2short(ret.Replace("h", string.Empty));
                // IsLaserError follows only this register and stays as it was when the read fails.
                IsLaserError = nVal > 0;
                m_Register.Set_Error_Register(nVal);
            }

            // Get Mode Register
            Thread.Sleep(10);
            ret = Laser_CMD_Send(CMD_GetLaserMode);
            if (ret != string.Empty)
            {
                var nVal = Utils.Hex2short(ret.Replace("h", string.Empty));
                m_Register.Set_Laser_Mode_Register(nVal);
            }

            // Get Status Register
            Thread.Sleep(10); 
            ret = Laser_CMD_Send(CMD_GetStatusRegister);
            if (ret != string.Empty)
            {
                var nVal = Utils.Hex2short(ret.Replace("h", string.Empty));
                m_Register.Set_Status_Register(nVal);
            }

            // Get Temperature
            Thread.Sleep(10); 
            ret = Laser_CMD_Send(CMD_GetTemperature);
            if (ret != string.Empty)
            {
                int nVal;
                // Temperature and the set-power value are decimal integers, so they are parsed
                // with int.TryParse instead of Hex2short.
                if (int.TryParse(ret, out nVal))
                {
                    m_Register.m_stStatus_Regster.Temp = nVal;
                }
            }

            // Laser Power Setting Value 읽어오기 
            Thread.Sleep(10);
            ret = Laser_CMD_Send(CMD_GetInternalSetPower);
            if (ret != string.Empty)
            {
                int nVal;
                if (int.TryParse(ret, out nVal))
                {
                    // Keeps the cache that SetOutputPower compares against in step with the laser,
                    // so a request for the value already set is skipped.
                    m_Register.m_stStatus_Regster.PowerValue = nVal;
                }
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the inherited IsConnected.
        /// </summary>
        bool ILaserCoherentCompact.IsConnected()
        {
            return IsConnected();
        }
    }

    #region Helper Class
    /// <summary>
    /// Holds the decoded status, error and mode registers. Each Set_ method maps one reply value
    /// bit by bit onto named flags.
    /// </summary>
    class CLASS_REGISTER
    {
        public STRUCT_STATUS_REGISTER m_stStatus_Regster;
        public STRUCT_ERROR_REGISTER m_stError_Register;
        public STRUCT_LASER_MODE_REGISTER m_stMode_Register;

        /// <summary>
        /// clear laser registers
        /// </summary>
        public void Clear_Register()
        {
            // Fresh instances reset every flag to its default; the serial number is then set to an
            // empty string explicitly.
            m_stStatus_Regster = new STRUCT_STATUS_REGISTER();
            m_stError_Register = new STRUCT_ERROR_REGISTER();
            m_stMode_Register = new STRUCT_LASER_MODE_REGISTER();

            m_stStatus_Regster.SerialNumber = string.Empty;
        }

        /// <summary>
        /// updates m_stStatus_Register according to value
        /// </summary>
        /// <param name="sValue"></param>
        public void Set_Status_Register(short sValue)
        {
            bool val = false;

            for (int i = 0; i < 5; i++) // 5개의 status register
            {
                // Math.Pow(2, i) cast to short is the mask for bit i. For example, sValue 19
                // (binary 10011) sets bPowerOn, bLaserOn and bEmission and clears the other two.
                val = (sValue & (short)Math.Pow(2, i)) != 0;

                switch (i)
                {
                    case 0:
                        m_stStatus_Regster.bPowerOn = val;
                        break;
                    case 1:
                        m_stStatus_Regster.bLaserOn = val;
                        break;
                    case 2:
                        m_stStatus_Regster.bErrorStatus = val;
                        break;
                    case 3:
                        m_stStatus_Regster.bFatalError = val;
                        break;
                    // default handles i = 4, the last bit read; bits above 4 are ignored.
                    default:
                        m_stStatus_Regster.bEmission = val;
                        break;
                }
            }
        }

        /// <summary>
        /// updates m_stMode_Register according to value
        /// </summary>
        /// <param name="sValue"></param>
        public void Set_Laser_Mode_Register(short sValue)
        {
            bool val = false;

            for (int i = 0; i < 5; i++) // 5개의 Mode register
            {
                val = (sValue & (short)Math.Pow(2, i)) != 0;

                switch (i)
                {
                    case 0:
                        m_stMode_Register.bPeltierCooler_HeatingCooling = val;
                        break;
                    case 1:
                        m_stMode_Register.bCurrent_Set_External = val;
                        break;
                    case 2:
                        m_stMode_Register.bLaser_Control_External = val;
                        break;
                    case 3:
                        m_stMode_Register.bPulserOn = val;
                        break;
                    // default is bit 4, the VT100 flag, so sValue 16 sets only bVT100On.
                    default:
                        m_stMode_Register.bVT100On = val;
                        break;
                }
            }
        }

        /// <summary>
        /// updates m_stError_Register according to value 
        /// Error 발견시 ErrMsg 작성
        /// </summary>
        /// <param name="sValue"></param>
        public void Set_Error_Register(short sValue) // 10개의 error register
        {
            bool val = false;

            // The message is rebuilt on each call with one CRLF-terminated line per set bit, in
            // bit order, so it lists only the current errors.
            m_stError_Register.ErrMsg = string.Empty;

            for (int i = 0; i < 10; i++) 
            {
                val = (sValue & (short)Math.Pow(2, i)) != 0;

                switch (i)
                {
                    case 0:
                        m_stError_Register.bPeltier_Cooler_Over_Temp = val;
                        if (val) m_stError_Register.ErrMsg += "Perltier Cooler : Over Temperature\r\n";
                        break;
                    case 1:
                        m_stError_Register.bPeltier_Cooler_Under_Temp = val;
                        if (val) m_stError_Register.ErrMsg += "Peltier Cooler : Under Temperature\r\n";
                        break;
                    case 2:
                        m_stError_Register.bFiber_Over_Temp = val;
                        if (val) m_stError_Register.ErrMsg += "Fiber Over Temperature\r\n";
                        break;
                    case 3:
                        m_stError_Register.bFiber_Plug_Control_Error = val;
                        if (val) m_stError_Register.ErrMsg += "Fiber Plug Control Error\r\n";
                        break;
                    case 4:
                        m_stError_Register.bError_During_Laser_On = val;
                        if (val) m_stError_Register.ErrMsg += "Error During Laser Error\r\n";
                        break;
                    case 5:
                        m_stError_Register.bPeltier_Cooler_Temp_Upper_40 = val;
                        if (val) m_stError_Register.ErrMsg += "Over Temp Peltier Cooler : Temp > 40℃\r\n";
                        break;
                    case 6:
                        m_stError_Register.bPeltier_Cooler_Temp_Under_10 = val;
                        if (val) m_stError_Register.ErrMsg += "Under Temp Peltier Cooler : Temp < 10℃\r\n";
                        break;
                    case 7:
                        m_stError_Register.bOver_Temp_Diode = val;
                        if (val) m_stError_Register.ErrMsg += "Over Temp Diode : Temp > 48℃\r\n";
                        break;
                    case 8:
                        m_stError_Register.bUnder_Temp_Diode = val;
                        if (val) m_stError_Register.ErrMsg += "Under Temp Diode : Temp < 5℃\r\n";
                        break;
                    // default handles i = 9; bits 10 and above are not decoded.
                    default:
                        m_stError_Register.bUSB_Interface_Broken = val;
                        if (val) m_stError_Register.ErrMsg += "USB Interface Broken While Operation\r\n";
                        break;
                }
            }

            if (m_stError_Register.ErrMsg.Length > 0)                                   // 끝의 "\r\n" 제거
            {
                // Drops the CRLF after the last line. For example, sValue 129 (bits 0 and 7 set)
                // leaves two lines joined by a single CRLF.
                m_stError_Register.ErrMsg = Utils.StrLeft(m_stError_Register.ErrMsg, m_stError_Register.ErrMsg.Length - 2);
            }
        }
    }
    #endregion
}
