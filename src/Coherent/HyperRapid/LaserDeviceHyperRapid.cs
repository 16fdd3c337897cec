/*
 * Drives a HyperRapid laser over a serial port with line-based text commands: queries are sent as
 * "?NAME" and settings as "NAME=value", each ending in CR LF. Every public getter and setter goes
 * through the SendCMD overloads, which format the value, refuse to send unless the device is
 * activated and the port is open, and return the reply line or null. GetMonitorDataString strips
 * the echoed query and whitespace from a reply, and GetMonitorData parses that text as a double,
 * with -100 meaning no usable value. UpdateMonitoringValue polls key switch, transmission and
 * operating hours into fields that the plain getters then return. In simulation mode, setters
 * store values in those fields and getters read them back without using the port.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora;
using System.Collections.Generic;
using System;
using System.Globalization;
using AuroraLaser.Coherent.RapidLX;

namespace AuroraLaser.Coherent.HyperRapid
{
    public class LaserDeviceHyperRapid : SerialPortDevice, ILaserDeviceCoherent, ILaserDevice
    {
        /// <summary>
        /// Numeric laser states as returned by the STATE query; GetLaserState casts the parsed
        /// reply to int and callers compare it against these values.
        /// </summary>
        public enum _tagLaserState
        {
            LASER_STATE_BOOT = -1,
            LASER_STATE_READY = 0,
            LASER_STATE_ON =    1,
            LASER_STATE_FAULT = 2,

            /*
        LASER_STATE_BOOT= –1
        LASER_STATE_READY= 0
        LASER_STATE_ON = 1
        LASER_STATE_FAULT = 2

        HB Heartbeat Timer (seconds, 0=disabled)
        F System Fault <current fault code>
        FNAME Error/Fault Code Name <code number>
        D Diode Operating hours
        HH Head Operating hours
        MOH Module Operating hours
        SH Seeder Operating hours
        TATT Attenuator transmission
        POUT Output Power
        RL AOM Output percentage
        S Shutter Open
        START Laser on
        STOP Laser off
        STATE  Get Laser state: -1=boot,0=ready,1=on,2=fault
        PM Enable pulsed mod
        HELP Get help
        SH Seeder Diode Operating hours by status of multi-SH laser
        AUTOIP Auto IP On
        DHCP DHCP Enabled
        DNS DNS Address
        MAC MAC Address
        SUBNET  Subnet Address
        GATEWAY Gateway
        IP IP address
        IPMAX Auto IP Max address
        IPMIN Auto IP Min address
        LASTIP Last Used IP
        HOSTNAME Host Name
        SESSIONS CSI: All open connections to the laser
        FV FPGA version
        HSV Head Software version
        HSN Head Serial number
        LM Get Model info
        EP Enhanced Protocol Status: 0=off/not configured,
        1=regular,
        2=force with query responses only,
        3=active,
        4=active w/o acks
        Note: EP setting persists over power cycles,
        but remains active only for current session.

        TIME Get laser’s current clock time
        TIMEZONE Get laser’s timezone
        PROMPT Hide laser’s prompt: “HyperNX>”
        LOCKOUT laser settings locked out
        TATT Set transmission
        RL AOM Output percentage
        PATTSET Closed-Loop attenuator power setting

             */
        }

        /// <summary>
        /// Command mnemonics; GetMonitorDataString prefixes them with "?" for queries, and the
        /// SendCMD overloads build "NAME=value" from them for settings.
        /// </summary>
        public const string CMD_HEARTBEAT = "HB";
        public const string CMD_SYSTEMFAULT = "F";
        public const string CMD_SYSTEMFAULT_DESC = "FNAME";
        public const string CMD_DIODE_OPERATINGHOURS = "D";
        public const string CMD_HEAD_OPERATINGHOURS = "HH";
        public const string CMD_MODULE_OPERATINGHOURS = "MOH";
        public const string CMD_SEEDER_OPERATINGHOURS = "SH";
        public const string CMD_ATTENUATOR_TRANSMISSION = "TATT";
        public const string CMD_OUTPUTPOWER = "POUT";
        public const string CMD_OUTPUTAOMPERCENTAGE = "RL";
        public const string CMD_SHUTTEROPEN = "S";
        public const string CMD_LASER_ON = "START";
        public const string CMD_LASER_OFF = "STOP";
        public const string CMD_STATE = "STATE";
        public const string CMD_PM = "PM";
        public const string CMD_HELP = "HELP";
        public const string CMD_SEEDER_DIODE = "SH";
        public const string CMD_AUTOIP_ON = "AUTOIP";
        public const string CMD_DHCP_ENABLE = "DHCP";
        public const string CMD_DNS_ADDRESS = "DNS";
        public const string CMD_MAC_ADDRESS = "MAC";
        public const string CMD_SUBNET = "SUBNET";
        public const string CMD_GATEWAY = "GATEWAY";
        public const string CMD_IPADDRESS = "IP";
        public const string CMD_AUTOIPMAX = "IPMAX";
        public const string CMD_AUTOIPMIN = "IPMIN";
        public const string CMD_LASTIP = "LASTIP";
        public const string CMD_HOSTNAME = "HOSTNAME";
        public const string CMD_SESSIONS = "SESSIONS";
        public const string CMD_FV = "FV";
        public const string CMD_HSV = "HSV";
        public const string CMD_HSN = "HSN";
        public const string CMD_LM = "LM";
        public const string CMD_EP = "EP";
        public const string CMD_TIME = "TIME";
        public const string CMD_TIMEZONE = "TIMEZONE";
        public const string CMD_PROMPT = "PROMPT";
        public const string CMD_LOCKOUT = "LOCKOUT";

        public const string CMD_TATT = "TATT";
        public const string CMD_RL = "RL";
        public const string CMD_PATTSET = "PATTSET";


        /// <summary>
        /// Diodes are numbered 1 to 3 on the device; this bounds the index checks and sizes the
        /// DiodeOperatingHours cache, where diode n sits at index n-1.
        /// </summary>
        const int MAX_DIODE_NUMBER = 3;

        /// <summary>
        /// Compares the parsed reply with 1, so a failed or unparsable query (-100) reads as false.
        /// </summary>
        public bool IsAutoIpOn()
        {
            return GetMonitorData(CMD_AUTOIP_ON) == 1;
        }
        public bool IsDhcpEnabled()
        {
            return GetMonitorData(CMD_DHCP_ENABLE) == 1;
        }
        /// <summary>
        /// Returns the reply text with the echo trimmed, or an empty string on failure or in
        /// simulation.
        /// </summary>
        public string GetDnsAddress()
        {
            return GetMonitorDataString(CMD_DNS_ADDRESS);
        }
        public string GetMacAddress()
        {
            return GetMonitorDataString(CMD_MAC_ADDRESS);
        }
        public string GetSubnet()
        {
            return GetMonitorDataString(CMD_SUBNET);
        }
        public string GetGateway()
        {
            return GetMonitorDataString(CMD_GATEWAY);
        }
        public string GetIpAddress()
        {
            return GetMonitorDataString(CMD_IPADDRESS);
        }
        public string GetAutoIpMax()
        {
            return GetMonitorDataString(CMD_AUTOIPMAX);
        }
        public string GetAutoIpMin()
        {
            return GetMonitorDataString(CMD_AUTOIPMIN);
        }
        public string GetLastUsedIp()
        {
            return GetMonitorDataString(CMD_LASTIP);
        }
        public string GetHostName()
        {
            return GetMonitorDataString(CMD_HOSTNAME);
        }
        public string GetFpgaVersion()
        {
            return GetMonitorDataString(CMD_FV);
        }
        public string GetHeadSerialNo()
        {
            return GetMonitorDataString(CMD_HSN);
        }
        public string GetLaserModelInfo()
        {
            return GetMonitorDataString(CMD_LM);
        }
        /// <summary>
        /// The int cast keeps -100 when the query fails.
        /// </summary>
        public int GetEnhancedProtocolStatus()
        {
            return (int)GetMonitorData(CMD_EP);
        }

        public bool IsExternalModulationModeOn()
        {
            return GetMonitorData("EM") == 1;
        }
        /// <summary>
        /// The bool overload sends "EM=1" or "EM=0".
        /// </summary>
        public string SetExternalModulationModeOn(bool bOn)
        {
            return SendCMD("EM", bOn);
        }
        public string GetSystemWarning()
        {
            return GetMonitorDataString("W");
        }
        public string GetSystemFault()
        {
            return GetMonitorDataString(CMD_SYSTEMFAULT);
        }
        /// <summary>
        /// D3 pads the code to three digits, so code 7 becomes the query "?FNAME=007".
        /// </summary>
        public string GetSystemFaultDescription(int iCode)
        {
            return GetMonitorDataString(string.Format("{0}={1:D3}", CMD_SYSTEMFAULT_DESC, iCode));
        }
        /// <summary>
        /// Sends "FACK=1" and returns the raw reply line, or null if nothing was sent.
        /// </summary>
        public string ResetSystemFault()
        {
            return SendCMD("FACK", 1);
        }
        public string ClearSystemFaultHistory()
        {
            // Sent bare as "FHC", with no "?" and no value.
            return SendCMD("FHC");
        }
        public string GetHelp()
        {
            return GetMonitorDataString(CMD_HELP);
        }

        /// <summary>
        /// Like the other bool setters, sends "=1" for true and "=0" for false.
        /// </summary>
        public string SetAutoIpOn(bool bOn)
        {
            return SendCMD(CMD_AUTOIP_ON, bOn);
        }
        public string SetDhcpEnable(bool bEnable)
        {
            return SendCMD(CMD_DHCP_ENABLE, bEnable);
        }
        public string SetDnsAddress(string strAddress)
        {
            return SendCMD(CMD_DNS_ADDRESS, strAddress);
        }
        public string SetSubnet(string strAddress)
        {
            return SendCMD(CMD_SUBNET, strAddress);
        }
        public string SetGateway(string strAddress)
        {
            return SendCMD(CMD_GATEWAY, strAddress);
        }
        public string SetIpAddress(string strAddress)
        {
            return SendCMD(CMD_IPADDRESS, strAddress);
        }
        public string SetAutoIpMax(string strAddress)
        {
            return SendCMD(CMD_AUTOIPMAX, strAddress);
        }
        public string SetAutoIpMin(string strAddress)
        {
            return SendCMD(CMD_AUTOIPMIN, strAddress);
        }
        public string SetHostName(string strName)
        {
            return SendCMD(CMD_HOSTNAME, strName);
        }
        public string GetAllActiveConnectionToLaser()
        {
            return GetMonitorDataString(CMD_SESSIONS);
        }
        public string GetFirmwareVersion()
        {
            return GetMonitorDataString(CMD_HSV);
        }

        public string SetEnhancedProtocolStatus(int iOption) // 0=off/not configured, 1=regular, 2=force with query responses only,   3-active, 4=active w/o acks
        {
            return SendCMD(CMD_EP, iOption); // The EP setting persists over power cycles, but remains active only for current session.
        }
        public string GetTimeOnLaser()
        {
            return GetMonitorDataString(CMD_TIME);
        }
        public string GetLaserTimeZone()
        {
            return GetMonitorDataString(CMD_TIMEZONE);
        }
        public string SetLaserTimeZone(string strTimeZone)
        {
            return SendCMD(CMD_TIMEZONE, strTimeZone);
        }
        public string SetHidePrompt(bool bHide)
        {
            return SendCMD(CMD_PROMPT, bHide);
        }
        public bool IsLockedOut()
        {
            return GetMonitorData(CMD_LOCKOUT) == 1;
        }
        public string SetLockOutOn(bool bOn)
        {
            return SendCMD(CMD_LOCKOUT, bOn);
        }
        public int GetHeartBeatTimeout()
        {
            return (int)GetMonitorData(CMD_HEARTBEAT);
        }
        public string ClearSystemWarningHistory()
        {
            return SendCMD("WHC");
        }
        /// <summary>
        /// Same three-digit padding as the fault description: code 12 becomes "?WNAME=012".
        /// </summary>
        public string GetSystemWarningDescription(int iCode)
        {
            return GetMonitorDataString(string.Format("WNAME={0:D3}", iCode));
        }
        /// <summary>
        /// Only sensors 1 and 2 exist; any other number logs an error and returns -100 without
        /// touching the port. Sensor 2 is queried as "?BT2".
        /// </summary>
        public double GetHousingTemp(int iTempNo)
        {
            if (iTempNo != 1 && iTempNo != 2)
            {
                Log.FuncE("존재하지 않는 번호입니다.", "GetHousingTemp");
                return -100;
            }
            return GetMonitorData(string.Format("BT{0}", iTempNo));
        }
        public double GetAmplifierDewPoint()
        {
            return GetMonitorData("H1DP");
        }
        public double GetAmplifierHumidity()
        {
            return GetMonitorData("H1H");
        }
        public double GetAmplifierTemperature()
        {
            return GetMonitorData("H1T");
        }

        public double GetHarmonicDewPoint()
        {
            return GetMonitorData("H2DP");
        }
        public double GetHarmonicHumidity()
        {
            return GetMonitorData("H2H");
        }
        public double GetHarmonicTemperature()
        {
            return GetMonitorData("H2T");
        }
        public double GetAmbientDewPoint()
        {
            return GetMonitorData("H3DP");
        }
        public double GetAmbientHumidity()
        {
            return GetMonitorData("H3H");
        }
        public double GetAmbientTemperature()
        {
            return GetMonitorData("H3T");
        }
        /// <summary>
        /// A failed query yields -100 after the cast.
        /// </summary>
        public int GetBurstNumber()
        {
            return (int)GetMonitorData("BURST");
        }
        public string SetBurstNumber(int iNo)
        {
            return SendCMD("BURST", iNo);
        }
        public int GetBurstMaxNumber()
        {
            return (int)GetMonitorData("BURSTMAX");
        }
        /// <summary>
        /// Valid numbers are 1 through MAX_DIODE_NUMBER, and diode 2 is queried as "?D2C".
        /// Out-of-range numbers log an error and return -100 without a query.
        /// </summary>
        public double GetActualDiodeCurrent(int iDiodeNo)
        {
            if (iDiodeNo < 1 || iDiodeNo > MAX_DIODE_NUMBER)
            {
                Log.FuncE("존재하지 않는 번호입니다.", "GetActualDiodeCurrent");
                return -100;
            }

            return GetMonitorData(string.Format("D{0}C", iDiodeNo));
        }
        public double GetAttenuatorPower()
        {
            return GetMonitorData("PATT");
        }
        public double GetClosedLoopAttenuatorSetPower()
        {
            return GetMonitorData(CMD_PATTSET);
        }
        /// <summary>
        /// Success only means a reply line came back (non-null). The power is sent with three
        /// decimals, so 1.5 becomes "PATTSET=1.500".
        /// </summary>
        public bool SetClosedLoopAttenuatorPower(double dPower)
        {
            return SendCMD(CMD_PATTSET, dPower) != null;
        }
        public bool IsPowerRegulationEnabled()
        {
            return GetMonitorData("PRENABLE") == 1;
        }
        /// <summary>
        /// In simulation the value goes into LaserPower, which GetOutputAomPercentage returns.
        /// Otherwise "RL=" is sent with three decimals, and the result is true whenever any reply
        /// line arrives.
        /// </summary>
        public bool SetOutputAomPercentage(double dVal)
        {
            if (IsSimul)
            {
                LaserPower = dVal;
                return true;
            }

            return SendCMD(CMD_RL, dVal) != null;
        }
        /// <summary>
        /// In simulation the value is stored in AttenuatorTransmission, which
        /// GetAttenuatorTransmission returns until the next UpdateMonitoringValue.
        /// </summary>
        public bool SetTransmission(double dVal)
        {
            if (IsSimul)
            {
                AttenuatorTransmission = dVal;
                return true;
            }

            return SendCMD(CMD_TATT, dVal) != null;
        }
        /// <summary>
        /// Queries the device live, unlike GetAttenuatorTransmission, which returns the value
        /// cached by UpdateMonitoringValue.
        /// </summary>
        public double GetTransmission()
        {
            return GetMonitorData(CMD_TATT);
        }
        public int GetPulseMode() // 0 : CW, 1 : Pulsed
        {
            return (int)GetMonitorData(CMD_PM);
        }
        public string SetPulseMode(int iMode)
        {
            return SendCMD(CMD_PM, iMode);
        }
        public double GetRepRate()
        {
            return GetMonitorData("RR");
        }
        public double GetMasterRepRate()
        {
            return GetMonitorData("RRAMP");
        }
        public double GetMasterRepRateSetValue()
        {
            return GetMonitorData("RRAMPSET");
        }
        /// <summary>
        /// The double overload formats with the invariant culture and three decimals.
        /// </summary>
        public string SetMasterRepRate(double dVal)
        {
            return SendCMD("RRAMPSET", dVal);
        }
        public double GetMaxEffectiveRepRate()
        {
            return GetMonitorData("RREFFMAX");
        }
        /// <summary>
        /// Read as a double and truncated to int; failure gives -100.
        /// </summary>
        public int GetRepRateDivider()
        {
            return (int)GetMonitorData("RRD");
        }
        public string SetRepRateDivider(int iPulse)
        {
            return SendCMD("RRD", iPulse);
        }
        public double GetRepRateMax()
        {
            return GetMonitorData("RRMAX");
        }
        public double GetRepRateMin()
        {
            return GetMonitorData("RRMIN");
        }
        public double GetShgTemperature()
        {
            return GetMonitorData("SHGT");
        }
        public double GetShgTemperatureSetValue()
        {
            return GetMonitorData("SHGTSET");
        }
        public double GetThgTemperature()
        {
            return GetMonitorData("THGT");
        }
        public double GetThgTemperatureSetValue()
        {
            return GetMonitorData("THGTSET");
        }
        public bool IsExternalShutterModeOn()
        {
            return GetMonitorData("SMOD") == 1;
        }
        /// <summary>
        /// Sends "SMOD=1" or "SMOD=0" and reports whether any reply line arrived.
        /// </summary>
        public bool SetExternalShutterModeOn(bool bOn)
        {
            return SendCMD("SMOD", bOn) != null;
        }
        public double GetWaterFlow()
        {
            return GetMonitorData("WF");
        }
        public double GetWaterTemperature()
        {
            return GetMonitorData("WT");
        }
        public string GetSystemFaultList()
        {
            return GetMonitorDataString("FAULTS");
        }
        public string GetSystemFaultHistory()
        {
            return GetMonitorDataString("FH");
        }
        public string GetSystemWarningHistory()
        {
            return GetMonitorDataString("WH");
        }
        public bool SetPowerRegulationEnable(bool bOn)
        {
            return SendCMD("PRENABLE", bOn) != null;
        }
        /// <summary>
        /// Servo status codes are passed through as parsed integers; -100 means the query failed.
        /// </summary>
        public int GetShgTemperatureServoStatus()
        {
            return (int)GetMonitorData("SHGS");
        }
        public int GetThgTemperatureServoStatus()
        {
            return (int)GetMonitorData("THGS");
        }
        /// <summary>
        /// Assigned by DoActivate with an "as" cast, so it holds null if a config of another type
        /// is passed.
        /// </summary>
        public LaserHyperRapidConfig Config { get; set; }
        /// <summary>
        /// Cache filled by UpdateMonitoringValue; all entries are 0 until the first successful
        /// poll, and GetDiodeOperatingHours reads from here.
        /// </summary>
        private double[] DiodeOperatingHours = new double[MAX_DIODE_NUMBER];
        const int MAX_RECV_BUFF_SIZE = 50;
        /// <summary>
        /// Identifies which laser this instance drives; it is only returned by GetLaserNo.
        /// </summary>
        int _LaserNo = 0;
        /// <summary>
        /// Starts in the READY state with no failures counted, so GetAlarms reports the power-off
        /// alarm until CheckAlarm sees the ON state.
        /// </summary>
        public LaserDeviceHyperRapid(string deviceId, int laserNo) : base(deviceId)
        {
            _FailCount = 0;
            _LaserState = (int)_tagLaserState.LASER_STATE_READY;
            _LaserNo = laserNo;
        }
        int _FailCount = 0;
        /// <summary>
        /// Updated only by CheckAlarm and read only by GetAlarms; ActivateDevice also sets it to ON
        /// in simulation when the port is already open.
        /// </summary>
        int _LaserState = (int)_tagLaserState.LASER_STATE_READY;
        /// <summary>
        /// In simulation, the fields below stand for the device's internal state: setters write
        /// them and getters return them. Otherwise UpdateMonitoringValue fills them.
        /// </summary>
        bool IsShutterOpen = false;
        double LaserPower = 0;
        double HeadOperatingHours = 0;
        double ModuleOperatingHours = 0;
        double SeederOperatingHours = 0;
        double SeederDiode = 0;
        double AttenuatorTransmission = 0;
        bool IsKeySwitch = false;
        bool IsLaserPowerOn = false;

        /// <summary>
        /// Stores the config before activating, because ActivateDevice reads Config.ConnConfig to
        /// open the port.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            Config = config as LaserHyperRapidConfig;

            return ActivateDevice();
        }
        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        /// <summary>
        /// If the port is already open, returns 0 without running Init again; in simulation it also
        /// marks the laser ON so that GetAlarms stays empty. Otherwise a nonzero result from Open
        /// is passed back unchanged, and Init runs only after a successful open.
        /// </summary>
        public int ActivateDevice()
        {
            if (IsPortOpen())
            {
                if (IsSimul)
                    _LaserState = (int)_tagLaserState.LASER_STATE_ON;

                return 0;
            }

            int res = Open(Config.ConnConfig as SerialConnConfig);
            if (res != 0)
                return res;

            return Init();
        }

        /// <summary>
        /// Clears the power flag before closing so that IsLaserOn reports false once the port is
        /// gone.
        /// </summary>
        public int DeactivateDevice()
        {
            IsLaserPowerOn = false;
            return Close();
        }

        /// <summary>
        /// The single alarm code GetAlarms can report.
        /// </summary>
        public const int _SEQ_M1_LASER_POWER_OFF_ALARM = 15801;                 // 1번 레이저 전원 끊김.
        /// <summary>
        /// Seeds LaserPower with the device's current AOM percentage, or with -100 if the query
        /// fails. The result is always 0, so a failed read does not fail activation.
        /// </summary>
        private int Init()
        {
            LaserPower = GetOutputAomPercentage();

            return 0;
        }

        /// <summary>
        /// Returns false without any port traffic when the device is not activated. The power flag
        /// is set from a live STATE query before the simulation check, so it is refreshed in both
        /// modes.
        /// </summary>
        public bool UpdateMonitoringValue()
        {
            if (!CanCallLaserFunction())
                return false;

            if (GetLaserState() == (int)_tagLaserState.LASER_STATE_ON)
                IsLaserPowerOn = true;
            else
                IsLaserPowerOn = false;

            if (IsSimul)
            {
                IsKeySwitch = true;
                return true;
            }

            // Each read below is a separate round trip, and any that fails stores -100 in its
            // field.
            IsKeySwitch = (GetMonitorData("K") == 1);
            AttenuatorTransmission = GetMonitorData(CMD_TATT);

            HeadOperatingHours = GetMonitorData(CMD_HEAD_OPERATINGHOURS);
            ModuleOperatingHours = GetMonitorData(CMD_MODULE_OPERATINGHOURS);
            SeederOperatingHours = GetMonitorData(CMD_SEEDER_OPERATINGHOURS);

            SeederDiode = GetMonitorData(CMD_SEEDER_DIODE);
            // Builds the queries "?D1H", "?D2H" and "?D3H" and stores their results at indexes 0
            // to 2.
            for (int i = 0; i < MAX_DIODE_NUMBER; i++)
            {
                DiodeOperatingHours[i] = GetMonitorData(string.Format("{0}{1}H", CMD_DIODE_OPERATINGHOURS, i + 1));
            }
            return true;
        }

        /// <summary>
        /// In simulation, returns an empty string before sending anything. The logged command
        /// includes the "?" prefix. A null reply means nothing was sent or received, and an empty
        /// reply is logged separately; both yield an empty string.
        /// </summary>
        private string GetMonitorDataString(string strCMD)
        {
            if (IsSimul)
                return string.Empty;

            strCMD = "?" + strCMD;
            string res = SendCMD(strCMD);
            if (res == null)
            {
                Log.E(strCMD + " 명령 실행에 실패했습니다.", "GetMonitorDataString");
                return string.Empty;
            }
            else if (string.IsNullOrEmpty(res))
            {
                Log.FuncE(strCMD + "명령 실행에 대한 응답에 오류가 있습니다.", "GetMonitorDataString");
                return string.Empty;
            }
            // Removes the echoed query when the reply repeats it: "?POUT 12.3\r" becomes "12.3"
            // after this step and the trim below.
            if (res.Contains(strCMD))
            {
                res = res.Replace(strCMD, "");
                res = res.Trim(' ');
            }
            res = res.Trim(new[] { '\t', '\n', '\r', ' ' });

            return res;
        }
        /// <summary>
        /// Returns -100 both for an empty reply and for text that does not parse. Parsing uses the
        /// invariant culture with thousands separators allowed, so "1,234.5" gives 1234.5.
        /// </summary>
        private double GetMonitorData(string strSend)
        {
            string sRes = GetMonitorDataString(strSend);
            if (string.IsNullOrEmpty(sRes))
                return -100;

            double res;
            if (double.TryParse(sRes, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res))
            {
                return res;
            }
            return -100;
        }

        private string GetData()
        {
            if (_FailCount > 5)
            {
                Deactivate();
                Log.E("Fail count is bigger than 5", "GetData");
                return string.Empty;
            }

            byte[] bufUart = new byte[MAX_RECV_BUFF_SIZE];
            int count = Read(bufUart);
            string strReceived;
            if (0 < count && count < MAX_RECV_BUFF_SIZE)
            {
                bufUart[count] = 0x00;
                strReceived = System.Text.Encoding.Default.GetString(bufUart);
                _FailCount = 0;
            }
            else
            {
                _FailCount++;
                return string.Empty;
            }

            int iIndex = strReceived.IndexOf("?");
            string strVal = strReceived.Substring(iIndex);
            strVal = strVal.Replace("HyperNX>", "");
            strVal = strVal.Trim(new[] { '\t', '\n', '\r', ' ' });

            return strVal;
        }

        private string SendCMD(string strCMD, string strVal)
        {
            return SendCMD(string.Format("{0}={1}", strCMD, strVal));
        }
        /// <summary>
        /// True maps to 1 and false to 0, so SetLaserOn-style toggles send "NAME=1" or "NAME=0".
        /// </summary>
        private string SendCMD(string strCMD, bool bVal)
        {
            return SendCMD(strCMD, bVal ? 1 : 0);
        }
        private string SendCMD(string strCMD, int iVal)
        {
            return SendCMD(string.Format("{0}={1}", strCMD, iVal));
        }
        /// <summary>
        /// Used by every setter that takes a double, including SetPM, which therefore sends
        /// "PM=1.000" for 1.
        /// </summary>
        private string SendCMD(string strCMD, double dVal)
        {
            // Always sends three decimals with a dot, e.g. 12.5 becomes "RL=12.500", whatever the
            // current culture.
            return SendCMD(string.Format(CultureInfo.InvariantCulture, "{0}={1:0.000}", strCMD, dVal));
        }
        /// <summary>
        /// Returns null without writing when the device is not activated, the port is closed, or
        /// the command is empty. Otherwise it appends CR LF, matching the NewLine in the default
        /// serial config, and returns whatever line WriteAndReadLine gives back.
        /// </summary>
        private string SendCMD(string strCMD)
        {
            if (!CanCallLaserFunction())
                return null;
            if (IsPortOpen() == false)
                return null;

            if (strCMD.Length == 0)
                return null;

            strCMD = strCMD + "\r\n";
            return WriteAndReadLine(strCMD);
        }

        /// <summary>
        /// Reads the cache filled by UpdateMonitoringValue, not the device. Simulation returns 0
        /// before the range check, so invalid numbers are only rejected on real hardware.
        /// </summary>
        public double GetDiodeOperatingHours(int iDiodeNo)
        {
            if (IsSimul)
                return 0;

            if (iDiodeNo < 1 || iDiodeNo > MAX_DIODE_NUMBER)
            {
                Log.FuncE("존재하지 않는 번호입니다.", "GetDiodeOperatingHours");
                return -100;
            }

            return DiodeOperatingHours[iDiodeNo - 1];
        }
        /// <summary>
        /// Returns the key-switch value cached by the last UpdateMonitoringValue; simulation sets
        /// it to true there.
        /// </summary>
        public bool GetSwitchOnState()
        {
            return IsKeySwitch;
        }
        public bool IsLaserOn()
        {
            return IsLaserPowerOn;
        }
        /// <summary>
        /// In simulation, returns an empty string and sends nothing; otherwise sends
        /// "HB=&lt;seconds&gt;".
        /// </summary>
        public string SetHeartBeatTimeout(int iSecs) // 0 to disable
        {
            if (IsSimul)
                return string.Empty;

            return SendCMD(CMD_HEARTBEAT, iSecs);
        }
        /// <summary>
        /// These getters return values cached by UpdateMonitoringValue and make no port traffic.
        /// </summary>
        public double GetHeadOperatingHours()
        {
            return HeadOperatingHours;
        }
        public double GetModuleOperatingHours()
        {
            return ModuleOperatingHours;
        }
        public double GetSeederOperatingHours()
        {
            return SeederOperatingHours;
        }
        public double GetSeederDiode()
        {
            return SeederDiode;
        }
        public bool IsKeySwitchOn()
        {
            return IsKeySwitch;
        }
        public double GetAttenuatorTransmission()
        {
            return AttenuatorTransmission;
        }
        public string ClearSystemFault()
        {
            return SendCMD("FACK", 1);
        }
        /// <summary>
        /// Simulation returns 0; on hardware a failed query gives -100.
        /// </summary>
        public double GetPM()
        {
            if (IsSimul)
                return 0;

            return GetMonitorData(CMD_PM);
        }
        public string SetPM(double dVal)
        {
            if (IsSimul)
                return string.Empty;

            return SendCMD(CMD_PM, dVal);
        }
        /// <summary>
        /// Simulation always reports 5, whatever power was set.
        /// </summary>
        public double GetOutputPower()
        {
            if (IsSimul)
                return 5;

            return GetMonitorData(CMD_OUTPUTPOWER);
        }
        /// <summary>
        /// Simulation echoes the last value given to SetOutputAomPercentage, or the value cached by
        /// Init.
        /// </summary>
        public double GetOutputAomPercentage()
        {
            if (IsSimul)
                return LaserPower;

            return GetMonitorData(CMD_RL);
        }
        public bool IsInternalShutterOpened()
        {
            if (IsSimul)
                return IsShutterOpen;

            return (GetMonitorData(CMD_SHUTTEROPEN) == 1);
        }
        public bool SetInternalShutterOpen(bool bOpen)
        {
            if (IsSimul)
            {
                IsShutterOpen = bOpen;
                return true;
            }

            return SendCMD(CMD_SHUTTEROPEN, bOpen) != null;
        }
        /// <summary>
        /// On hardware, sends the bare START or STOP command with no value. Success only means a
        /// reply line arrived.
        /// </summary>
        public bool SetLaserOn(bool bOn)
        {
            if (IsSimul)
            {
                IsLaserPowerOn = bOn;
                return true;
            }

            return SendCMD(bOn ? CMD_LASER_ON : CMD_LASER_OFF) != null;
        }
        /// <summary>
        /// Simulation always reports ON. A failed query gives -100, which matches none of the state
        /// values.
        /// </summary>
        public int GetLaserState()
        {
            if (IsSimul)
                return (int)_tagLaserState.LASER_STATE_ON;

            return (int)GetMonitorData(CMD_STATE);
        }
        /// <summary>
        /// Must run before GetAlarms to bring its answer up to date, since GetAlarms only reads the
        /// cached state.
        /// </summary>
        public void CheckAlarm()
        {
            _LaserState = GetLaserState();
        }
        /// <summary>
        /// Reports the power-off alarm when the device is not activated, or when the last state
        /// seen by CheckAlarm was not ON. This includes BOOT, READY, FAULT and a failed query
        /// (-100). Otherwise it returns an empty list.
        /// </summary>
        public List<int> GetAlarms()
        {
            if (!CanCallLaserFunction())
                return new List<int>() { _SEQ_M1_LASER_POWER_OFF_ALARM };
            if (_LaserState != (int)_tagLaserState.LASER_STATE_ON)
                return new List<int>() { _SEQ_M1_LASER_POWER_OFF_ALARM };

            return new List<int>();
        }


        public int GetLaserNo()
        {
            return _LaserNo;
        }

        /// <summary>
        /// Commands are allowed if either this device is activated or the shared flag
        /// IsActivated_InAllLaserDevice is set.
        /// </summary>
        private bool CanCallLaserFunction()
        {
            if (IsActivated_InAllLaserDevice == false && IsActivated == false)
                return false;

            return true;
        }

        public int LaserOn()
        {
            return (int)_tagLaserState.LASER_STATE_ON;
        }
        public int LaserOff()
        {
            return (int)_tagLaserState.LASER_STATE_ON;
        }

        public int PilotLaserOn()
        {
            return (int)_tagLaserState.LASER_STATE_ON;
        }
        public int PilotLaserOff()
        {
            return (int)_tagLaserState.LASER_STATE_ON;
        }
        /// <summary>
        /// When set, lets commands through even while this device's own IsActivated is false.
        /// </summary>
        public bool IsActivated_InAllLaserDevice = false;

        public bool GetPilotLaserStatus()
        {
            return true;
        }
        public bool GetLaserReady()
        {
            return true;
        }
        public bool GetPilotLaserSetBitStatus()
        {
            return true;
        }

        public bool GetConnected()
        {
            return true;
        }

        public int SetData(int nTarget, int value)
        {
            return (int)_tagLaserState.LASER_STATE_ON;
        }

        public int ResetLaser()
        {
            return 0;
        }

        /// <summary>
        /// Reflects only whether the serial port is open; it sends no query.
        /// </summary>
        public bool GetInitCommunication()
        {
            return IsPortOpen();
        }
        /// <summary>
        /// Each call sends a live STATE query; in simulation it is always true.
        /// </summary>
        public bool GetEmissionStatus()
        {
            return GetLaserState() == (int)_tagLaserState.LASER_STATE_ON;
        }
        /// <summary>
        /// True only when STATE parses to 2; a failed query (-100) reads as no error.
        /// </summary>
        public bool GetLaserError()
        {
            return GetLaserState() == (int)_tagLaserState.LASER_STATE_FAULT;
        }
        public bool GetStartLaserSetBitStatus()
        {
            return true;
        }
        public bool GetLaserStartSetBitStatus()
        {
            return true;
        }
        public bool GetLaserResetSetBitStatus()
        {
            return true;
        }
        /// <summary>"?W" answers "0" or nothing while no warning stands.</summary>
        public bool GetWarningStatus()
        {
            string warning = GetSystemWarning();
            return !string.IsNullOrEmpty(warning) && warning != "0";
        }
        public string GetControlMode()
        {
            return string.Empty;
        }
        public bool GetControlModeSetStatus()
        {
            return true;
        }
        public string GetPowerCenter()
        {
            return string.Empty;
        }
        public string GetPowerRing()
        {
            return string.Empty;
        }
        public bool GetEStop()
        {
            return false;
        }
    }
}
