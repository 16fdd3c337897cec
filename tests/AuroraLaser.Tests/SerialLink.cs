using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace AuroraLaser.Tests
{
    /// <summary>
    /// Links ./COM&lt;n&gt; (where the serial drivers open "COM" + PortNum) to a stand-in's TCP port with socat.
    /// </summary>
    public sealed class SerialLink : IDisposable
    {
        private readonly Process _socat;
        private readonly string _link;

        public SerialLink(int portNum, int tcpPort)
        {
            _link = Path.GetFullPath("COM" + portNum);
            File.Delete(_link);
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={_link} tcp:127.0.0.1:{tcpPort}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(_link); i++) Thread.Sleep(20);
        }

        public void Dispose()
        {
            if (!_socat.HasExited) _socat.Kill();
            _socat.WaitForExit();
            File.Delete(_link);
        }
    }
}
