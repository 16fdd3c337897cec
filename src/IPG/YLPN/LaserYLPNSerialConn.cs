namespace AuroraLaser.IPG.YLPN
{
    using Aurora.Api.Devices;
    using System;
    using System.Globalization;

    public class LaserYLPNSerialConn : SerialConn
    {
        /// <summary>
        /// Base
        /// </summary>
        public enum eReadCommand
        {
            DeviceID = 0x01,
            DeviceSN = 0x02,
            FWRevision = 0x03,
            Vendor = 0x63,
            DeviceStatus = 0x04,
            DeviceTemperature = 0x05,
            DigitalInterfaceStatus = 0x0A,
            ExtendedStatus = 0x0B,
            BRCounter = 0x0C,
            SessionBRCounter = 0x0D,
            NominalAveragePower = 0x0E,
            NominalPulseDuration = 0x0F,
            NominalPulseEnergy = 0x10,
            NominalPeakPower = 0x11,
            PRRRange = 0x12,
            HeadTemperature = 0x13,
            MainSupplyVoltage = 0x15,
            HouseKeepingVoltage24V = 0x16,
            OperatingMode = 0x17,
            InstalledOptions = 0x19,
            StartOperatingMode = 0x1B,
            OperatingPowerWatt = 0x22,
            OperatingPowerPercent = 0x22,
            OperatingPulseEnergy = 0x24,
            PRRMonitor = 0x26,
            AlarmCounters = 0x46,
            ModuleTemperatureRange = 0x3A,
            NominalFrequency = 0x3B,
            CriticalErrorCounter = 0x5F,
            CriticalErrorCode = 0x60,

            ReadPRR = 0x1D,
            ReadTheNumberOfAPDModes = 0x37,
            ReadAPDModeDescription = 0x38,
            ReadAPDModeIndex = 0x44,
            MaximumPrePump = 0x3F,
            PrePump = 0x41,
        }
        public enum eSetCommand
        {
            OperatingMode = 0x18,
            StartOperatingMode = 0x1A,
            ResetCriticalErrorAlarms = 0x61,
            SetPRR = 0x1C,
            LaserEmissionOn = 0x1E,
            LaserEmissionOff = 0x1F,
            OperatingPower = 0x20,
            GuideLaserOn = 0x28,
            GuideLaserOff = 0x29,
            EEON = 0x2A,  // Emission Enable ON(Red Laser is ON)
            EEOFF = 0x2B, // Emission Enable OFF(Red Laser is OFF)
            ResetAlarms = 0x32,
            SetAPDModeIndex = 0x45,
            SaveAPDModeIndex = 0x36,
            PrePump = 0x40,
        }
        #region Commands & Parameters - Read Command
        /*
        ReadCommand
        Read Device ID - 1 - Read Only - 20 - Byte String
        Read Device SN – 2 - Read Only - 20 - Byte String
        Read FW Revision - 3 - Read Only - 20 - Byte String
        Read Device Status - 4 - Read Only - Numerical
        Read Device Temperature - 5 - Read Only - Numerical - °C
        Read Digital Interface Status - 10 - Read Only - Numerical
        Read Extended Status - 11 - Read Only - Numerical
        Read BR Counter - 12 - Read Only - Numerical
        Read Session BR Counter - 13 - Read Only - Numerical
        Read Nominal Average Power - 14 - Read Only - Numerical - W
        Read Nominal Pulse Duration - 15 - Read Only - Numerical - ns
        Read Nominal Pulse Energy - 16 - Read Only - Numerical - uJ
        Read Nominal Peak Power - 17 - Read Only - Numerical - W
        Read Pulse Repetition Rate Range - 18 - Read Only - Numerical - kHz PRR Min; kHz PRR Max
        Read Head Temperature - 19 - Read Only - Numerical - °C
        Read Main Supply Voltage - 21 - Read Only - Numerical - V
        Read 24V Housekeeping Voltage - 22 - Read Only - Numerical - V
        Read Operating Mode - 23 - Read Only - Numerical
        Read Installed Options - 25 - Read Only - Numerical
        Read Start Operating Mode - 27 - Read Only - Numerical
        Read Operating Power (Watt) - 34 - Read Only - Numerical - W
        Read Pulse Energy - 36 - Read Only - Numerical - uJ
        Read PRR Monitor - 38 - Read Only - Numerical - kHz
        Read Alarm Counters - 70 - Read Only - Numerical
        Read Module Temperature Range - 58 - Read Only - Numerical - °C Min; °C Max
        Read Nominal Frequency - 59 - Read Only – Numerical - Hz
        Read Critical Error Counter - 95 - Read Only - Numerical
        Read Critical Error Code - 96 - Read Only - Numerical
        Read Pulse Repetition Rate - 29 - Read Only - Numerical - kHz
        Read The Number Of Available APD Modes -  55 - Read Only - Numerical
        Read APD Mode Description - 56 - Read Only - Numerical
        Read APD Mode Index - 68 - Read Only - Numerical
        Read Maximum Value Of The PrePump - 63 - Read Only - Numerical
        Read Actual Value Of The PrePump - 65 - Read Only - Numerical
        */
        public LaserYLPNSerialConn(string deviceid, bool isSimul) : base(deviceid, isSimul, null)
        {
            _IsSimul = isSimul;
        }
        /// <summary>
        /// In simulation no port is opened, so there is nothing to close.
        /// </summary>
        public void DisConnect()
        {
            if (_IsSimul)
                return;
            Close();
        }
        /// <summary>
        /// Reads any code from 0 to 0x60 and returns the value as float text. The string "-9000"
        /// marks both an out-of-range code and a failed read.
        /// </summary>
        public string GetData(int nTarget)
        {
            if (nTarget < 0 || nTarget > 0x60)
                return (-9000).ToString();

            float recvValue = 0;
            if (!SendNReceive((eReadCommand)nTarget, out recvValue))
                return (-9000).ToString();
            return recvValue.ToString();
        }

#endregion


        bool _IsSimul = false;
        int _Status = 0;
        double _OperatingPower = 0.0;
        double _RepetitionRate = 0.0;

        public bool IsEmissionReady { get; set; }
        public bool HasAlarm { get; set; }

        internal bool IsCommError => !IsConnected();

        public bool GetInitCommunication() { return false; }
        public bool GetEmissionStatus() { return false; }
        public bool GetLaserReady() { return false; }
        public bool GetLaserError() { return false; }
        public bool GetWariningStatus() { return false; }
        public bool GetPilotLaserStatus() { return false; }
        public string GetControlMode() { return ""; }
        public string GetPowerCenter() { return ""; }
        public string GetPowerRing() { return ""; }
        public bool GetStartLaserSetBitStatus() { return false; }
        public bool GetLaserStartSetBitStatus() { return false; }
        public bool GetPilotLaserSetBitStatus() { return false; }
        public bool GetLaserResetSetBitStatus() { return false; }
        public bool GetControlModeSetStatus() { return false; }

        /// <summary>
        /// Polls the device status word and maps its bits onto HasAlarm and IsEmissionReady. If the
        /// read fails, _Status is left at 0, so both flags become false.
        /// </summary>
        public void UpdateStatus()
        {
            if (_IsSimul || IsCommError)
                return;

            GetDeviceStatus(out _Status);
            // BitArray indexes bits from the least significant end. For example, status 0x41 sets
            // bit 0 (RackReflectionAlarm) and bit 6 (LaserEmissionReady), giving HasAlarm true and
            // IsEmissionReady true.
            var aBits = new System.Collections.BitArray(new int[] { _Status });
            // HasAlarm is true if any of status bits 0 to 5 is set. WaringExists (bit 7) and bits
            // 11 and 12 do not count as alarms here.
            this.HasAlarm = aBits[(int)eDeviceStatusBit.RackReflectionAlarm] |
                aBits[(int)eDeviceStatusBit.LaserModuleTemperatureAlarm] |
                aBits[(int)eDeviceStatusBit.LaserRemoteHeadTemperatureAlarm] |
                aBits[(int)eDeviceStatusBit.SystemAlarm] |
                aBits[(int)eDeviceStatusBit.MainSupply24VAlarm] |
                aBits[(int)eDeviceStatusBit.HKSupplyAlarm];
            this.IsEmissionReady = aBits[(int)eDeviceStatusBit.LaserEmissionReady];
        }

        /// <summary>
        /// Return codes shared by the public setters: 0 means done, or simulation mode. -17000 is
        /// returned when IsCommError is true, and -2000 when the write fails.
        /// </summary>
        public int SetEmissionEnable(bool isEnable)
        {
            if (_IsSimul)
                return 0;

            if (IsCommError)
                return -17000;

            // EEON and EEOFF switch emission enable, which is separate from the emission on and
            // off commands in SetEmission.
            eSetCommand cmd = isEnable ? eSetCommand.EEON : eSetCommand.EEOFF;
            if (!SendCommand(cmd))
                return -2000;

            return 0;
        }
        public int SetEmission(bool isOn)
        {
            if (_IsSimul)
                return 0;

            if (IsCommError)
                return -17000;

            eSetCommand cmd = isOn ? eSetCommand.LaserEmissionOn : eSetCommand.LaserEmissionOff;
            if (!SendCommand(cmd))
                return -2000;

            return 0;
        }

        /// <summary>
        /// In simulation the power is only stored, and GetPower and GetPowerInWatt return it
        /// unchanged.
        /// </summary>
        public int SetPower(double power)
        {
            if (_IsSimul)
            {
                _OperatingPower = power;
                return 0;
            }

            if (IsCommError)
                return -17000;
            // The double is narrowed to float and sent with one decimal, so 37.46 goes out as
            // "37.5".
            if (!SetOperatingPower((float)power))
                return -2000;
            return 0;
        }
        /// <summary>
        /// The getters return -1.0 on failure. Callers cannot tell a communication error from a
        /// failed read.
        /// </summary>
        public double GetPower()
        {
            if (_IsSimul)
            {
                return _OperatingPower;
            }

            if (IsCommError)
                return -1.0;

            float percent;
            if (GetOperatingPowerInPercent(out percent))
                return percent;
            return -1.0;
        }
        /// <summary>
        /// This getter tests IsCommError before the simulation flag, the reverse of the other
        /// getters.
        /// </summary>
        public double GetPowerInWatt()
        {
            if (IsCommError)
                return -1.0;

            if (_IsSimul)
                return _OperatingPower;
            float watt;
            if (GetOperatingPowerInWatt(out watt))
                return watt;
            return -1.0;
        }
        /// <summary>
        /// In simulation this always returns 0.0.
        /// </summary>
        public double GetPulseEnergy()
        {
            if (_IsSimul)
            {
                return 0.0;
            }

            if (IsCommError)
                return -1.0;

            float energy;
            if (GetOperatingPulseEnergy(out energy))
                return energy;
            return -1.0;
        }
        /// <summary>
        /// Calls the internal float overload. The rate is sent with one decimal, so 50 becomes
        /// "$28;50.0\r".
        /// </summary>
        public int SetPulseRepetitionRate(double repetitionRate)
        {
            if (_IsSimul)
            {
                _RepetitionRate = repetitionRate;
                return 0;
            }

            if (IsCommError)
            {
                return -17000;
            }
                
            if (!SetPulseRepetitionRate((float)repetitionRate))
                return -2000;

            return 0;
        }

        /// <summary>
        /// In simulation this returns 0.0, not the rate stored by SetPulseRepetitionRate.
        /// </summary>
        public double GetPulseRepetitionRate()
        {
            if (_IsSimul)
            {
                return 0.0;
            }
               
            if (IsCommError)
                return -1.0;

            float rate;
            if (GetPulseRepetitionRate(out rate))
                return rate;
            return -1.0;
        }
        /// <summary>
        /// Reads DeviceTemperature (code 5). The head temperature is read separately by
        /// GetHeadTemperature.
        /// </summary>
        public double GetTemperature()
        {
            if (_IsSimul)
            {
                return 0.0;
            }
               
            if (IsCommError)
                return -1.0;

            float temperature;
            if (GetDeviceTemperature(out temperature))
                return temperature;
            return -1.0;
        }

        public int ResetAlarm()
        {
            if (_IsSimul)
                return 0;

            if (IsCommError)
                return -17000;

            if (!SendCommand(eSetCommand.ResetAlarms))
                return -2000;

            return 0;
        }
        
        /// <summary>
        /// Read command that carries a parameter, for example "$70;4\r". The reply value must parse
        /// as a short. Any failure leaves retValue at 0 and returns false.
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, int parameter, out short retValue)
        {
            retValue = 0;

            var txString = GetCommand((int)cmd, parameter);
            var rxString = WriteAndReadLine(txString);

            if (string.IsNullOrEmpty(rxString))
                return false;

            string strResult;
            if (!ParseCommand(rxString, out strResult, cmd))
                return false;

            if (!short.TryParse(strResult, out retValue))
                return false;

            return true;
        }       

        private bool SendNReceive(eReadCommand cmd, int parameter, out string retValue)
        {
            var txString = GetCommand((int)eReadCommand.ReadAPDModeDescription, parameter);
            var rxString = WriteAndReadLine(txString);

            return ParseCommand(rxString, out retValue, eReadCommand.ReadAPDModeDescription);
        }
        /// <summary>
        /// Typed wrapper over the string read. It returns false, with 0, when the reply is missing,
        /// carries another code, or does not parse as a short.
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out short retValue)
        {
            retValue = 0;

            string strResult;
            if (!SendNReceive(cmd, out strResult))
                return false;

            if (!short.TryParse(strResult, out retValue))
                return false;

            return true;
        }
        /// <summary>
        /// Same rule as the short wrapper, but the reply is parsed as an int.
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out int retValue)
        {
            retValue = 0;

            string strResult;
            if (!SendNReceive(cmd, out strResult))
                return false;

            if (!int.TryParse(strResult, out retValue))
                return false;

            return true;
        }
        /// <summary>
        /// Same rule as the short wrapper, but the reply is parsed as a float. The text is parsed
        /// with the invariant number format, as the laser writes a dot decimal.
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out float retValue)
        {
            retValue = 0;

            string strResult;
            if (!SendNReceive(cmd, out strResult))
                return false;

            if (!float.TryParse(strResult, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out retValue))
                return false;

            return true;
        }
        /// <summary>
        /// Base read: sends "$&lt;code&gt;;\r" and waits for one line. An empty or null line
        /// returns false before parsing.
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out string returnStr)
        {
            returnStr = null;

            var txString = GetCommand((int)cmd);
            var rxString = WriteAndReadLine(txString);
            if (string.IsNullOrEmpty(rxString))
                return false;

            return ParseCommand(rxString, out returnStr, cmd);
        }
        /// <summary>
        /// Checks a reply against the command it answers. The reply must start with the decimal
        /// command code, followed by ';' and the value. For example, the reply "4;1234" to
        /// DeviceStatus (0x04) yields "1234". A reply with a non-numeric or different leading code
        /// is rejected, so a line answering some other command is not taken as this one's value.
        /// </summary>
        private bool ParseCommand(string receive, out string returnStr, eReadCommand cmdCode)
        {
            returnStr = null;
            if (string.IsNullOrEmpty( receive))
                return false;

            // Everything after the first ';' is returnStr, so a reply of several fields, such as
            // the PRR range's min;max, stays whole.
            var items = receive.Split(new[] { ';' }, 2);

            // 맨앞의 숫자가 command와 같지 않으면
            int compareCode = -1;
            if (!int.TryParse(items[0], out compareCode))
                return false;

            if (compareCode != (int)cmdCode)
                return false;

            // A reply made of the code alone counts as success but leaves returnStr null. The
            // typed wrappers then fail on TryParse(null) and report false.
            if (items.Length < 2)
                return true;
            returnStr = items[1];
            return true;
        }

        /// <summary>
        /// Set commands are only written. No reply is read, so true means the write succeeded, not
        /// that the laser accepted the command.
        /// </summary>
        private bool SendCommand(eSetCommand cmdCode)
        {
            return Write(GetCommand((int)cmdCode));
        }
        /// <summary>
        /// The short value widens to int, so it is framed the same way as the int overload.
        /// </summary>
        private bool SendCommand(eSetCommand cmdCode, short value)
        {
            return Write(GetCommand((int)cmdCode, value));
        }
        private bool SendCommand(eSetCommand cmdCode, int value)
        {
            return Write(GetCommand((int)cmdCode, value));
        }
        /// <summary>
        /// The float is sent with one decimal unless digitsAfterPoint says otherwise.
        /// </summary>
        public bool SendCommand(eSetCommand cmdCode, float value, int digitsAfterPoint = 1)
        {
            return Write(GetCommand((int)cmdCode, value, digitsAfterPoint));
        }

        /// <summary>
        /// Command frame: '$', the command code in decimal, ';', then carriage return. For example,
        /// LaserEmissionOn (0x1E) becomes "$30;\r".
        /// </summary>
        private string GetCommand(int cmdCode)
        {
            return $"${cmdCode};\r";
        }
        /// <summary>
        /// The value is written after the ';' with a fixed number of decimals. With
        /// digitsAfterPoint 1, OperatingPower (0x20) at 55 becomes "$32;55.0\r". With 2 decimals,
        /// 12.34 is sent as "$32;12.34\r". Any other digit count uses the default float text.
        /// </summary>
        private string GetCommand(int cmdCode, float value, int digitsAfterPoint = 1)
        {
            if (digitsAfterPoint == 1)
                return FormattableString.Invariant($"${cmdCode};{value:0.0}\r");
            else if (digitsAfterPoint == 2)
                return FormattableString.Invariant($"${cmdCode};{value:0.00}\r");
            else
                return FormattableString.Invariant($"${cmdCode};{value}\r");
        }
        /// <summary>
        /// Integer parameter frame. For example, OperatingMode (0x18) with 5 becomes "$24;5\r".
        /// </summary>
        private string GetCommand(int cmdCode, int value)
        {
            return $"${cmdCode};{value}\r";
        }

        // 명령어 여기서부터 시작

        public enum eDeviceStatusBit
        {
            RackReflectionAlarm = 0,
            LaserModuleTemperatureAlarm ,
            LaserRemoteHeadTemperatureAlarm,
            SystemAlarm,
            MainSupply24VAlarm,
            HKSupplyAlarm,
            LaserEmissionReady,
            WaringExists,
            GuideLaserSafetyLimiterCircuit = 11,
            SafetyDischargeCircuit,
        }
        /// <summary>
        /// Selects which alarm counter to read. Values start at 1 and are sent as the command
        /// parameter, so Temperature becomes "$70;4\r".
        /// </summary>
        public enum eAlarmCounterType
        {
            MainSupply24V = 1,
            HouseKeepingSupply24V,
            System,
            Temperature,
            HeadTemperature,
        }
        /// <summary>
        /// Bit positions within the operating mode word read by GetOperatingMode and written by
        /// SetOperatingMode. Unlisted positions have no name here.
        /// </summary>
        public enum eOperatingModeBit
        {
            PowerControl = 0,
            AuxOFFControl = 2,
            GuideLaserControl = 3,
            EmissionModulationControl = 7,
            JumpPRRMode = 8,
            BitStream1Mode = 10,
            PRRControlledBySyncLine = 12,
            EmissionEnableControl = 13,
            APDModeControlled = 14,
            AutomaticLatch = 15,
            SweepPRRMode = 19,
            FollowPRRMode = 20,
            ManualPrePumpMode = 21,
            ManualResidual = 22,
            GuideLaserSafetyFunction = 25,
            DischargeCircuitSafetyFunction = 26,
        };

        /// <summary>
        /// Guide Laser ON/OFF
        /// </summary>
        /// <param name="bOn"></param>
        /// <returns></returns>
        internal bool SetGuideLaser(bool bOn)
        {
            eSetCommand cmd = bOn ? eSetCommand.GuideLaserOn : eSetCommand.GuideLaserOff;
            return SendCommand(cmd);
        }

        /// <summary>
        /// The function sets the operating mode of the laser.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        internal bool SetOperatingMode(int mode)
        {
            // The whole mode word is sent as one decimal integer, so each bit must be set at its
            // position in eOperatingModeBit before calling.
            return SendCommand(eSetCommand.OperatingMode, mode);
        }



        /// <summary>
        /// The function sets the start operating mode of the laser.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        internal bool SetStartOperatingMode(int mode)
        {
            return SendCommand(eSetCommand.StartOperatingMode, mode);
        }

        /// <summary>
        /// This function sets Operating Power (%) as a value of %.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool SetOperatingPower(float value)
        {
            return SendCommand(eSetCommand.OperatingPower, value);
        }

        /// <summary>
        /// Read the mode of operation of laser.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        internal bool GetOperatingMode(out int mode)
        {
            return SendNReceive(eReadCommand.OperatingMode, out mode);
        }

        /// <summary>
        /// Read the start operation mode of the laser.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        internal bool GetStartOperationMode(out int mode)
        {
            return SendNReceive(eReadCommand.StartOperatingMode, out mode);
        }

        /// <summary>
        /// Read installed options.
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        internal bool GetInstalledOptions(out int options)
        {
            return SendNReceive(eReadCommand.InstalledOptions, out options);
        }

        /// <summary>
        /// Read Operating Pulse Energy (uJ).
        /// </summary>
        /// <param name="energy"></param>
        /// <returns></returns>
        internal bool GetOperatingPulseEnergy(out float energy)
        {
            return SendNReceive(eReadCommand.OperatingPulseEnergy, out energy);
        }

        /// <summary>
        /// Read Operating Power (%): the laser reports watts only, so they are taken as a percent
        /// of the nominal average power, the unit SetOperatingPower sends.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetOperatingPowerInPercent(out float value)
        {
            float watt, nominal;
            value = 0;
            if (!GetOperatingPowerInWatt(out watt) || !GetNominalAveragePower(out nominal))
                return false;
            value = watt * 100 / nominal;
            return true;
        }

        /// <summary>
        /// Read Operating Power (W)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetOperatingPowerInWatt(out float value)
        {
            return SendNReceive(eReadCommand.OperatingPowerWatt, out value);
        }

        /// <summary>
        /// Set Pulse repetition rate (kHz)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool SetPulseRepetitionRate(float value)
        {
            return SendCommand(eSetCommand.SetPRR, value);
        }

        /// <summary>
        /// Read Pulse repetition rate (kHz)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetPulseRepetitionRate(out float value)
        {
            return SendNReceive(eReadCommand.ReadPRR, out value);
        }

        /// <summary>
        /// Read Pulse repetition rate range
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        internal bool GetPRRRange(out float min, out float max)
        {
            min = 0;
            max = 0;

            string strResult;
            if (!SendNReceive(eReadCommand.PRRRange, out strResult))
                return false;

            var items = strResult.Split(';');
            if (items.Length < 2)
                return false;

            if (!float.TryParse(items[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out min))
                return false;

            if (!float.TryParse(items[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out max))
                return false;

            return true;
        }

        /// <summary>
        /// Read PRR Monitor (kHz)
        /// </summary>
        /// <param name="prr"></param>
        /// <returns></returns>
        internal bool GetPRRMonitor(out float prr)
        {
            return SendNReceive(eReadCommand.PRRMonitor, out prr);
        }

        /// <summary>
        /// Read Nominal Pulse Duration
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        internal bool GetNominalPulseDuration(out float duration)
        {
            return SendNReceive(eReadCommand.NominalPulseDuration, out duration);
        }

        /// <summary>
        /// Read Nominal Average Power (W)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetNominalAveragePower(out float value)
        {
            return SendNReceive(eReadCommand.NominalAveragePower, out value);
        }

        /// <summary>
        /// Read Nominal Peak Power
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetNominalPeakPower(out float value)
        {
            return SendNReceive(eReadCommand.NominalPeakPower, out value);
        }

        /// <summary>
        /// Read Nominal Pulse Energy
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetNominalPulseEnergy(out float value)
        {
            return SendNReceive(eReadCommand.NominalPulseEnergy, out value);
        }

        /// <summary>
        /// Read DeviceTemperature.
        /// </summary>
        /// <param name="temperature"></param>
        /// <returns></returns>
        internal bool GetDeviceTemperature(out float temperature)
        {
            return SendNReceive(eReadCommand.DeviceTemperature, out temperature);
        }

        /// <summary>
        /// Read Head Temperature
        /// </summary>
        /// <param name="temperature"></param>
        /// <returns></returns>
        internal bool GetHeadTemperature(out float temperature)
        {
            return SendNReceive(eReadCommand.HeadTemperature, out temperature);
        }

        /// <summary>
        /// Read Module Temperature Range
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        internal bool GetModuleTemperatureRange(out float min, out float max)
        {
            min = 0;
            max = 0;

            string strResult;
            if (!SendNReceive(eReadCommand.ModuleTemperatureRange, out strResult))
                return false;

            var items = strResult.Split(';');
            if (items.Length < 2)
                return false;

            if (!float.TryParse(items[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out min))
                return false;

            if (!float.TryParse(items[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out max))
                return false;

            return true;
        }

        /// <summary>
        /// The Function Sets the index of the Actual APD-Mode.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal bool SetAPDModeIndex(short index)
        {
            // The index is sent as a short, so index 2 becomes "$69;2\r".
            return SendCommand(eSetCommand.SetAPDModeIndex, index);
        }

        /// <summary>
        /// The Function Saves the Actual APD-Mode Index As A Start APD-Mode.
        /// </summary>
        /// <returns></returns>
        internal bool SaveAPDModeIndex()
        {
            // Stores the current APD-mode index as the start mode. Call SetAPDModeIndex first so
            // that the intended index is the one saved.
            return SendCommand(eSetCommand.SaveAPDModeIndex);
        }

        /// <summary>
        /// The Function Reads The Number Of Available APD Modes.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetNumberOfAPDModes(out short value)
        {
            return SendNReceive(eReadCommand.ReadTheNumberOfAPDModes, out value);
        }

        /// <summary>
        /// The Function Reads The Description Of Available APD-Modes.
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        internal bool GetAPDModeDescription(out string desc, int apdModeIndex)
        {
            return SendNReceive(eReadCommand.ReadAPDModeDescription, apdModeIndex, out desc);
        }

        /// <summary>
        /// The Function Reads the Actual APD-Mode Index.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool GetCurrentAPDModeIndex(out short value)
        {
            return SendNReceive(eReadCommand.ReadAPDModeIndex, out value);
        }

        /// <summary>
        /// The Function Sets a Pre-Pump Level.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        internal bool SetPrePump(short level)
        {
            return SendCommand(eSetCommand.PrePump, level);
        }

        /// <summary>
        /// The Function Reads the Pre-Pump Level Set.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        internal bool GetPrePump(out short level)
        {
            return SendNReceive(eReadCommand.PrePump, out level);
        }

        /// <summary>
        /// Read Maximun Value Of The Pre-Pump LeveL.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        internal bool GetMaximumPrePump(out short level)
        {
            return SendNReceive(eReadCommand.MaximumPrePump, out level);
        }

        /// <summary>
        /// The Function Reads the Number of Burst Request Signals 
        /// Received From Laser User Interface.
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        internal bool GetBRCounter(out int counter)
        {
            return SendNReceive(eReadCommand.BRCounter, out counter);
        }

        /// <summary>
        /// The Function Reads the Number of Burst Request Signals
        /// Received From Laser User Interface Since the Last Restart.
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        internal bool GetSessionBRCounter(out int counter)
        {
            return SendNReceive(eReadCommand.SessionBRCounter, out counter);
        }

        /// <summary>
        /// Read The Main Supply Voltage.
        /// </summary>
        /// <param name="voltage"></param>
        /// <returns></returns>
        internal bool GetMainSupplyVoltage(out float voltage)
        {
            return SendNReceive(eReadCommand.MainSupplyVoltage, out voltage);
        }

        /// <summary>
        /// Read 24V Housekeeping Voltage.
        /// </summary>
        /// <param name="voltage"></param>
        /// <returns></returns>
        internal bool Get24VHousekeepingVoltage(out float voltage)
        {
            return SendNReceive(eReadCommand.HouseKeepingVoltage24V, out voltage);
        }

        /// <summary>
        /// Read Device ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal bool GetDeviceID(out string id)
        {
            return SendNReceive(eReadCommand.DeviceID, out id);
        }

        /// <summary>
        /// /// Read Device Serial Number.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        internal bool GetDeviceSN(out string serialNumber)
        {
            return SendNReceive(eReadCommand.DeviceSN, out serialNumber);
        }

        /// <summary>
        /// Read FW Revision
        /// </summary>
        /// <param name="revision"></param>
        /// <returns></returns>
        internal bool GetFWRevision(out string revision)
        {
            return SendNReceive(eReadCommand.FWRevision, out revision);
        }

        /// <summary>
        /// Read Vendor.
        /// </summary>
        /// <param name="vendor"></param>
        /// <returns></returns>
        internal bool GetVendor(out string vendor)
        {
            return SendNReceive(eReadCommand.Vendor, out vendor);
        }

        /// <summary>
        /// Read Device Status.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        internal bool GetDeviceStatus(out int status)
        {
            return SendNReceive(eReadCommand.DeviceStatus, out status);
        }

        /// <summary>
        /// Read Digital Interface Status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        internal bool GetDigitalInterfaceStatus(out int status)
        {
            return SendNReceive(eReadCommand.DigitalInterfaceStatus, out status);
        }

        /// <summary>
        /// Read Extended Status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        internal bool GetExtendedStatus(out int status)
        {
            return SendNReceive(eReadCommand.ExtendedStatus, out status);
        }

        /// <summary>
        /// Read Alarm Counters.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal bool GetAlarmCounters(eAlarmCounterType type, out short count)
        {
            // The counter type goes out as the parameter, and the reply value must fit in a short.
            return SendNReceive(eReadCommand.AlarmCounters, (int)type, out count);
        }

        /// <summary>
        /// Read Critical Error Counter
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        internal bool ReadCriticalErrorCounter(out short count)
        {
            return SendNReceive(eReadCommand.CriticalErrorCounter, out count);
        }
        /// <summary>
        /// Read Critical Error Code.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        internal bool ReadCriticalErrorCode(out int code)
        {
            return SendNReceive(eReadCommand.CriticalErrorCode, out code);
        }
        /// <summary>
        /// Reset Critical Error Alarm
        /// </summary>
        /// <param name="code"></param>
        internal bool ResetCriticalErrorAlarms(int code)
        {
            return SendCommand(eSetCommand.ResetCriticalErrorAlarms, code);
        }
    }
}
