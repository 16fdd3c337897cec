// Stand-in for the laser hardware: starts one mode by hand.
//   dotnet run --project stubs/Lasers -- <mode> <port>
// A serial mode listens on TCP; link it to the driver's port with
//   socat pty,raw,echo=0,link=COM<n> tcp:127.0.0.1:<port>
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        private static readonly Dictionary<string, Func<int, IDisposable>> Modes = new Dictionary<string, Func<int, IDisposable>>(StringComparer.OrdinalIgnoreCase)
        {
            { "satsuma", port => new SatsumaLaser(port) },
            { "arm", port => new ArmLaser(port) },
            { "compact", port => new CompactLaser(port) },
            { "hyperrapid", port => new HyperRapidLaser(port) },
            { "rapidlx", port => new RapidLXLaser(port) },
            { "nl202", port => new NL202Laser(port) },
            { "ylpp", port => new YlppLaser(port) },
            { "yls", port => new YlsLaser(port) },
            { "ylpn", port => new YlpnLaser(port) },
            { "trudisk", port => new TruDiskLaser(port) },
            { "trupulsenano", port => new TruPulseNanoLaser(port) },
        };

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !Modes.TryGetValue(args[0], out var start))
            {
                Console.Error.WriteLine("usage: Lasers <mode> <port>; modes: " + string.Join(", ", Modes.Keys));
                return 2;
            }
            using (start(int.Parse(args[1])))
            {
                Console.WriteLine($"{args[0]} stand-in on port {args[1]}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
