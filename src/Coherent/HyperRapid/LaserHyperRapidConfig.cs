/*
 * Supplies the serial settings a HyperRapid device opens its port with: the constructor fills
 * ConnConfig with 19200 baud, 8N1, port 1 and a CR LF line ending, and GetDefaultConfig returns a
 * fresh instance.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora;
using System.IO.Ports;

namespace AuroraLaser.Coherent.HyperRapid
{
    public class LaserHyperRapidConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        public LaserHyperRapidConfig()
        {
            ConnConfig = new SerialConnConfig
            {
                BaudRate = 19200,
                DataBits = 8,
                StopBits = System.IO.Ports.StopBits.One,
                Parity = System.IO.Ports.Parity.None,
                PortNum = 1,
                NewLine = "\r\n"
            };
        }
        public static LaserHyperRapidConfig GetDefaultConfig()
        {
            return new LaserHyperRapidConfig();
        }
    }
}
