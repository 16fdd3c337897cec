/*
 * Holds the TruDisk device's settings, which are only the connection settings, and these default
 * to a new SocketConnConfig that ActivateDevice hands to the socket connection.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;

using System.Security.AccessControl;

namespace AuroraLaser.Trumpf.TruDisk
{
    public class LaserTruDiskConfig : IDeviceConfig
    {
        [Category("Common")]
        public IConnConfig ConnConfig { get; set; }
        public LaserTruDiskConfig()
        {
            ConnConfig = new SocketConnConfig();
        }
       
        /// <summary>
        /// Returns a new instance on each call, so changing one default does not affect another.
        /// </summary>
        public static LaserTruDiskConfig GetDefaultConfig()
        {
            return new LaserTruDiskConfig();
        }
    }
}
