/*
 * Holds the connection settings for this laser; each new instance, including the one
 * GetDefaultConfig returns, starts with serial defaults.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO.Ports;

namespace AuroraLaser.IPG.YLPN
{
    public class LaserYLPNConfig : IDeviceConfig
    {
        [PropertyTools.DataAnnotations.Category("Common")]
        public IConnConfig ConnConfig { get; set; }

        public LaserYLPNConfig()
        {
            // LaserDeviceYLPN casts this to SerialConnConfig when it opens, so any other
            // IConnConfig type becomes null there.
            ConnConfig = new SerialConnConfig()
            {
                BaudRate = 19200,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                PortNum = 1,
                NewLine = "\r\n"
            };
        }

        public static LaserYLPNConfig GetDefaultConfig()
        {
            return new LaserYLPNConfig();
        }
    }
}
