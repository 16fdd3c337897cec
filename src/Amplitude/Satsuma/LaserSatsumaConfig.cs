using Aurora.Api.Devices;

namespace AuroraLaser.Amplitude.Satsuma
{

    public class LaserSatsumaConfig : Aurora.Api.IDeviceConfig
    {
        public Aurora.Api.IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// With the default of 5, the sixth consecutive failed scan marks a comm error.
        /// </summary>
        public int RetryCount { get; set; } = 5;
        public int ScanIntervalMS { get; set; } = 100;

        public LaserSatsumaConfig()
        {
            ConnConfig = new Aurora.Api.Devices.ModbusTcpIpConnConfig();
            (ConnConfig as ModbusTcpIpConnConfig).Address.IpAddress = "127.0.0.1";
            (ConnConfig as ModbusTcpIpConnConfig).Address.PortNumber = 502;
            (ConnConfig as ModbusTcpIpConnConfig).Slave = 1;
        }

        public static LaserSatsumaConfig GetDefaultConfig()
        {
            return new LaserSatsumaConfig();
        }
    }
}
