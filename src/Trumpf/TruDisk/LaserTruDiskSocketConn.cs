using Aurora.Api.Devices;

namespace AuroraLaser.Trumpf.TruDisk
{
    /// <summary>
    /// TCP link to the disk laser. Every signal read or write is one 6-byte telegram: 'R' or 'W',
    /// the signal number (csReadNodeNo or csWriteNodeNo), then the value as a big-endian Int32
    /// (0 in a read). The laser answers with the same function and signal number and the signal's
    /// value, so LASER_ON written with 1 becomes 57 02 00 00 00 01 both ways.
    /// </summary>
    public class LaserTruDiskSocketConn : SocketConn
    {
        private const byte READ = (byte)'R';
        private const byte WRITE = (byte)'W';
        /// <summary>
        /// Receive timeout in milliseconds, used for every telegram.
        /// </summary>
        private const int TimeOut = 1000;

        public LaserTruDiskSocketConn(string deviceId, bool isSimul, SocketProtocol protocol, bool isServerStarted) : base(deviceId, isSimul, protocol)
        {
        }

        /// <summary>
        /// 0 when the laser accepted the connection, otherwise the connection's error code.
        /// </summary>
        public int Open(SocketConnConfig config)
        {
            return Connect(config);
        }

        public void DisConnect()
        {
            Close();
        }

        public int SetLaserOn(bool isOn)
        {
            return SetData(csWriteNodeNo.LASER_ON, isOn ? 1 : 0);
        }

        /// <summary>
        /// Writes one write-table signal. Returns 1 when the laser echoes the value, -2000 when it
        /// answers with another value and -17000 when no matching answer comes.
        /// </summary>
        public int SetData(int signalNo, int value)
        {
            int readBack;
            if (!SendTelegram(WRITE, signalNo, value, out readBack))
                return -17000;

            if (readBack != value)
                return -2000;

            return 1;
        }

        /// <summary>
        /// Reads the LASER_READY signal; false also when the read fails.
        /// </summary>
        public bool GetLaserReady()
        {
            int value;
            return SendTelegram(READ, csReadNodeNo.LASER_READY, 0, out value) && value != 0;
        }

        public bool GetConnected()
        {
            return IsConnected();
        }

        /// <summary>
        /// Sends one telegram and reads one back. A reply of another length, function or signal
        /// number is rejected, so an answer to some other signal is never taken as this one's.
        /// </summary>
        private bool SendTelegram(byte function, int signalNo, int value, out int replyValue)
        {
            replyValue = 0;
            var telegram = new byte[] { function, (byte)signalNo, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

            byte[] reply;
            if (SendAndRecieve(telegram, out reply, TimeOut) != 0 || reply == null || reply.Length != telegram.Length)
                return false;

            if (reply[0] != function || reply[1] != telegram[1])
                return false;

            replyValue = (reply[2] << 24) | (reply[3] << 16) | (reply[4] << 8) | reply[5];
            return true;
        }
    }
}
