// Replacement for the host application's Modbus device (Aurora.Api.Devices.ModbusDevice): a Modbus
// TCP master (MBAP framing, function codes 1-6) written here, as no Modbus package is served.
using System;
using System.Net.Sockets;

namespace Aurora.Api.Devices
{
    public abstract class ModbusDevice : Device
    {
        private TcpClient _client;
        private byte _slave;
        private ushort _transaction;
        private readonly object _lock = new object();

        protected ModbusDevice(string deviceId)
        {
            DeviceId = deviceId;
            CommType = CommunicationType.MODBUS;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            var conn = config.ConnConfig as ModbusTcpIpConnConfig;
            try
            {
                DoDeactivate();
                _client = new TcpClient(conn.Address.IpAddress, conn.Address.PortNumber) { ReceiveTimeout = 1000, SendTimeout = 1000 };
                _slave = conn.Slave;
                IsCommError = false;
                return 0;
            }
            catch (Exception)
            {
                IsCommError = true;
                return -17000;
            }
        }

        protected override int DoDeactivate()
        {
            lock (_lock)
            {
                _client?.Dispose();
                _client = null;
            }
            return 0;
        }

        /// <summary>Sends one PDU and returns the reply PDU, or null on a transport error or an exception reply.</summary>
        private byte[] Transact(byte function, ushort address, ushort value)
        {
            lock (_lock)
            {
                if (_client == null) return null;
                try
                {
                    var stream = _client.GetStream();
                    ushort id = ++_transaction;
                    byte[] request = { (byte)(id >> 8), (byte)id, 0, 0, 0, 6, _slave, function,
                        (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
                    stream.Write(request, 0, request.Length);
                    var header = ReadExactly(stream, 7);
                    int length = (header[4] << 8 | header[5]) - 1;
                    var pdu = ReadExactly(stream, length);
                    if ((header[0] << 8 | header[1]) != id || pdu[0] != function) return null;
                    return pdu;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        private (int, bool[]) ReadBits(byte function, ushort start, ushort count)
        {
            var pdu = Transact(function, start, count);
            if (pdu == null) return (-1, new bool[count]);
            var values = new bool[count];
            for (int i = 0; i < count; i++)
                values[i] = (pdu[2 + i / 8] >> (i % 8) & 1) == 1;
            return (0, values);
        }

        private (int, ushort[]) ReadWords(byte function, ushort start, ushort count)
        {
            var pdu = Transact(function, start, count);
            if (pdu == null) return (-1, new ushort[count]);
            var values = new ushort[count];
            for (int i = 0; i < count; i++)
                values[i] = (ushort)(pdu[2 + 2 * i] << 8 | pdu[3 + 2 * i]);
            return (0, values);
        }

        protected (int, bool[]) ReadBitBlock(ushort start, ushort count) => ReadBits(1, start, count);
        protected (int, bool[]) ReadInputBitBlock(ushort start, ushort count) => ReadBits(2, start, count);
        protected (int, ushort[]) ReadWordBlock(ushort start, ushort count) => ReadWords(3, start, count);
        protected (int, ushort[]) ReadInputWordBlock(ushort start, ushort count) => ReadWords(4, start, count);

        protected int WriteBit(ushort address, bool value) => Transact(5, address, value ? (ushort)0xFF00 : (ushort)0) == null ? -1 : 0;
        protected int WriteWord(ushort address, short value) => Transact(6, address, (ushort)value) == null ? -1 : 0;
    }
}
