/*
 * Controls a laser over an RS-232 link, or simulates one, and keeps the last known laser
 * parameters in an NL202Status cache. Setters in simulation write straight into that cache. In
 * hardware mode they send one command through SetLaserParam and leave the cache alone.
 * GetLaserParam sends a query, reads the reply, trims it by fixed character counts and parses it
 * into the matching cache field. The Get... accessors, GetTemperature, GetLastError and
 * CheckLaserParmeter therefore only see values as fresh as the last query. Every port command and
 * query/reply pair runs under one shared mutex.
 */
using Aurora.Api;
using DataAnnotations = PropertyTools.DataAnnotations;
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;

namespace AuroraLaser.Ekspla.NL202
{
    public class LaserNL202 : LaserEksplaObject
    {
        protected string LOG_TAG = "LaserNL202";
        protected Logger LOG = new Logger("LaserNL202");

        /// <summary>
        /// Static and named, so every instance in the process shares it, and as a named OS mutex it
        /// is also shared with any other process that opens "MutexLaser". It is created unowned
        /// (false), and SetLaserParam and GetLaserParam each hold it around their port access.
        /// </summary>
        private static Mutex        _mutexLaser = new Mutex(false, "MutexLaser");
        protected string            _deviceId;
        protected LaserNL202SerialConn  _laserNL202SerialConn;
        protected bool              _exitDevice;
        protected int               _laserState;
        protected bool              _isConnected;

        /// <summary>
        /// 레이저 FINAL - 상태
        /// </summary>
        public class NL202Status
        {
            /// <summary>
            /// Holds a State enum value cast to int, or -1 in simulation before Connect and after
            /// Disconnect. In hardware mode it starts at 0, which equals LASER_IDLE, and keeps that
            /// until the first state reply changes it.
            /// </summary>
            public int State { get; set; } 
            public int EnergyLevel { get; set; }
            public double PumpLevel { get; set; } 
            public int QSWAdjustDelay { get; set; } 
            public int SyncMode { get; set; } 
            public int BurstMode { get; set; } 
            /// <summary>
            /// Holds the device's burst length reply minus one, as the NL202_Get_BurstLenth case
            /// stores it.
            /// </summary>
            public int BurstCount { get; set; } 
            /// <summary>
            /// Truncated from a decimal reply, so a reply of 9.9 is cached as 9.
            /// </summary>
            public int RepetitionRate { get; set; } 
            public double Temperature_TTec1 { get; set; } 
            public double Temperature_SH1 { get; set; } 
            /// <summary>
            /// An index, not the reply value: a reply of 532 is stored as 1, and 1064 or any other
            /// number as 0.
            /// </summary>
            public int WaveLength { get; set; }
            public double AttenTrans { get; set; }
            public int FaultCode { get; set; } 
            public string FaultMsg { get; set; } 
            public int ShotCount { get; set; } 
        }
        /// <summary>
        /// The only source for every Get... accessor. Simulation setters and GetLaserParam replies
        /// are the only writers.
        /// </summary>
        protected NL202Status _NL202Status;
        protected bool _isSimul;

        public bool _isLaserOn = false;
        public bool _checkLaserStandby = false;
        public bool _checkLaserMotorMoving = false;
        /// <summary>
        /// Declared order gives IDLE 0, RUNNING 1, ERROR 2, NOTINITIALIZED 3; these are the ints
        /// NL202Status.State holds.
        /// </summary>
        public enum State
        {
            LASER_IDLE,
            LASER_RUNNING,
            LASER_ERROR,
            LASER_NOTINITIALIZED,
        }

