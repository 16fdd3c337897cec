/*
 * Drives a pulsed laser over a socket using a byte-framed request/reply protocol.
 * CreateCommandPacket turns a command and string arguments into a frame laid out by
 * CommandArguments. SendandReceive, or its Task wrapper, sends the frame through the SocketConn
 * that activation connects and returns the reply bytes. ParseResponse checks the reply frame and
 * splits out the command byte and payload, or an error name. ParseArguments then decodes that
 * payload into numbers laid out by ResponseArguments. Frames begin with 0x1B and end with 0x0D
 * plus an additive checksum, and multi-byte values travel most significant byte first.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AuroraLaser.Trumpf.TruPulseNano
{
    /// <summary>
    /// The base Device calls DoActivate with the config before any traffic and DoDeactivate to
    /// close the connection.
    /// </summary>
    public class LaserDeviceTruPulseNano : Device, ILaserDeviceTrumpf, ILaserDevice
    {
        /// <summary>
        /// Assigned in DoActivate with an as-cast, so passing a config of another type leaves this
        /// null.
        /// </summary>
        public LaserTruPulseNanoConfig Config { get; set; }

        /// <summary>
        /// Codes read from byte 5 of a reply whose command byte is 0. ParseResponse turns them into
        /// text with Enum.GetName, so renaming a member changes the returned error string.
        /// </summary>
        public enum CommandCheck
        {
            CommandNotRecognized = 0,
            DataBytesTooSmall = 2,
            DataBytesTooLarge = 3
        }
        /// <summary>
        /// Codes read from byte 3 of a reply whose frame number is 0. ParseResponse returns the
        /// member name as the error text, and a code with no member gives "UnknownError".
        /// </summary>
        public enum ResponseCheck
        {
            CommandNotSupported = 0,
            Unused = 1,
            UnknownCommand = 2,
            StopByteError = 3,
            ChecksumError = 4,
            PayloadTooLong = 5,
            Timeout = 6,
        }
        /// <summary>
        /// Each value is the command byte written at index 3 of a request and found at index 4 of a
        /// reply, so values must fit in a byte. Every member has an entry in both argument tables
        /// below.
        /// </summary>
        public enum TrupulseNanoCommand
        {
            SetBaudRate = 0x10,
            GetBaudRate = 0x11,
            SetControlMode = 0x14,
            GetControlMode = 0x15,
            SetControlSignals = 0x1A,
            GetControlSignals = 0x1B,
            SetAnalogCurrentSetPoint = 0x1C,
            GetAnalogSignals = 0x1D,
            SetPulseWaveform = 0x20,
            GetPulseWaveform = 0x21,
            SetPulseRate = 0x22,
            GetPulseRate = 0x23,
            SetPulseBurstLength = 0x24,
            GetPulseBurstLength = 0x25,
            SetPumpDutyFactor = 0x26,
            GetPumpDutyFactor = 0x27,
            SetAllPulseGeneratorParameters = 0x2C,
            GetAllPulseGeneratorParameters = 0x2D,
            RestartPulseGenerator = 0x2F,
            QueryStatusLinesAndAlarms = 0x50,
            QueryLaserTemperatures = 0x51,
            QueryLaserCurrents = 0x52,
            QueryPowerSupplyVoltages = 0x53,
            QueryHardwareInterface = 0x54,
            QueryOperatingHours = 0x55,
            QueryExternalPulseTriggerRepetitionRate = 0x56,
            QueryExtendedLaserCurrents = 0x57,
            SetLaserIntoDiagnosisState = 0x60,
            GetLaserSerialNumber = 0x62,
            GetLaserPartNumber = 0x63,
            GetLaserFirmwareDetails = 0x64,
            GetLaserDescription = 0x65,
        }
        /// <summary>
        /// Request payload layout per command: Item2 lists argument types in wire order, and null
        /// means the frame carries no payload. CreateCommandPacket reads only Item2. With sizes of
        /// 1, 2 and 4 bytes, SetAllPulseGeneratorParameters adds 2+4+4+2 = 12 payload bytes.
        /// </summary>
        public static readonly Dictionary<TrupulseNanoCommand, (int, Type[])> CommandArguments = new Dictionary<TrupulseNanoCommand, (int, Type[])>
    {
        { TrupulseNanoCommand.SetBaudRate, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.GetBaudRate, (0, null) },
        { TrupulseNanoCommand.SetControlMode, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetControlMode, (0, null) },
        { TrupulseNanoCommand.SetControlSignals, (1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.GetControlSignals, (0, null) },
        { TrupulseNanoCommand.SetAnalogCurrentSetPoint, (2, new[] { typeof(ushort), typeof(ushort) }) },
        { TrupulseNanoCommand.GetAnalogSignals, (1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.SetPulseWaveform, (1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.GetPulseWaveform, (0, null) },
        { TrupulseNanoCommand.SetPulseRate, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.GetPulseRate, (0, null) },
        { TrupulseNanoCommand.SetPulseBurstLength, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.GetPulseBurstLength, (0, null) },
        { TrupulseNanoCommand.SetPumpDutyFactor, (1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.GetPumpDutyFactor, (0, null) },
        { TrupulseNanoCommand.SetAllPulseGeneratorParameters, (4, new[] { typeof(ushort), typeof(uint), typeof(uint), typeof(ushort) }) },
        { TrupulseNanoCommand.GetAllPulseGeneratorParameters, (1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.RestartPulseGenerator, (1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.QueryStatusLinesAndAlarms, (0, null) },
        { TrupulseNanoCommand.QueryLaserTemperatures, (0, null) },
        { TrupulseNanoCommand.QueryLaserCurrents, (0, null) },
        { TrupulseNanoCommand.QueryPowerSupplyVoltages, (0, null) },
        { TrupulseNanoCommand.QueryHardwareInterface, (0, null) },
        { TrupulseNanoCommand.QueryOperatingHours, (0, null) },
        { TrupulseNanoCommand.QueryExternalPulseTriggerRepetitionRate, (0, null) },
        { TrupulseNanoCommand.QueryExtendedLaserCurrents, (0, null) },
        { TrupulseNanoCommand.SetLaserIntoDiagnosisState, (0, null) },
        { TrupulseNanoCommand.GetLaserSerialNumber, (0, null) },
        { TrupulseNanoCommand.GetLaserPartNumber, (0, null) },
        { TrupulseNanoCommand.GetLaserFirmwareDetails, (0, null) },
        { TrupulseNanoCommand.GetLaserDescription, (0, null) },
    };
        /// <summary>
        /// Reply payload layout used by ParseArguments. An Item1 of -1 means the single type in
        /// Item2 repeats across the whole payload. Any other Item1 is not read, and the Item2 types
        /// alone drive decoding, in order.
        /// </summary>
        public static readonly Dictionary<TrupulseNanoCommand, (int, Type[])> ResponseArguments = new Dictionary<TrupulseNanoCommand, (int, Type[])>
    {
        { TrupulseNanoCommand.SetBaudRate, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetBaudRate, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.SetControlMode, (2, new[] { typeof(byte), typeof(byte) }) },
        { TrupulseNanoCommand.GetControlMode, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.SetControlSignals, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetControlSignals, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.SetAnalogCurrentSetPoint, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetAnalogSignals, (3, new[] { typeof(byte), typeof(byte), typeof(ushort) }) },
        { TrupulseNanoCommand.SetPulseWaveform, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetPulseWaveform, (2, new[] { typeof(ushort), typeof(uint) }) },
        { TrupulseNanoCommand.SetPulseRate, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetPulseRate, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.SetPulseBurstLength, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetPulseBurstLength, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.SetPumpDutyFactor, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetPumpDutyFactor, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.SetAllPulseGeneratorParameters, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetAllPulseGeneratorParameters, (8, new[] { typeof(ushort), typeof(ushort), typeof(uint), typeof(uint), typeof(uint), typeof(ushort)}) },
        { TrupulseNanoCommand.RestartPulseGenerator, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.QueryStatusLinesAndAlarms, (-1, new[] { typeof(ushort) }) },
        { TrupulseNanoCommand.QueryLaserTemperatures, (2, new[] { typeof(ushort), typeof(ushort) }) },
        { TrupulseNanoCommand.QueryLaserCurrents, (2, new[] { typeof(ushort), typeof(ushort) }) },
        { TrupulseNanoCommand.QueryPowerSupplyVoltages, (2, new[] { typeof(ushort), typeof(ushort) }) },
        { TrupulseNanoCommand.QueryHardwareInterface, (4, new[] { typeof(ushort), typeof(ushort), typeof(ushort), typeof(ushort) }) },
        { TrupulseNanoCommand.QueryOperatingHours, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.QueryExternalPulseTriggerRepetitionRate, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.QueryExtendedLaserCurrents, (4, new[] { typeof(ushort), typeof(ushort), typeof(ushort), typeof(ushort) }) },
        { TrupulseNanoCommand.SetLaserIntoDiagnosisState, (1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetLaserSerialNumber, (1, new[] { typeof(uint) }) },
        { TrupulseNanoCommand.GetLaserPartNumber, (-1, new[] { typeof(byte) }) },
        { TrupulseNanoCommand.GetLaserFirmwareDetails, (6, new[] { typeof(ushort), typeof(ushort), typeof(ushort), typeof(ushort), typeof(uint), typeof(ushort) }) },
        { TrupulseNanoCommand.GetLaserDescription, (4, new[] { typeof(ushort), typeof(ushort), typeof(ushort), typeof(uint) })},
    };

        /// <summary>
        /// Holds one label per argument, in the same order as the types, for exactly the commands
        /// whose CommandArguments type array is non-null. Commands without arguments have no entry,
        /// so an indexer lookup for them throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<TrupulseNanoCommand, string[]> CommandArgumentDescriptions = new Dictionary<TrupulseNanoCommand, string[]>()
{
    {
        TrupulseNanoCommand.SetBaudRate,
        new[] { "RS-232 baud rate (9600,19200,38400,57600,115200)" }
    },
    {
        TrupulseNanoCommand.SetControlMode,
        new[] { "Control Interface Mode (0 - 7)" }
    },
    {
        TrupulseNanoCommand.SetControlSignals,
        new[] { "Control Signals (0: Laser Enable, 1: Pilot Laser Enable , 2: CW Pulse)" }
    },
    {
        TrupulseNanoCommand.SetAnalogCurrentSetPoint,
        new[] { "Set Point (0: Active current, 1: Simmer current)", "Set Point 2 (0-1000)" }
    },
    {
        TrupulseNanoCommand.GetAnalogSignals,
        new[] { "Get Point (0: Active current, 1: Simmer current)" }
    },
    {
        TrupulseNanoCommand.SetPulseWaveform,
        new[] { "Pulse waveform (0-63)" }
    },
    {
        TrupulseNanoCommand.SetPulseRate,
        new[] { "Pulse rate (1000-1000000 : Pulsed Mode , 0-99 : CW Mode , 100-100000 : CW-M Mode )" }
    },
    {
        TrupulseNanoCommand.SetPulseBurstLength,
        new[] { "Pulse burst length (0-1000000, 0 = continuous)" }
    },
    {
        TrupulseNanoCommand.SetPumpDutyFactor,
        new[] { "Pump Modulation duty factor (0-1000)" }
    },
    {
        TrupulseNanoCommand.SetAllPulseGeneratorParameters,
        new[] { "Pulse waveform (0-63)", "Pulse rate (0-1000000)", "Pulse burst length (0-1000000)", "Pump duty factor (0-1000)" }
    },
    {
        TrupulseNanoCommand.GetAllPulseGeneratorParameters,
        new[] { "Pulse waveform (0-63)" }
    },
    {
        TrupulseNanoCommand.RestartPulseGenerator,
        new[] { "Waveform (0-63)" }
    },
};
        private string _deviceId;
        public bool IsActivated_InAllLaserDevice = false;
        /// <summary>
        /// Passed unchanged as the timeout of every SendAndRecieve call.
        /// </summary>
        private const int TimeOut = 3000;

        /// <summary>
        /// One connection per device: built in the constructor, connected by ActivateDevice, closed
        /// by DeactivateDevice and used by SendandReceive. Outside simulation, sends therefore need
        /// a prior activation.
        /// </summary>
        private SocketConn _socketConn;

        public LaserDeviceTruPulseNano(string deviceId) : base()
        {
            _deviceId = deviceId;
            // IsSimul is read here, at construction, for the connection. ActivateDevice,
            // DeactivateDevice and SendandReceive read it again on each call.
            _socketConn = new SocketConn(deviceId, IsSimul);
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            Config = config as LaserTruPulseNanoConfig;
            return ActivateDevice();
        }

        protected override int DoDeactivate()
        {
            return DeactivateDevice();
        }

        public int ActivateDevice()
        {
            // In simulation this returns 0 before touching Config, so Config may be null there.
            if (IsSimul)
                return 0;
            // ConnConfig is cast with as, so a connection config of another type reaches Connect
            // as null.
            return _socketConn.Connect(Config.ConnConfig as SocketConnConfig);
        }

        public int DeactivateDevice()
        {
            if (IsSimul) return 0;
            return _socketConn.Close();
        }

        public Task<byte[]> SendandReceiveAsync(byte[] bytearray)
        {
            // Runs the blocking send-and-wait on a thread-pool thread so the caller can await it.
            return Task.Run(() => { return SendandReceive(bytearray); });
        }

        public byte[] SendandReceive(byte[] bytearray)
        {
            if (IsSimul)
            {
                // In simulation the request bytes themselves are returned as the reply, with no
                // I/O.
                return bytearray;
            }
            byte[] response = null;
            // Blocks for up to TimeOut. The result is whatever SendAndRecieve writes to its out
            // parameter.
            _socketConn.SendAndRecieve(bytearray, out response, TimeOut);
            return response;
        }
        /// <summary>
        /// Frame layout: 0x1B, length, 0x09, command, payload, 0x0D, checksum. An unknown command
        /// throws ArgumentException, while unparsable arguments encode as 0 rather than failing.
        /// Example: SetPulseRate with "20000" gives 1B 06 09 22 00 00 4E 20 0D C7.
        /// </summary>
        public byte[] CreateCommandPacket(TrupulseNanoCommand command, string[] arguments)
        {
            if (!CommandArguments.TryGetValue(command, out var cmdInfo))
            {
                throw new ArgumentException("Invalid command");
            }

            var argTypes = cmdInfo.Item2;

            if (arguments == null)
            {
                // A null argument array is treated as empty, so commands without arguments accept
                // null.
                arguments = new string[0];
            }
            if (argTypes == null)
            {
                // This fixed 6-byte frame ignores any supplied arguments. Its checksum input ends
                // in a 0x00 that CalculateChecksum skips. The result is therefore the sum of the
                // first five bytes; for GetBaudRate that is 0x1B+0x02+0x09+0x11+0x0D = 0x44.
                return new byte[]
                {
                    0x1B, 0x02, 0x09, (byte)command, 0x0D, CalculateChecksum(new byte[]
                    {
                        0x1B, 0x02, 0x09, (byte)command, 0x0D, 0x00
                    })
                };
            }

            if (argTypes.Length != arguments.Length)
            {
                // Every non-null type array in CommandArguments has at least one entry, so with
                // this table any count mismatch throws. This check also keeps arguments[i] below
                // within bounds.
                if (argTypes.Length != 0 ||
                    (arguments.Length != 0 && !(arguments.Length == 1 && string.IsNullOrEmpty(arguments[0]))))
                {
                    throw new ArgumentException("Argument count mismatch");
                }
            }

            var argumentBytes = new List<byte>();

            for (int i = 0; i < argTypes.Length; i++)
            {
                string arg = arguments[i];
                Type type = argTypes[i];

                if (type == typeof(byte))
                {
                    // Non-numeric text or values outside 0-255 fail the parse, so "300" is sent as
                    // 0.
                    if (byte.TryParse(arg, out byte parsed))
                    {
                        argumentBytes.Add(parsed);
                    }
                    else
                    {
                        argumentBytes.Add(0);
                    }
                }
                else if (type == typeof(ushort))
                {
                    ushort parsed = 0;
                    // TryParse leaves 0 on failure, so "70000" or "abc" is encoded as 00 00
                    // instead of throwing.
                    ushort.TryParse(arg, out parsed);
                    var bytes = BitConverter.GetBytes(parsed);
                    // BitConverter yields host byte order, and reversing it puts the most
                    // significant byte first on a little-endian host: 1000 = 0x03E8 becomes 03 E8.
                    // ParseSingle decodes replies in the same order.
                    Array.Reverse(bytes);
                    argumentBytes.AddRange(bytes);
                }
                else if (type == typeof(uint))
                {
                    uint parsed = 0;
                    uint.TryParse(arg, out parsed);
                    // For example, 1000000 = 0x000F4240 is sent as 00 0F 42 40, and a failed parse
                    // sends four zero bytes.
                    var bytes = BitConverter.GetBytes(parsed);
                    Array.Reverse(bytes);
                    argumentBytes.AddRange(bytes);
                }
                else
                {
                    // Any other type contributes a single 0 byte, matching GetTypeSize's one-byte
                    // fallback.
                    argumentBytes.Add(0);
                }
            }

            // The six extra bytes are the header, length, 0x09, command, CR and checksum.
            byte[] packet = new byte[argumentBytes.Count + 6];
            packet[0] = 0x1B;
            // Payload plus 2 equals total length minus 4, the same relation IsValidResponse
            // requires of replies. The largest payload, 12 bytes, gives 14.
            packet[1] = (byte)(argumentBytes.Count + 2);
            packet[2] = 0x09;
            packet[3] = (byte)command;

            if (argumentBytes.Count > 0)
                Array.Copy(argumentBytes.ToArray(), 0, packet, 4, argumentBytes.Count);

            packet[packet.Length - 2] = 0x0D; // CR
            // The checksum slot is still 0 here and is excluded from the sum anyway, so the
            // checksum covers the header through CR.
            packet[packet.Length - 1] = CalculateChecksum(packet); // CS
            return packet;
        }

        /// <summary>
        /// Adds every byte except the last in byte arithmetic, which wraps modulo 256 in the
        /// default unchecked context; a running total of 300 ends as 44. Callers pass the whole
        /// frame, including its checksum slot.
        /// </summary>
        private byte CalculateChecksum(byte[] packet)
        {
            byte checksum = 0;
            for (int i = 0; i < packet.Length - 1; i++)
            {
                checksum += packet[i];
            }
            return checksum;
        }

        public bool IsValidResponse(byte[] responsePacket)
        {
            // Six bytes is the smallest frame: header, length, two bytes, CR, checksum. A null
            // array throws NullReferenceException here.
            if (responsePacket.Length < 6)
                return false;
            byte header = responsePacket[0];
            byte length = responsePacket[1];
            byte cr = responsePacket[responsePacket.Length - 2];
            byte receivedChecksum = responsePacket[responsePacket.Length - 1];

            if (header != 0x1B || cr != 0x0D) return false;
            // For example, an 11-byte reply must carry 7 in its length byte.
            if (length != responsePacket.Length - 4) return false;

            // Uses the same sum as requests: all bytes but the last, so the CR is included.
            byte calculatedChecksum = CalculateChecksum(responsePacket);

            if (receivedChecksum != calculatedChecksum) return false;

            return true;
        }
        /// <summary>
        /// A reply gives its command byte, its raw payload, or an error name. Exactly one of
        /// Arguments and Error is non-null. The checks run in order: frame validity, then a zero
        /// frame number, then a zero command byte, then a normal reply.
        /// </summary>
        public (byte Command, byte[] Arguments, string Error) ParseResponse(byte[] responsePacket)
        {
            if (!IsValidResponse(responsePacket))
            {
                return (0, null, "Invalid response packet.");
            }

            // Replies have one byte more of header than requests: index 2 holds the frame number,
            // 3 a status code and 4 the command, so the payload starts at 5.
            byte frameNr = responsePacket[2];
            byte responseCheck = responsePacket[3];
            byte command = responsePacket[4];

            if (frameNr == 0)
            {
                // For example, status 4 gives "ChecksumError", while 9 has no ResponseCheck member
                // and gives "UnknownError".
                string responseError = Enum.GetName(typeof(ResponseCheck), responseCheck) ?? "UnknownError";
                return (command, null, responseError);
            }

            // A command byte of 0 marks a rejected command. The code is byte 5, named through
            // CommandCheck.
            if (command == 0)
            {
                byte commandCheck = responsePacket[5];
                // CommandCheck has no member 1, so code 1 is reported as "UnknownCommandError".
                string commandError = Enum.GetName(typeof(CommandCheck), commandCheck) ?? "UnknownCommandError";
                return (command, null, commandError);
            }

            // Byte 3 holds a code only in a frame-0 reply, so a frame-9 reply is normal whatever
            // it holds there.
            if (frameNr == 9)
            {
               
                // The payload is everything between the command byte and the trailing CR and
                // checksum. An 11-byte reply gives 11 - 7 = 4 bytes, copied from indices 5 to 8.
                int payloadLength = responsePacket.Length - 7;
                byte[] arguments = new byte[payloadLength];
                Array.Copy(responsePacket, 5, arguments, 0, payloadLength);
                return (command, arguments, null);
            }


            // Reached for any frame number other than 0 or 9, even when the frame itself is valid.
            return (command, null, "Unknown response error");
        }
        /// <summary>
        /// Decodes a payload from ParseResponse into boxed byte, ushort or uint values, most
        /// significant byte first. Every enum member has a ResponseArguments entry, so the empty
        /// result arises only for a command value cast from an undefined number.
        /// </summary>
        public object[] ParseArguments(TrupulseNanoCommand command, byte[] arguments)
        {
            if (!ResponseArguments.TryGetValue(command, out var info) || info.Item2 == null)
            {
                return new object[0];
            }

            List<object> parsed = new List<object>();
            int expectedCount = info.Item1;
            Type[] argTypes = info.Item2;

            if (expectedCount == -1)
            {
                Type repeatType = argTypes[0];
                int size = GetTypeSize(repeatType);
                // Integer division drops a trailing partial value. A 5-byte
                // QueryStatusLinesAndAlarms payload yields two ushorts and ignores the last byte.
                int repeatCount = arguments.Length / size;

                for (int i = 0; i < repeatCount; i++)
                {
                    parsed.Add(ParseSingle(arguments, i * size, repeatType));
                }
            }
            else
            {
                for (int i = 0, offset = 0; i < argTypes.Length; i++)
                {
                    Type type = argTypes[i];
                    int size = GetTypeSize(type);
                    // Stops at the first type that no longer fits, so a short payload yields fewer
                    // values and extra bytes are ignored. For example, GetPulseWaveform (ushort,
                    // uint) with a 4-byte payload returns only the ushort.
                    if (offset + size > arguments.Length) break;

                    parsed.Add(ParseSingle(arguments, offset, type));
                    offset += size;
                }
            }

            return parsed.ToArray();
        }

        /// <summary>
        /// Must agree with ParseSingle and the encoding in CreateCommandPacket. Any unlisted type
        /// counts as one byte, which ParseSingle reads as a byte.
        /// </summary>
        private int GetTypeSize(Type type)
        {
            if (type == typeof(byte) || type == typeof(char)) return 1;
            if (type == typeof(ushort)) return 2;
            if (type == typeof(uint)) return 4;
            return 1; // default fallback
        }
        private object ParseSingle(byte[] data, int offset, Type type)
        {
            if (type == typeof(byte)) return data[offset];
            if (type == typeof(ushort))
                return (ushort)((data[offset] << 8) | data[offset + 1]);
            if (type == typeof(uint))
                return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
            if (type == typeof(char))
                return (char)data[offset];
            return data[offset];
        }

        private bool CanCallLaserFunction()
        {
            throw new NotSupportedException();
        }

        public int LaserOn()
        {
            throw new NotSupportedException();
        }

        public int LaserOff()
        {
            throw new NotSupportedException();
        }

        public int PilotLaserOn()
        {
            throw new NotSupportedException();
        }

        public int PilotLaserOff()
        {
            throw new NotSupportedException();
        }

        public bool GetPilotLaserStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetLaserReady()
        {
            throw new NotSupportedException();
        }

        public bool GetPilotLaserSetBitStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetConnected()
        {
            throw new NotSupportedException();
        }

        public int SetData(int nTarget, int value)
        {
            throw new NotSupportedException();
        }

        public int ResetLaser()
        {
            throw new NotSupportedException();
        }

        public string GetControlMode()
        {
            throw new NotSupportedException();
        }

        public bool GetControlModeSetStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetEmissionStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetEStop()
        {
            throw new NotSupportedException();
        }

        public bool GetInitCommunication()
        {
            throw new NotSupportedException();
        }

        public bool GetLaserError()
        {
            throw new NotSupportedException();
        }

        public bool GetLaserResetSetBitStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetLaserStartSetBitStatus()
        {
            throw new NotSupportedException();
        }

        public string GetPowerCenter()
        {
            throw new NotSupportedException();
        }

        public string GetPowerRing()
        {
            throw new NotSupportedException();
        }

        public bool GetStartLaserSetBitStatus()
        {
            throw new NotSupportedException();
        }

        public bool GetWarningStatus()
        {
            throw new NotSupportedException();
        }
    }
}
