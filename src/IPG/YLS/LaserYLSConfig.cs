/*
 * Configuration of the YLS driver, holding only its connection settings, which default to a
 * SocketConnConfig.
 */
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraLaser.IPG.YLS
{
    public class LaserYLSConfig : IDeviceConfig
    {
        [PropertyTools.DataAnnotations.Category("Common")]
        public IConnConfig ConnConfig { get; set; }

        public LaserYLSConfig()
        {
            // LaserDeviceYLS casts this to SocketConnConfig with as, so any other IConnConfig
            // reaches Open as null.
            ConnConfig = new SocketConnConfig();
        }

        public static LaserYLSConfig GetDefaultConfig()
        {
            return new LaserYLSConfig();
        }
    }
}
