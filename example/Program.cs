// The host's part for one laser: register a LaserDevice with the LaserConfig read from a JSON
// file, activate it, run the commands given on the command line and print what comes back.
//   dotnet run --project example -- <config.json> on status off pilot-on pilot-off reset setdata <target> <value> deactivate
using System;
using System.IO;
using Aurora.Api.Manager;
using AuroraLaser;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Example <config.json> [on|off|pilot-on|pilot-off|status|reset|setdata <target> <value>|deactivate]...");
            return 2;
        }
        var config = JsonConvert.DeserializeObject<LaserConfig>(File.ReadAllText(args[0]), new StringEnumConverter());
        var laser = new LaserDevice("Laser1", null);
        var manager = new DeviceManager(Path.GetTempPath());
        manager.Register(laser, config);

        Console.WriteLine($"activate: {laser.Activate()}");
        for (int i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "on": Console.WriteLine($"on: {laser.LaserOn()}"); break;
                case "off": Console.WriteLine($"off: {laser.LaserOff()}"); break;
                case "pilot-on": Console.WriteLine($"pilot-on: {laser.PilotLaserOn()}"); break;
                case "pilot-off": Console.WriteLine($"pilot-off: {laser.PilotLaserOff()}"); break;
                case "reset": Console.WriteLine($"reset: {laser.ResetLaser()}"); break;
                case "setdata":
                    Console.WriteLine($"setdata {args[i + 1]} {args[i + 2]}: {laser.SetData(int.Parse(args[i + 1]), int.Parse(args[i + 2]))}");
                    i += 2;
                    break;
                case "status":
                    Console.WriteLine($"connected={Ask(laser.GetConnected)} ready={Ask(laser.GetLaserReady)} emission={Ask(laser.GetEmissionStatus)} " +
                        $"error={Ask(laser.GetLaserError)} warning={Ask(laser.GetWarningStatus)} pilot={Ask(laser.GetPilotLaserStatus)}");
                    break;
                case "deactivate": Console.WriteLine($"deactivate: {laser.Deactivate()}"); break;
                default: Console.Error.WriteLine($"unknown command {args[i]}"); return 2;
            }
        }
        return 0;
    }

    /// <summary>A driver that has no such state throws NotImplementedException or NotSupportedException: shown as "-".</summary>
    private static string Ask(Func<bool> query)
    {
        try
        {
            return query().ToString();
        }
        catch (Exception e) when (e is NotImplementedException || e is NotSupportedException)
        {
            return "-";
        }
    }
}
