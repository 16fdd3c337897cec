/*
 * Drives a laser over Modbus TCP by polling it. RunMonitor starts a background loop that, on each
 * scan, reads coils, discrete inputs, holding registers and input registers into cached arrays,
 * then writes any values queued in the two pending arrays. Setters and LaserOn, LaserOff and
 * ResetLaser only fill a pending slot, where -1 means nothing is pending; the getters return the
 * cached arrays, so a change shows in a getter only after a later scan. Consecutive failed scans
 * are counted, and once the count exceeds Config.RetryCount, IsCommError is set and the loop
 * stops. ActivateDevice needs a LaserSatsumaConfig and starts the monitor; in simulation it opens
 * no connection and starts no loop.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AuroraLaser.Amplitude.Satsuma
{
    public class LaserDeviceSatsumaDisplay : ModbusDevice, ILaserDeviceAmplitude, ILaserDevice
    {
        /// <summary>
        /// Set by RunMonitor and cleared by StopMonitor and DeactivateDevice. The loop checks it
        /// once per pass, so clearing it ends the loop after the current scan and sleep.
        /// </summary>
        private bool IsRunning = false;
        /// <summary>
        /// Counts consecutive scans whose read or write returned nonzero; a scan that returns 0
        /// puts it back to 0.
        /// </summary>
        public int RetryCount = 0;
        /// <summary>
        /// Copied from Config.RetryCount in ActivateDevice; CheckRetryCount flags a comm error once
        /// RetryCount exceeds it.
        /// </summary>
        private int MaxCount = 0;
        private Aurora.Api.Logger Log = new Aurora.Api.Logger("LaserDeviceSatsumaDisplay");
        /// <summary>
        /// Coil states from the latest scan, indexed by e_COIL_INPUT, with 9 entries.
        /// </summary>
        private bool[] m_bCoilInputs = new bool[(int)e_COIL_INPUT.e_MAX];
        /// <summary>
        /// Pending coil writes, one slot per e_COIL_INPUT member (9 slots, matching e_MAX). The
        /// monitor sends each slot that is not -1 and then puts -1 back.
        /// </summary>
        private int[] m_nCoilInputs_For_Write = new int[]
        {
            // -1 :Read value, 0 : false value, 1 : ture value
            -1,-1,-1, -1, -1, -1, -1, -1, -1
        };

        /// <summary>
        /// Updated only when the discrete-input read returns 0, so after a failed read it keeps the
        /// previous values.
        /// </summary>
        private bool[] m_bDiscreteInputs = new bool[(int)e_DISCRETE_INPUT.e_MAX];

        /// <summary>
        /// Holds 11 registers (e_MAX), including indices 8 to 10, which have no named member.
        /// </summary>
        private ushort[] m_usHoldingRegisteres = new ushort[(int)e_HOLDING_REGISTER.e_MAX];
        /// <summary>
        /// Pending register writes in 11 slots indexed like e_HOLDING_REGISTER. Because -1 marks an
        /// empty slot, the value -1 can never be queued.
        /// </summary>
        private short[] m_usHoldingRegisteres_For_Write = new short[]
        {    // -1 :Read value,
            -1,-1, -1, -1, -1, -1, -1, -1, -1, -1,-1
        };

        /// <summary>
        /// Holds 19 input registers read on each scan; only the first 13 have names.
        /// </summary>
        private ushort[] m_usInputRegisteres = new ushort[(int)e_INPUT_REGISTER.e_MAX];
        /// <summary>
        /// Held around the block copies that fill the caches in ModbusTcpMasterRead.
        /// </summary>
        private object m_SyncLock = new object();
        /// <summary>
        /// These properties hand out the arrays themselves, so writes through them change the same
        /// storage the monitor loop uses. Assigning a new array replaces that storage from the next
        /// scan on.
        /// </summary>
        public bool[] CoilInputs { get { return m_bCoilInputs; } set { m_bCoilInputs = value; } }
        public int[] CoilInputs_For_Write { get { return m_nCoilInputs_For_Write; } set { m_nCoilInputs_For_Write = value; } }

        public bool[] DiscreteInputs { get { return m_bDiscreteInputs; } set { m_bDiscreteInputs = value; } }

        public ushort[] HoldingRegisteres { get { return m_usHoldingRegisteres; } set { m_usHoldingRegisteres = value; } }
        public short[] HoldingRegisteres_For_Write { get { return m_usHoldingRegisteres_For_Write; } set { m_usHoldingRegisteres_For_Write = value; } }
        public ushort[] InputRegisteres { get { return m_usInputRegisteres; } set { m_usInputRegisteres = value; } }

        public LaserSatsumaConfig Config { get; set; }

        /// <summary>
        /// Nothing in this class sets this flag. Either this flag or IsActivated makes
        /// ActivateDevice a no-op and lets CanCallLaserFunction pass.
        /// </summary>
        public bool IsActivated_InAllLaserDevice = false;

        /// <summary>
        /// The member values are passed directly as coil addresses, and e_MAX (9) is both the read
        /// count and the array size.
        /// </summary>
        public enum e_COIL_INPUT
        {
            //Write
            e_SYSTEM_STOP = 0,//0X ON/OFF
            e_LASER_ON_STANDBY = 1,//1X ON/OFF
            e_PULSE_PICKER_TRIGGER_SYNC = 2,//2X ON/OFF
            e_EXTERNAL_MODULATOR_TRIGGER_SYNC = 3,//3X ON/OFF
            e_EXTERNAL_MODULATOR_GATE_SYNC = 4,//4X ON/OFF
            e_PULSE_PICKER_ALIGNMENT_SYNC = 5,//5X ON/OFF
            e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC = 6,//6X ON/OFF
            e_EXTERNAL_MODULATOR_EFFICIENCY_MODE = 7,//7X ON/OFF
            e_COMPRESSOR_MODE = 8,
            e_MAX
        }
        public enum e_DISCRETE_INPUT
        {
            //Read
            e_OSCILLATOR_READY = 0,//1X ON/OFF
            e_INTERLOCK = 1,//2X ON/OFF
            e_KEY = 2,//3X ON/OFF
            e_MODE_LOCK = 3,//7X ON/OFF
            e_FRONT_END_READY = 4,//8X ON/OFF
            e_SHUTTER = 5,//9X ON/OFF
            e_MAX
        }
        /// <summary>
        /// e_MAX is 11 although the last named register is 7, so each scan reads addresses 0 to 10
        /// and the write loop covers the same range.
        /// </summary>
        public enum e_HOLDING_REGISTER
        {
            //Write
            e_RESET = 0,//4X UINT => Warg 설정 유/무
            e_AMPLIFIER_LD_SET_CURRENT = 1,//NC
            e_BURST_MODE = 2,//6X UINT6
            e_PULSE_PICKER_FREQUENCY_SET = 3,//7X N OF X
            e_EXTERNAL_MODULATOR_WIDTH = 4,// 8X mm
            e_EXTERNAL_MODULATOR_DELAY = 5,//9X Psec
            e_EXTERNAL_MODULATOR_FREQUENCY_SET = 6,//4x XX  uint
            e_EXTERNAL_MODULATOR_EFFICIENCY = 7,//5x
            e_MAX = 11

        }
        /// <summary>
        /// e_MAX is 19 although the last named register is 12, so each scan reads addresses 0 to
        /// 18.
        /// </summary>
        public enum e_INPUT_REGISTER
        {
            //Read
            e_DIODE_AMPLIFIER_RUNTIME = 0,//1X hours
            e_OSCILLATOR_LD_CURRENT = 1,//2X mA
            e_OSCILLATOR_LD_TEMP = 2,//3X C 
            e_OSCILLATOR_LD_POWER = 3,//4X mW
            e_PREAMP1_LD_CURRENT = 4,//5X mA
            e_PREAMP1_LD_TEMP = 5,//6X C
            e_PREAMP1_LD_POWER = 6,//7X mW
            e_AMPLIFIER_LD_CURRENT = 7,//8X mA
            e_AMPLIFIER_LD_POWER = 8,//9X mW
            e_AMPLIFIER_LD_TEMP = 9,//10X C
            e_PULSE_PICKER_FREQUENCY = 10,//11X Mhz
            e_EXTERNAL_MODULATOR_FREQUENCY = 11,//12X Mhz
            e_OUTPUPT_POWER = 12,//13X mW
            e_MAX = 19

        }


        public LaserDeviceSatsumaDisplay(string deviceId) : base(deviceId)
        {
            DeviceId = deviceId;
            CommType = CommunicationType.MODBUS;
        }
        /// <summary>
        /// The config must be a LaserSatsumaConfig. Otherwise the as-cast leaves Config null and
        /// ActivateDevice throws at Config.RetryCount, unless an activation flag is already set.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            Config = config as LaserSatsumaConfig;
            return ActivateDevice();
        }
        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        /// <summary>
        /// Returns 0 without doing anything if either activation flag is set, and also returns 0 in
        /// simulation. Otherwise it opens the base Modbus connection and, when that returns 0,
        /// starts the monitor at the configured scan interval. A nonzero result is passed back
        /// unchanged and sets IsCommError.
        /// </summary>
        public int ActivateDevice()
        {
            if (IsActivated == true || IsActivated_InAllLaserDevice == true) return 0;//Satsuma laser Device only 1 times          
            // Runs before the simulation check, so MaxCount is set in simulation as well.
            MaxCount = Config.RetryCount;

            //Simulate인경우 
            if (IsSimul == true)
                return 0;

            int nResult = base.DoActivate(Config);
            if(nResult == 0)
            {
                RunMonitor(Config.ScanIntervalMS);
                return nResult;
            }
            IsCommError = true;
            return nResult;
        }

        /// <summary>
        /// IsRunning is cleared first and in every case, so the loop stops even in simulation or
        /// when no activation flag is set. Only the base deactivation depends on the flags.
        /// </summary>
        public int DeactivateDevice()
        {
            IsRunning = false;
            if (IsSimul == true)
                return 0;

            if (IsActivated == false && IsActivated_InAllLaserDevice == false) return 0;//Satsuma laser Device only 1 times 

            return base.DoDeactivate();
        }

        public void StopMonitor()
        {
            IsRunning = false;
        }
        /// <summary>
        /// Each call starts its own loop, so two calls give two loops polling the same device and
        /// sharing RetryCount.
        /// </summary>
        public void RunMonitor(int scanIntervalMS)
        {
            IsRunning = true; //Run Monitor Start
            Task.Run(() =>
            {
                // The loop exits for good on a comm error; nothing here restarts it, so a new
                // RunMonitor call is needed. IsRunning, not an activation flag, gates it: the
                // caller sets its activation flag only after ActivateDevice has returned.
                while (IsRunning == true && IsCommError == false)
                {
                    // The single | evaluates both calls on every scan, so queued writes go out
                    // even when the read failed. The combined result is nonzero if either call
                    // returned nonzero.
                    int nRet = ModbusTcpMasterRead() |
                               ModbusTcpMasterWrite();

                    if (nRet != 0)
                    {
                        RetryCount++;
                    }
                    else
                    {
                        RetryCount = 0;
                    }
                    // With MaxCount 5, the sixth consecutive failed scan makes RetryCount 6 > 5
                    // and sets IsCommError, which ends the loop at its next check.
                    CheckRetryCount();
                    //delay
                    System.Threading.Thread.Sleep(scanIntervalMS);
                }
            });
        }
        /// <summary>
        /// The comparison is strictly greater, so RetryCount equal to MaxCount still counts as
        /// connected; with MaxCount 0, a single failed scan is enough.
        /// </summary>
        private void CheckRetryCount()
        {
            if (MaxCount < RetryCount)
            {
                IsCommError = true;
            }
            else
            {
                IsCommError = false;
            }
        }
        #region Modbus Read//

        /// <summary>
        /// Reads the four Modbus tables in turn and ORs their status codes, so the result is 0 only
        /// when all four reads returned 0.
        /// </summary>
        private int ModbusTcpMasterRead()
        {
            int nRet = 0;
            var RetBitCoil = ReadBitBlock((ushort)e_COIL_INPUT.e_SYSTEM_STOP, (ushort)e_COIL_INPUT.e_MAX);
            lock (m_SyncLock)               // 데이터 변환중 방해 받지 않도록 LOCK 설정
            {
                // Buffer.BlockCopy counts bytes and a bool takes one byte, so e_MAX (9) bytes
                // copies all 9 coils. The coil and register copies run whatever status the read
                // returned.
                Buffer.BlockCopy(RetBitCoil.Item2, 0, m_bCoilInputs, 0, (int)e_COIL_INPUT.e_MAX);

            }     
            nRet |= RetBitCoil.Item1;


            var RetInputBitRead = ReadInputBitBlock((ushort)e_DISCRETE_INPUT.e_OSCILLATOR_READY, (ushort)e_DISCRETE_INPUT.e_MAX);
            if (RetInputBitRead.Item1 == 0)
            {
                Buffer.BlockCopy(RetInputBitRead.Item2, 0, m_bDiscreteInputs, 0, (int)e_DISCRETE_INPUT.e_MAX);
            }

            nRet |= RetInputBitRead.Item1;

            var RetValues = ReadWordBlock((ushort)e_HOLDING_REGISTER.e_RESET, (ushort)e_HOLDING_REGISTER.e_MAX);
            lock (m_SyncLock)                // 데이터 변환중 방해 받지 않도록 LOCK 설정
            {
                // 2 × 11 = 22 bytes for the 11 ushort registers.
                Buffer.BlockCopy(RetValues.Item2, 0, m_usHoldingRegisteres, 0, sizeof(ushort) * (int)e_HOLDING_REGISTER.e_MAX);

            }

            nRet |= RetValues.Item1;

            var RetInputRead = ReadInputWordBlock((ushort)e_INPUT_REGISTER.e_DIODE_AMPLIFIER_RUNTIME, (ushort)e_INPUT_REGISTER.e_MAX);
            lock (m_SyncLock)                // 데이터 변환중 방해 받지 않도록 LOCK 설정
            {
                // 2 × 19 = 38 bytes for the 19 input registers.
                Buffer.BlockCopy(RetInputRead.Item2, 0, m_usInputRegisteres, 0, sizeof(ushort) * (int)e_INPUT_REGISTER.e_MAX);

            }            
            nRet |= RetInputRead.Item1;

            return nRet;
        }
        #endregion

        #region Modbus Write
        /// <summary>
        /// Sends pending coils first, then pending registers, and ORs their status codes. A pending
        /// coil value of 1 writes true, and any other value except -1 writes false.
        /// </summary>
        private int ModbusTcpMasterWrite()
        {
            int nRet = 0;
            // Each pending slot is taken and reset to -1 in one step, so a value queued during the
            // scan waits for the next one; a failed write is not retried.
            for (int i = (int)e_COIL_INPUT.e_SYSTEM_STOP; i < (int)e_COIL_INPUT.e_MAX; i++)
            {
                int nValue = Interlocked.Exchange(ref CoilInputs_For_Write[i], -1);
                if (nValue != -1)
                {
                    nRet |= WriteBit((ushort)i, nValue == 1);
                }
            }

            for (int i = (int)e_HOLDING_REGISTER.e_RESET; i < (int)e_HOLDING_REGISTER.e_MAX; i++)
            {
                short sValue = Interlocked.Exchange(ref HoldingRegisteres_For_Write[i], (short)-1);
                if (sValue != -1)
                {
                    // The register address equals the slot index, so slot 4
                    // (e_EXTERNAL_MODULATOR_WIDTH) is written to register 4.
                    nRet |= WriteWord((ushort)i, sValue);
                }
            }

            return nRet;
        }

        #endregion
        /// <summary>
        /// The setters below only fill a pending slot. The value reaches the device on the next
        /// scan, and because each scan reads before it writes, the matching getter shows it only
        /// after the scan that follows.
        /// </summary>
        public void SetPulsePickerAlignment(eLaserAlignment eAlignment)
        {
            //장비 업체 문의 결과 : external 일때 1, internal 일때 0 로 받아야 함.
            CoilInputs_For_Write[((int)e_COIL_INPUT.e_PULSE_PICKER_ALIGNMENT_SYNC)] = ((eAlignment == eLaserAlignment.NO) ? 0 : 1);
        }
        public void SetTrigger(eLaserTrigger eTrigger)
        {
            CoilInputs_For_Write[((int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_TRIGGER_SYNC)] = ((eTrigger == eLaserTrigger.EXTERNAL) ? 0 : 1);
        }
        public void SetPulsePickerTrigger(eLaserTrigger eTrigger)
        {
            CoilInputs_For_Write[((int)e_COIL_INPUT.e_PULSE_PICKER_TRIGGER_SYNC)] = ((eTrigger == eLaserTrigger.EXTERNAL) ? 0 : 1);
        }
        public void SetGate(eLaserGate eGate)
        {
            CoilInputs_For_Write[((int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_GATE_SYNC)] = ((eGate == eLaserGate.EXTERNAL) ? 0 : 1);
        }
        public void SetAlignment(eLaserAlignment eAlignment)
        {
            //장비 업체 문의 결과 : external 일때 1, internal 일때 0
            CoilInputs_For_Write[((int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC)] = ((eAlignment == eLaserAlignment.NO) ? 0 : 1);
        }
        /// <summary>
        /// Returns 1 even though nothing has been sent yet.
        /// </summary>
        public int SetWidth(short usValue)
        {
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_WIDTH)] = usValue;
            return 1;
        }
        public int SetDelay(short usValue)
        {
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_DELAY)] = usValue;
            return 1;
        }
        public int SetFrequency(short usValue)
        {
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_FREQUENCY_SET)] = usValue;
            return 1;
        }
        
        public int SetPulsePickerFrequencyMin(ushort usValue)
        {
            return 1;
        }
        /// <summary>
        /// The cast to short maps 65535 to -1, the empty marker, so that value is not sent.
        /// </summary>
        public int SetTransmissionPercent(ushort usValue)
        {
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_EFFICIENCY)] = (short)usValue;
            return 1;
        }
        public int SetPulsePickerFrequency(short usValue)
        {
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_PULSE_PICKER_FREQUENCY_SET)] = usValue;
            return 1;
        }
        public int SetBurstMode(short usValue)
        {
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_BURST_MODE)] = usValue;
            return 1;
        }


        //---------------------------------Get Laser Status-----------------------------------
        public ushort GetPulsePickerFrequency()
        {
            // Returns the last value read, not any value still pending. These getters check
            // neither simulation nor activation, and before any scan they return 0 or false.
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_PULSE_PICKER_FREQUENCY_SET];
        }

        public bool GetPulsePickerTrigger()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_PULSE_PICKER_TRIGGER_SYNC];
        }
        public bool GetPulsePickerAlignment()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_PULSE_PICKER_ALIGNMENT_SYNC];
        }
        public ushort GetBurstMode()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_BURST_MODE];
        }
        public ushort GetWidth()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_WIDTH];
        }
        public ushort GetDelay()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_DELAY];
        }
        public ushort GetFrequency()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_FREQUENCY_SET];
        }
        public bool GetTrigger()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_TRIGGER_SYNC];
        }
        public bool GetGate()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_GATE_SYNC];
        }
        public bool GetAlignment()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC];
        }
        public ushort GetTransmissionPercent()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_EFFICIENCY];
        }

        //---------------------------------ILaserDevice-----------------------------------
        /// <summary>
        /// True when either activation flag is set; the ILaserDevice calls below return -1000000 or
        /// false otherwise.
        /// </summary>
        bool CanCallLaserFunction()
        {
            if (IsActivated_InAllLaserDevice == false && IsActivated == false)
                return false;

            return true;
        }
        /// <summary>
        /// Like the setters above, LaserOn, LaserOff and ResetLaser only queue; the next scan writes.
        /// </summary>
        public int LaserOn()
        {
            // Simulation is checked before activation, so in simulation these calls succeed even
            // before ActivateDevice.
            if (IsSimul == true)
                return 0;

            if (!CanCallLaserFunction())
                return -1000000;

            // The coil is turned on at the next scan; GetEmissionStatus reports it only after a
            // later read.
            CoilInputs_For_Write[((int)e_COIL_INPUT.e_LASER_ON_STANDBY)] = 1;
            return 0;
        }
        public int LaserOff()
        {
            if (IsSimul == true)
                return 0;

            if (!CanCallLaserFunction())
                return -1000000;

            CoilInputs_For_Write[((int)e_COIL_INPUT.e_LASER_ON_STANDBY)] = 0;
            return 0;
        }
        public int ResetLaser()
        {
            if (IsSimul == true)
                return 0;

            if (!CanCallLaserFunction())
                return -1000000;

            // After the scan sends it, the slot returns to -1, so each call sends 1 once.
            HoldingRegisteres_For_Write[((int)e_HOLDING_REGISTER.e_RESET)] = 1;
            return 0;
        }
        public bool GetLaserReady()
        {
            if (IsSimul == true)
                return true;

            if (!CanCallLaserFunction())
                return false;

            // Comes from the latest discrete-input read that returned 0, and is false before any
            // such read.
            return DiscreteInputs[((int)e_DISCRETE_INPUT.e_OSCILLATOR_READY)];
        }
        public bool GetConnected()
        {
            if (IsSimul == true)
                return true;

            if (!CanCallLaserFunction())
                return false;

            // Stays true until more than MaxCount consecutive scans fail.
            return IsCommError == false;
        }
        public bool GetEmissionStatus()
        {
            if (IsSimul == true)
                return true;

            if (!CanCallLaserFunction())
                return false;

            // Reports the coil state read back from the device, not the pending write.
            return CoilInputs[((int)e_COIL_INPUT.e_LASER_ON_STANDBY)];
        }

        /// <summary>
        /// This laser has no pilot laser and no SetData target: these report success without
        /// sending anything, as the other lasers without them do.
        /// </summary>
        public int PilotLaserOn()
        {
            return 1;
        }
        public int PilotLaserOff()
        {
            return 1;
        }
        public bool GetPilotLaserStatus()
        {
            return true;
        }
        public bool GetPilotLaserSetBitStatus()
        {
            return true;
        }
        public int SetData(int nTarget, int value)
        {
            return 1;
        }

        /// <summary>
        /// The members below have no counterpart on this laser and throw if called.
        /// </summary>
        public string GetControlMode()
        {
            throw new NotImplementedException();
        }

        public bool GetControlModeSetStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetEStop()
        {
            throw new NotImplementedException();
        }

        public bool GetInitCommunication()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserError()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserResetSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserStartSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public string GetPowerCenter()
        {
            throw new NotImplementedException();
        }

        public string GetPowerRing()
        {
            throw new NotImplementedException();
        }

        public bool GetStartLaserSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetWarningStatus()
        {
            throw new NotImplementedException();
        }
    }

}
