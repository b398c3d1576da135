// Stand-in for a public geo-IP lookup web service: GET /<ip> answers JSON.
// Serves http://127.0.0.1:PORT/<ip> from the small made-up range table ranges.csv shipped beside it.
// An IP not in the table answers 200 with empty country/region/time zone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public sealed class GeoRecord
{
    public string ip { get; set; } = "";
    public string country_name { get; set; } = "";
    public string region_name { get; set; } = "";
    public string time_zone { get; set; } = "";
}

public static class GeoIPService
{
    private sealed class Range { public uint Start, End; public string Country, Region, TimeZone; }

    private static List<Range> table;

    /// <summary>Starts serving on http://127.0.0.1:port/ ; dispose the result to stop.</summary>
    public static IDisposable Start(int port)
    {
        LoadTable();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(() => Serve(listener));
        return listener;
    }

    /// <summary>Looks an IPv4 address up in the table; unknown ones give empty fields.</summary>
    private static GeoRecord Lookup(string ip)
    {
        var record = new GeoRecord { ip = ip };
        if (!IPAddress.TryParse(ip, out IPAddress address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) return record;
        uint value = ToUInt(address);
        foreach (Range r in table)
        {
            if (value < r.Start || value > r.End) continue;
            record.country_name = r.Country; record.region_name = r.Region; record.time_zone = r.TimeZone;
            break;
        }
        return record;
    }

    private static async Task Serve(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; } // stopped
            try
            {
                string ip = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Trim('/'));
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Lookup(ip)));
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
            catch (Exception) { context.Response.Abort(); }
        }
    }

    private static void LoadTable()
    {
        if (table != null) return;
        var rows = new List<Range>();
        foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ranges.csv")))
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#')) continue;
            string[] f = line.Split(',');
            rows.Add(new Range { Start = ToUInt(IPAddress.Parse(f[0].Trim())), End = ToUInt(IPAddress.Parse(f[1].Trim())),
                Country = f[2].Trim(), Region = f[3].Trim(), TimeZone = f[4].Trim() });
        }
        table = rows;
    }

    private static uint ToUInt(IPAddress address)
    {
        byte[] b = address.GetAddressBytes();
        return (uint)b[0] << 24 | (uint)b[1] << 16 | (uint)b[2] << 8 | b[3];
    }
}