        public enum ShotDevice
        {
            SHOT_DEVICE_SCANNER,
            SHOT_DEVICE_SLIT,
        }
        /// <summary>
        /// The serial connection object is built in both modes, but the port is opened only by
        /// Connect. In simulation each cache field gets a random value from its own Random, and
        /// State is set to -1 until Connect.
        /// </summary>
        public LaserNL202(string deviceId, LaserEksplaConfig config, bool isSimulation)
        {
            _deviceId = deviceId;
            _laserNL202SerialConn = new LaserNL202SerialConn(_deviceId, config, false);
            _NL202Status = new NL202Status();

            _isSimul = isSimulation;

            if (_isSimul)
            {
                _NL202Status.State = -1;
                _NL202Status.AttenTrans = (new Random()).NextDouble();
                _NL202Status.BurstCount = (new Random()).Next(0, 2);
                _NL202Status.BurstMode = (new Random()).Next(0, 2);
                _NL202Status.EnergyLevel = (new Random()).Next(0, 10);
                _NL202Status.FaultCode = (new Random()).Next(0, 100);
                _NL202Status.FaultMsg = "Random Fault Message : " + _NL202Status.FaultCode.ToString();
                _NL202Status.PumpLevel = (new Random()).NextDouble();
                _NL202Status.QSWAdjustDelay = (new Random()).Next(0, 10);
                _NL202Status.RepetitionRate = (new Random()).Next(0, 10);
                _NL202Status.ShotCount = (new Random()).Next(0, 10);
                _NL202Status.SyncMode = (new Random()).Next(0, 2);
                _NL202Status.Temperature_SH1 = (new Random()).NextDouble() * 20;
                _NL202Status.Temperature_TTec1 = (new Random()).NextDouble() * 20;
                _NL202Status.WaveLength = (new Random()).Next(0, 10);
            }
        }

        /// <summary>
        /// In simulation this marks the laser connected and idle without touching the port. In
        /// hardware mode a return of 0 from RS232_OpenComport counts as success; any other value
        /// clears _isConnected and logs, without throwing. State is not queried here, so it keeps
        /// its previous cached value.
        /// </summary>
        public override void Connect()
        {
            if (_isSimul)
            {
                _isConnected = true;
                _NL202Status.State = (int)State.LASER_IDLE;
                return;
            }

            if (_laserNL202SerialConn.RS232_OpenComport() == 0)
            {
                _isConnected = true;
                LOG.I(LOG_TAG + " :: Laser Connect OK");
            }
            else
            {
                _isConnected = false;
                LOG.E(LOG_TAG + " :: Laser Connect Fail");
            }
        }
        /// <summary>
        /// Closes the port and clears the connected flag; cached parameters stay as they were. In
        /// simulation only the flag and State (back to -1) change.
        /// </summary>
        public override void Disconnect()
        {
            if (_isSimul)
            {
                _isConnected = false;
                _NL202Status.State = -1;
                return;
            }

            _laserNL202SerialConn.RS232_CloseComport();
            _isConnected = false;
        }

        #region Methods

        /// <summary>
        /// Only the simulation stores the code and message. In hardware mode the call just logs,
        /// and the fault fields change only when GetLaserParam reads NL202_Get_FaultCode or
        /// NL202_Get_FaultMsg.
        /// </summary>
        public override void SetError(int errorCode, string errorMsg)
        {
            LOG.V(LOG_TAG + " :: SetError " + 
                errorCode.ToString() + ", " + errorMsg);

            if (_isSimul)
            {
                _NL202Status.FaultCode = errorCode;
                _NL202Status.FaultMsg = errorMsg;
            }
        }

        /// <summary>
        /// Returns the cached fault, not a fresh read, and returns true in every case.
        /// </summary>
        public override bool GetLastError(ref int errorCode, ref string errorMsg)
        {
            errorCode = _NL202Status.FaultCode;
            errorMsg = _NL202Status.FaultMsg;

            return true;
        }

        /// <summary>
        /// Simulation moves State to LASER_RUNNING at once. Hardware mode only sends the run
        /// command, so the cached State stays unchanged until the next state query.
        /// </summary>
        public override bool RunLaser()
        {
            LOG.V("RunLaser");

            if (_isSimul)
            {
                _NL202Status.State = (int)State.LASER_RUNNING;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_Run);
        }

        /// <summary>
        /// Simulation leaves every cached value unchanged and reports success.
        /// </summary>
        public override bool StartBurstShot()
        {
            LOG.V("StartBurstShot");

            if (_isSimul)
            {
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_TriggerBurst);
        }

        public override bool StopLaser()
        {
            LOG.V("StopLaser");
            if (_isSimul)
            {
                _NL202Status.State = (int)State.LASER_IDLE;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_Stop);
        }

