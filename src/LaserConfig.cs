/*
 * Holds the laser wrapper's settings: the laser type, an IO program number defaulting to "1", and
 * both socket and serial connection settings, which the constructor creates so neither starts out
 * null.
 */
using Aurora.Api.Devices;

namespace AuroraLaser
{
    public class LaserConfig : Aurora.Api.IDeviceConfig
    {
        protected Aurora.Api.Logger Log = new Aurora.Api.Logger("Laser");
        public Aurora.Api.IConnConfig ConnConfig {get; set;}

        public eLaserType LaserType { get; set; }

        [PropertyTools.DataAnnotations.Category("Trumpf_IO")] public string Program_No { get; set; } = "1";

        // Laser for Multiple LaserType Connection 
        public SocketConnConfig SocketConfig { get; set; }
        public SerialConnConfig SerialConfig { get; set; }
        public LaserConfig() 
        {
            SocketConfig = new SocketConnConfig();
            SerialConfig = new SerialConnConfig();
        }
    }
}
