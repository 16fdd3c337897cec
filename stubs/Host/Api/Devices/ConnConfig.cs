// Replacement for the host application's connection settings (Aurora.Api.Devices,
// Aurora.Api.DataType): plain settings classes the connections read.
using System.IO.Ports;

namespace Aurora.Api.DataType
{
    public class SocketAddress
    {
        public string IpAddress { get; set; } = "127.0.0.1";
        public int PortNumber { get; set; }
    }
}

namespace Aurora.Api.Devices
{
    using Aurora.Api.DataType;

    public enum SocketProtocol { Tcp, TcpServer, UDP, UDP_Client }

    public class SocketConnConfig : IConnConfig
    {
        public SocketAddress Address { get; set; } = new SocketAddress();
        public SocketProtocol Protocol { get; set; } = SocketProtocol.Tcp;
        public int ResponseTimeMS { get; set; } = 1000;
    }

    public class ModbusTcpIpConnConfig : IConnConfig
    {
        public SocketAddress Address { get; set; } = new SocketAddress { PortNumber = 502 };
        public byte Slave { get; set; } = 1;
    }

    public class SerialConnConfig : IConnConfig
    {
        /// <summary>The port opened is "COM" + PortNum.</summary>
        public int PortNum { get; set; } = 1;
        public int BaudRate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.None;
        public StopBits StopBits { get; set; } = StopBits.One;
        public int DataBits { get; set; } = 8;
        public int ReadTimeout { get; set; } = 1000;
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }
        public string NewLine { get; set; } = "\r";
    }
}
