// Stand-in for the laser hardware: Trumpf TruPulse nano on TCP, raw command frames
// 1B, length, 09, command, big-endian arguments, 0D, checksum (byte sum of all before it).
// A reply is 1B, length, 09, 00, command, payload, 0D, checksum. Set commands store their
// argument and answer 01; get commands answer the stored value; any other command is answered
// with frame number 0 and code 0 (command not supported).
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public class TruPulseNanoLaser : TcpStandIn
    {
        // Set command -> the get command that reads its value back (driver's TrupulseNanoCommand).
        private static readonly Dictionary<byte, byte> Setters = new Dictionary<byte, byte>
        {
            { 0x10, 0x11 }, // baud rate (uint)
            { 0x22, 0x23 }, // pulse rate (uint)
            { 0x24, 0x25 }, // pulse burst length (uint)
        };

        private readonly Dictionary<byte, byte[]> _values = new Dictionary<byte, byte[]>
        {
            { 0x11, new byte[] { 0x00, 0x01, 0xC2, 0x00 } }, // 115200
            { 0x23, new byte[4] },
            { 0x25, new byte[4] },
        };

        public TruPulseNanoLaser(int port) : base(port) { }

        protected override byte[] OnReceive(byte[] received)
        {
            if (received.Length < 6 || received[0] != 0x1B || received[1] != received.Length - 4)
                return Frame(0x00, 0x03, new byte[0]); // stop byte error
            if (received[received.Length - 1] != Sum(received))
                return Frame(0x00, 0x04, new byte[0]); // checksum error

            byte command = received[3];
            var args = received.Skip(4).Take(received.Length - 6).ToArray();
            lock (_values)
            {
                if (Setters.TryGetValue(command, out byte getter) && args.Length == _values[getter].Length)
                {
                    _values[getter] = args;
                    return Frame(0x09, 0x00, new byte[] { command, 0x01 });
                }
                if (_values.TryGetValue(command, out byte[] value))
                    return Frame(0x09, 0x00, new[] { command }.Concat(value).ToArray());
            }
            return Frame(0x00, 0x00, new byte[0]);
        }

        private static byte[] Frame(byte frameNr, byte check, byte[] body)
        {
            var frame = new List<byte> { 0x1B, (byte)(body.Length + 2), frameNr, check };
            frame.AddRange(body);
            frame.Add(0x0D);
            frame.Add(0x00);
            var bytes = frame.ToArray();
            bytes[bytes.Length - 1] = Sum(bytes);
            return bytes;
        }

        /// <summary>Byte sum of every byte but the last (the checksum slot).</summary>
        private static byte Sum(byte[] frame)
        {
            byte sum = 0;
            for (int i = 0; i < frame.Length - 1; i++) sum += frame[i];
            return sum;
        }
    }
}
