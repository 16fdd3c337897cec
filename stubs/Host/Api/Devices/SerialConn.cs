// Replacement for the host application's serial connection (Aurora.Api.Devices.SerialConn) on
// System.IO.Ports: port "COM" + PortNum with the settings of SerialConnConfig.
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;

namespace Aurora.Api.Devices
{
    public class SerialConn
    {
        protected Logger Log;
        private SerialPort _port;

        public SerialConn(string deviceId, bool isSimul) : this(deviceId, isSimul, null) { }

        public SerialConn(string deviceId, bool isSimul, Logger logger)
        {
            Log = logger ?? new Logger(deviceId);
        }

        public int Open(SerialConnConfig config)
        {
            try
            {
                Close();
                _port = new SerialPort("COM" + config.PortNum, config.BaudRate, config.Parity, config.DataBits, config.StopBits)
                {
                    ReadTimeout = config.ReadTimeout > 0 ? config.ReadTimeout : 1000,
                    WriteTimeout = 1000,
                    NewLine = string.IsNullOrEmpty(config.NewLine) ? "\r" : config.NewLine,
                    Encoding = Encoding.ASCII,
                };
                _port.Open();
                try
                {
                    _port.DtrEnable = config.DtrEnable;
                    _port.RtsEnable = config.RtsEnable;
                }
                catch (System.IO.IOException) { } // a pty (the stand-in's link) has no modem lines
                return 0;
            }
            catch (Exception e)
            {
                Log.E(e.Message, "Open");
                _port = null;
                return -1;
            }
        }

        public int Close()
        {
            try
            {
                _port?.Close();
            }
            catch (Exception e)
            {
                Log.E(e.Message, "Close");
            }
            _port = null;
            return 0;
        }

        public bool IsPortOpen() => _port != null && _port.IsOpen;

        public bool IsConnected() => IsPortOpen();

        public bool Write(string text)
        {
            if (!IsPortOpen()) return false;
            try
            {
                _port.Write(text);
                return true;
            }
            catch (Exception e)
            {
                Log.E(e.Message, "Write");
                return false;
            }
        }

        public bool Write(byte[] buffer, int length)
        {
            if (!IsPortOpen()) return false;
            try
            {
                _port.Write(buffer, 0, length);
                return true;
            }
            catch (Exception e)
            {
                Log.E(e.Message, "Write");
                return false;
            }
        }

        /// <summary>Sends text as given and returns the next line (NewLine of the config), or null on timeout.</summary>
        public string WriteAndReadLine(string text)
        {
            if (!IsPortOpen()) return null;
            try
            {
                _port.DiscardInBuffer();
                _port.Write(text);
                return _port.ReadLine();
            }
            catch (Exception e)
            {
                Log.E(e.Message, "WriteAndReadLine");
                return null;
            }
        }

        /// <summary>Sends text and reads up to and including the terminator; false on timeout.</summary>
        public bool ReadExisting(string send, out string reply, char terminator)
        {
            reply = string.Empty;
            if (!IsPortOpen()) return false;
            try
            {
                _port.DiscardInBuffer();
                _port.Write(send);
                var sb = new StringBuilder();
                char c;
                do
                {
                    c = (char)_port.ReadChar();
                    sb.Append(c);
                } while (c != terminator);
                reply = sb.ToString();
                return true;
            }
            catch (Exception e)
            {
                Log.E(e.Message, "ReadExisting");
                return false;
            }
        }

        /// <summary>
        /// Waits up to the read timeout for data, then reads until the line stays quiet for 50 ms or
        /// the buffer is full. Returns the byte count (0 on timeout).
        /// </summary>
        public int Read(byte[] buffer)
        {
            if (!IsPortOpen()) return 0;
            int count = 0;
            var sw = Stopwatch.StartNew();
            try
            {
                while (count == 0 && sw.ElapsedMilliseconds < _port.ReadTimeout)
                {
                    if (_port.BytesToRead == 0) { System.Threading.Thread.Sleep(5); continue; }
                    count += _port.Read(buffer, count, Math.Min(_port.BytesToRead, buffer.Length - count));
                }
                var quiet = Stopwatch.StartNew();
                while (count > 0 && count < buffer.Length && quiet.ElapsedMilliseconds < 50)
                {
                    if (_port.BytesToRead == 0) { System.Threading.Thread.Sleep(5); continue; }
                    count += _port.Read(buffer, count, Math.Min(_port.BytesToRead, buffer.Length - count));
                    quiet.Restart();
                }
            }
            catch (Exception e)
            {
                Log.E(e.Message, "Read");
            }
            return count;
        }
    }

    /// <summary>A device that owns one serial connection.</summary>
    public abstract class SerialPortDevice : Device
    {
        protected Logger Log;
        private readonly SerialConn _conn;

        protected SerialPortDevice(string deviceId)
        {
            DeviceId = deviceId;
            CommType = CommunicationType.Serial;
            Log = new Logger(deviceId);
            _conn = new SerialConn(deviceId, false, Log);
        }

        protected bool IsPortOpen() => _conn.IsPortOpen();
        protected int Open(SerialConnConfig config) => _conn.Open(config);
        protected int Close() => _conn.Close();
        protected int Read(byte[] buffer) => _conn.Read(buffer);
        protected string WriteAndReadLine(string text) => _conn.WriteAndReadLine(text);
    }
}