        /// <summary>
        /// Hardware mode sends stop, sync mode 1 and run, pausing 500, 500 and 700 ms after each,
        /// so the call blocks for about 1.7 s plus send time. Only the run command's result is
        /// returned. Simulation sets State to LASER_IDLE, whereas the hardware path ends with a run
        /// command.
        /// </summary>
        public override bool StopShot()
        {
            LOG.V("StopShot");
            if (_isSimul)
            {
                _NL202Status.State = (int)State.LASER_IDLE;
                return true;
            }

            SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_Stop);
            Thread.Sleep(500);
            SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_SyncMode, 1);
            Thread.Sleep(500);

            var result = SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_Run);
            Thread.Sleep(700);

            return result;
        }


        public override bool ResetFault()
        {
            LOG.V("ResetFault");

            if (_isSimul)
            {
                // Clears the simulated fault to code 0 and an empty message; SetError stores both
                // only in simulation.
                SetError(0, "");
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_ResetFAULT);
        }

        /// <summary>
        /// Every setter from here to SetSyncMode follows this pattern. Simulation writes the value
        /// into the cache. Hardware mode only sends the command, and the cache keeps the old value
        /// until the matching query runs. A Get... call right after a hardware set therefore still
        /// returns the previous reading.
        /// </summary>
        public override bool SetPumpLevel(double dValue)
        {
            LOG.V("SetPumpLevel");

            if (_isSimul)
            {
                _NL202Status.PumpLevel = dValue;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_PumpLevel, dValue);
        }

        public override bool SetBurstCount(int nBurst)
        {
            LOG.V("SetBurstCount");

            if (_isSimul)
            {
                _NL202Status.BurstCount = nBurst;
                return true;
            }

            // nBurst is handed to the serial layer as given, while the read side caches the device
            // reply minus one; keep that offset in mind when comparing with GetBurstCount.
            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_Burstlenth, nBurst);
        }

        public override bool SetBurstMode(int nFireMode)
        {
            LOG.V("SetBurstMode");
            if (_isSimul)
            {
                _NL202Status.BurstMode = nFireMode;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_BurstMode, nFireMode);
        }
        public override bool SetRepetitionRate(int nRepetition)
        {
            LOG.V("SetRepetitionRate");
            if (_isSimul)
            {
                _NL202Status.RepetitionRate = nRepetition;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_RepetitionRate, nRepetition);
        }
        public override bool SetEnergyLevel(int nMod)
        {
            LOG.V("SetEnergyLevel");
            if (_isSimul)
            {
                _NL202Status.EnergyLevel = nMod;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_OutLev, nMod);
        }
        public override bool SetWaveLength(int nWaveLength)
        {
            LOG.V("SetWaveLength");
            if (_isSimul)
            {
                _NL202Status.WaveLength = nWaveLength;
                return true;
            }

            // GetWaveLength returns the 0/1 index made on read, not the number sent here.
            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_Wavelength, nWaveLength);
        }
        public override bool SetAttenuator(double dValue)
        {
            LOG.V("SetAttenuator");
            if (_isSimul)
            {
                _NL202Status.AttenTrans = dValue;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_AttnTrans, dValue);
        }
        public override bool SetSyncMode(int nMode)
        {
            LOG.V("SetSyncMode");
            if (_isSimul)
            {
                _NL202Status.SyncMode = nMode;
                return true;
            }

            return SetLaserParam(LaserNL202SerialConn.SendParam.NL202_Set_SyncMode, nMode);
        }

        // Miscellaneous
        public override bool GetConnected()
        {
            return _isConnected;
        }

        /// <summary>
        /// Returns cached readings from the last TTec1 or SH1 queries. IntensityLevel_Diode_0
        /// selects TTec1 and IntensityLevel_Diode_1 selects SH1; any other value gives 0.0.
        /// </summary>
        public override double GetTemperature(int diode)
        {
            if (diode == (int)LaserNL202SerialConn.IntensityLevel_Diode.IntensityLevel_Diode_0)
                return _NL202Status.Temperature_TTec1;
            else if (diode == (int)LaserNL202SerialConn.IntensityLevel_Diode.IntensityLevel_Diode_1)
                return _NL202Status.Temperature_SH1;
            else
                return 0.0;
        }

        /// <summary>
        /// Entry point for raw indexes. In hardware mode an index below 0 or at or above
        /// NL202_Set_MaxCnt returns false without sending; simulation returns true before the range
        /// check.
        /// </summary>
        public override bool SetLaserParam(int nIndex, double dValue)
        {
            LOG.V("SetLaserParam");

            if (_isSimul)
            {
                return true;
            }

            if (nIndex < 0 || nIndex >= (int)LaserNL202SerialConn.SendParam.NL202_Set_MaxCnt)
            {
                return false;
            }

            return SetLaserParam((LaserNL202SerialConn.SendParam)nIndex, dValue);
        }

        /// <summary>
        /// Sends one command under the shared mutex. It returns true whenever no exception occurs,
        /// so the result does not say whether the device accepted the command. dValue defaults to
        /// 0.0 for commands sent without an argument, such as run and stop.
        /// </summary>
        public bool SetLaserParam(LaserNL202SerialConn.SendParam nIndex, double dValue = 0.0)
        {
            LOG.V("SetLaserParam");

            if (_isSimul)
            {
                return true;
            }

            _mutexLaser.WaitOne();
            _laserNL202SerialConn.RS232_SendString(nIndex, dValue);
            _mutexLaser.ReleaseMutex();

            return true;
        }
        
        /// <summary>
        /// Rejects indexes below 0 or at or above NL202_Get_MaxCnt with false. There is no
        /// simulation check on this path.
        /// </summary>
        public override bool GetLaserParam(int nIndex)
        {
            if (nIndex < 0 || nIndex >= (int)LaserNL202SerialConn.ReadParam.NL202_Get_MaxCnt)
            {
                return false;
            }

            return GetLaserParam((LaserNL202SerialConn.ReadParam)nIndex);
        }

        /// <summary>
        /// Returns true even when nothing was read or the reply matched no known word; in those
        /// cases the cached field keeps its previous value. Each case trims the reply by fixed
        /// character counts before parsing. A non-numeric payload for a numeric field makes Convert
        /// throw FormatException, which leaves the method after the finally block releases the
        /// mutex.
        /// </summary>
        public bool GetLaserParam(LaserNL202SerialConn.ReadParam nIndex)
        {
            string strRetValue = "";
            string returnBuf = "";
            double ftmpValue = 0.0;
            int ntmpValue = 0;
            int nRead = 0;

            byte[] readBuff = new byte[4096];

            // Held across the send, the waits and the read, so no other command can reach the port
            // between this query and its reply. It is released even when parsing the reply throws.
            _mutexLaser.WaitOne();
            try
            {
                // The 100 ms pause before the query and 50 ms before the read make each call block
                // at least 150 ms while holding the mutex, so other port users wait at least that
                // long.
                Thread.Sleep(100);

                _laserNL202SerialConn.RS232_SendString(nIndex);
                Thread.Sleep(50);

                nRead = _laserNL202SerialConn.RS232_ReadBytes(ref readBuff, 4095);

                // A read count of 0 or less skips decoding entirely and leaves the cache
                // unchanged.
                if (nRead > 0)
                {
                    // Terminates the read bytes. The read takes at most 4095 bytes, so nRead stays
                    // below the buffer length of 4096.
                    readBuff[nRead] = 0;

                    // ASCII decoding turns any byte above 0x7F into '?', which then fails the word
                    // and number matches below.
                    strRetValue = Encoding.ASCII.GetString(readBuff, 0, nRead);

                    switch (nIndex)
                    {
                        case LaserNL202SerialConn.ReadParam.NL202_Get_State:
                            // The reply is cut to its payload by dropping a 4-character prefix and 3
                            // trailing characters, so a 15-byte reply gives an 8-character state word.
                            // Replies shorter than 7 bytes make Substring throw.
                            returnBuf = strRetValue.Substring(4, nRead - 7);
                            // Only these four exact words change State; any other payload,
                            // including different letter case, leaves the previous State.
                            if (returnBuf == "Idle")
                                _NL202Status.State = (int)State.LASER_IDLE;
                            else if (returnBuf == "Running")
                                _NL202Status.State = (int)State.LASER_RUNNING;
                            else if (returnBuf == "Error")
                                _NL202Status.State = (int)State.LASER_ERROR;
                            else if (returnBuf == "NotInitialized")
                                _NL202Status.State = (int)State.LASER_NOTINITIALIZED;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_FaultCode:
                            // Drops 2 leading and 2 trailing characters, so a 7-byte reply leaves
                            // 3 digits to parse. Replies shorter than 4 bytes make Substring
                            // throw.
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            ntmpValue = Convert.ToInt32(returnBuf);
                            _NL202Status.FaultCode = ntmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_FaultMsg:
                            // Trimmed like the fault code and then stored verbatim, with no
                            // parsing.
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            _NL202Status.FaultMsg = returnBuf;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_PumpLevel:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            // InvariantCulture makes '.' the decimal separator whatever the
                            // machine locale, so a payload of 12.5 parses as 12.5 everywhere.
                            ftmpValue = Convert.ToDouble(returnBuf, CultureInfo.InvariantCulture);
                            _NL202Status.PumpLevel = ftmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_Wavelenth:
                            // Drops 2 leading and 4 trailing characters, so a 9-byte reply leaves
                            // 3 characters. A payload of 532 then caches 1. A payload of 1064
                            // caches 0, and so does any other number, because ntmpValue keeps its
                            // initial 0.
                            returnBuf = strRetValue.Substring(2, nRead - 6);
                            int nWaveLength = Convert.ToInt32(returnBuf);
                            {
                                if (nWaveLength == 532)
                                    ntmpValue = 1;
                                else if (nWaveLength == 1064)
                                    ntmpValue = 0;
                            }
                            _NL202Status.WaveLength = ntmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_EnergyLevel:
                            // Drops 3 leading and 2 trailing characters, so "Maximum" needs a
                            // 12-byte reply. Unmatched words keep the previous level.
                            returnBuf = strRetValue.Substring(3, nRead - 5);
                            if (returnBuf == "OFF")
                                _NL202Status.EnergyLevel = (int)LaserNL202SerialConn.EnergyLevel.EnergyLevel_Off;
                            else if (returnBuf == "Adjustment")
                                _NL202Status.EnergyLevel = (int)LaserNL202SerialConn.EnergyLevel.EnergyLevel_Adjustment;
                            else if (returnBuf == "Maximum")
                                _NL202Status.EnergyLevel = (int)LaserNL202SerialConn.EnergyLevel.EnergyLevel_Max;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_TTec1:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            ftmpValue = Convert.ToDouble(returnBuf, CultureInfo.InvariantCulture);
                            _NL202Status.Temperature_TTec1 = ftmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_BurstMode:
                            returnBuf = strRetValue.Substring(3, nRead - 5);
                            // Only the exact payloads OFF and ON change BurstMode.
                            if (returnBuf == "OFF")
                                _NL202Status.BurstMode = (int)LaserNL202SerialConn.BurstMode.BurstMode_Off;
                            else if (returnBuf == "ON")
                                _NL202Status.BurstMode = (int)LaserNL202SerialConn.BurstMode.BurstMode_On;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_QSWAdjDelay:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            ntmpValue = Convert.ToInt32(returnBuf);
                            _NL202Status.QSWAdjustDelay = ntmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_BurstLenth:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            ntmpValue = Convert.ToInt32(returnBuf);
                            // A reply of 5 is cached as 4, and a reply of 0 as -1.
                            _NL202Status.BurstCount = ntmpValue - 1;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_SyncMode:
                            returnBuf = strRetValue.Substring(3, nRead - 5);
                            // Only the exact words Internal and External change SyncMode.
                            if (returnBuf == "Internal")
                                _NL202Status.SyncMode = (int)LaserNL202SerialConn.SyncMode.SyncMode_Internal;
                            else if (returnBuf == "External")
                                _NL202Status.SyncMode = (int)LaserNL202SerialConn.SyncMode.SyncMode_External;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_SH1Temp:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            ftmpValue = Convert.ToDouble(returnBuf, CultureInfo.InvariantCulture);
                            _NL202Status.Temperature_SH1 = ftmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_AttnTrans:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            ftmpValue = Convert.ToDouble(returnBuf, CultureInfo.InvariantCulture);
                            _NL202Status.AttenTrans = ftmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_RepetitionRate:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            // Parsed as a double and then cast, which truncates toward zero: 9.9
                            // becomes 9.
                            ftmpValue = Convert.ToDouble(returnBuf, CultureInfo.InvariantCulture);
                            _NL202Status.RepetitionRate = (int)ftmpValue;
                            break;
                        case LaserNL202SerialConn.ReadParam.NL202_Get_ShotCnt:
                            returnBuf = strRetValue.Substring(2, nRead - 4);
                            // A count beyond the int range makes Convert.ToInt32 throw
                            // OverflowException.
                            ntmpValue = Convert.ToInt32(returnBuf);
                            _NL202Status.ShotCount = ntmpValue;
                            break;


                    }
                }
            }
            finally
            {
                _mutexLaser.ReleaseMutex();
            }

            return true;
        }


        #endregion
        #region Helper

        /// <summary>
        /// Compares each argument with the cached value and sends only those that differ. The order
        /// is sync mode, burst mode, burst count, wavelength, repetition rate and attenuator; the
        /// laser is then run if the cached State is idle. All setter results are ignored. The
        /// comparisons are only as current as the last GetLaserParam reads. The attenuator uses
        /// exact double equality, so 0.3 and 0.30000000000000004 count as different and the value
        /// is resent. Simulation returns without doing anything.
        /// </summary>
        public override void CheckLaserParmeter(int nSynMode, int  nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt)
        {
            LOG.V("CheckLaserParmeter");
            if (_isSimul)
            {
                return;
            }

            if(nSynMode != GetSyncMode())
            {
                SetSyncMode(nSynMode);
            }

            if(nBurstMode != GetBurstMode())
            {
                SetBurstMode(nBurstMode);
            }

            if(nBurstCount != GetBurstCount())
            {
                SetBurstCount(nBurstCount);
            }

            if(nWaveLength != GetWaveLength())
            {
                SetWaveLength(nWaveLength);
            }

            if (nRepetitionRate != GetRepetitionRate())
            {
                SetRepetitionRate(nRepetitionRate);
            }

            if (dAtt != GetAttTrans())
            {
                SetAttenuator(dAtt);
            }

            // Before any state reply the hardware cache holds 0, which is LASER_IDLE, so RunLaser
            // is sent in that case too.
            if (GetState() == (int)State.LASER_IDLE)
            {
                RunLaser();
            }
        }

        /// <summary>
        /// These accessors only read the cache and never query the device. Their values change only
        /// through GetLaserParam or the simulation setters.
        /// </summary>
        public int GetState()
        {
            return _NL202Status.State;
        }

        public double GetPumpLevel()
        {
            return _NL202Status.PumpLevel;
        }

        public int GetBurstCount()
        {
            return _NL202Status.BurstCount;
        }

        public  int GetBurstMode()
        {
            return _NL202Status.BurstMode;
        }

        public double GetAttTrans()
        {
            return _NL202Status.AttenTrans;
        }

        public int GetRepetitionRate()
        {
            return _NL202Status.RepetitionRate;
        }

        /// <summary>
        /// Returns the 0/1 index made on read.
        /// </summary>
        public int GetWaveLength()
        {
            return _NL202Status.WaveLength;
        }

        public  int GetEnergyLevel()
        {
            return _NL202Status.EnergyLevel;
        }
        
        public int GetSyncMode()
        {
            return _NL202Status.SyncMode;
        }

        public int GetQSWadjDelay()
        {
            return _NL202Status.QSWAdjustDelay;
        }
        
        public int GetShotCnt()
        {
            return _NL202Status.ShotCount;
        }


        #endregion
    }

    public partial class LaserNL202Config
    {
        /// <summary>
        /// Every setting is a double, including counts and modes that the setters above take as
        /// int, so values need a cast when passed to those setters.
        /// </summary>
        [DataAnnotations.SortIndex(1)]
        [DataAnnotations.Category("Laser Parameter")]
        public double PUMP_LEVEL { get; set; }

        public double BURST_COUNT { get; set; }

        public double BURST_MODE { get; set; }

        public double REPETITION_RATE { get; set; }

        public double ENERGY_LEVEL { get; set; }

        public double WAVE_LENGTH { get; set; }

        public double ATTEN { get; set; }
    
        public double SYNC_MODE { get; set; }
    }
}
