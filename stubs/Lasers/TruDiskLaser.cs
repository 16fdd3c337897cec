// Stand-in for the laser hardware: Trumpf TruDisk on TCP. Each 6-byte telegram is 'R' or 'W', a
// signal number and a big-endian Int32 value; the answer is the same function and signal number
// with the signal's value. Writes set the write signals; LASER_READY is read as "no fault".
using System.Collections.Generic;

namespace StandIn
{
    public class TruDiskLaser : TcpStandIn
    {
        // Signal numbers of the driver's csWriteNodeNo / csReadNodeNo tables.
        private const int W_LASER_RESET = 0x01, R_LASER_READY = 0x02;

        private readonly Dictionary<int, int> _written = new Dictionary<int, int>();

        /// <summary>Any fault message; the laser is not ready while it is set. LASER_RESET clears it.</summary>
        public bool Fault { get; set; }

        public TruDiskLaser(int port) : base(port) { }

        /// <summary>The last value written to a write signal (0 if never written).</summary>
        public int Written(int signalNo)
        {
            lock (_written) return _written.TryGetValue(signalNo, out int v) ? v : 0;
        }

        protected override byte[] OnReceive(byte[] received)
        {
            var replies = new List<byte>();
            for (int i = 0; i + 6 <= received.Length; i += 6)
            {
                byte function = received[i], signal = received[i + 1];
                int value = (received[i + 2] << 24) | (received[i + 3] << 16) | (received[i + 4] << 8) | received[i + 5];
                if (function == (byte)'W')
                {
                    lock (_written) _written[signal] = value;
                    if (signal == W_LASER_RESET && value != 0) Fault = false;
                }
                else if (function == (byte)'R')
                    value = signal == R_LASER_READY && !Fault ? 1 : 0;
                else
                    continue;
                replies.AddRange(new[] { function, signal, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
            }
            return replies.ToArray();
        }
    }
}
