/*
 * Holds the laser's connection settings. A new instance, and so GetDefaultConfig, starts with a
 * SocketConnConfig, which the device casts back when connecting.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Newtonsoft.Json;
using PropertyTools.DataAnnotations;

namespace AuroraLaser.Trumpf.TruPulseNano
{
    public class LaserTruPulseNanoConfig : IDeviceConfig
    {
        [Category("Common")]
        public IConnConfig ConnConfig { get; set; }
        public LaserTruPulseNanoConfig()
        {
            ConnConfig = new SocketConnConfig();
        }

        public static LaserTruPulseNanoConfig GetDefaultConfig()
        {
            return new LaserTruPulseNanoConfig();
        }
    }
}
