// Stand-in for a public geo-IP lookup web service: `dotnet run --project stubs/GeoIP -- PORT`.
using System;
using System.Threading;

internal static class GeoIPProgram
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: GeoIP PORT");
            return 2;
        }
        using (GeoIPService.Start(port))
        {
            Console.WriteLine("GeoIP listening on http://127.0.0.1:" + port + "/");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
        }
        return 0;
    }
}
