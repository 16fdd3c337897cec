/*
 * Configuration of the YLPP driver, holding only its connection settings, which default to a
 * SocketConnConfig.
 */
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraLaser.IPG.YLPP
{
    public class LaserYLPPConfig : IDeviceConfig
    {
        [PropertyTools.DataAnnotations.Category("Common")]
        public IConnConfig ConnConfig { get; set; }

        public LaserYLPPConfig()
        {
            // LaserDeviceYLPP casts this to SocketConnConfig with as, so any other IConnConfig
            // reaches Open as null.
            ConnConfig = new SocketConnConfig();
        }

        public static LaserYLPPConfig GetDefaultConfig()
        {
            return new LaserYLPPConfig();
        }
    }
}
