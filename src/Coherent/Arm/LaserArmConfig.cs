/*
 * Supplies the device settings for the laser arm connection: one connection setting, which by
 * default is a UDP client socket with a 1000 ms response timeout.
 */
using Aurora.Api;
using Aurora.Api.DataType;
using Aurora.Api.Devices;

using PropertyTools.DataAnnotations;

using Newtonsoft.Json;

namespace AuroraLaser.Coherent.Arm
{
    public class LaserArmConfig : IDeviceConfig
    {
        [Category("Address")]
        public IConnConfig ConnConfig { get; set; }

        public LaserArmConfig()
        {
            // Each new instance, including the one from GetDefaultConfig, starts with the same
            // fixed address and port.
            ConnConfig = new SocketConnConfig()
            {
                Address = new SocketAddress()
                {
                    IpAddress = "10.10.16.80",
                    PortNumber = 5022,
                },
                Protocol = SocketProtocol.UDP_Client,
                ResponseTimeMS = 1000
            };
        }

        public static LaserArmConfig GetDefaultConfig()
        {
            return new LaserArmConfig();
        }
    }
}
