using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DalneViaServer
{
    /// <summary>
    /// Stand-in for the DalneVia broker and market-data services, on 127.0.0.1.
    /// Usage: DalneViaServer.exe [--port N] [--user NAME:PASSWORD]...
    ///        [--data market-data.csv] [--step-ms N]
    /// Defaults: port 5090, the users trader:trader and DEMO:DEMO (those of the data-server
    /// stand-in) with no market-data entitlement (a paid service: only a test's own call to
    /// DalneViaService entitles a user), the market file beside the exe (its symbols priced from
    /// the data-server stand-in's DataServerData/MarketData.xml there), a market step every 500 ms. The program's BROKER_SERVICES/SERVICE_ENDPOINT setting names it as
    /// http://127.0.0.1:5090 (the http:// tells the clients to use http and ws, not TLS).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5090;
            var stepMs = 500;
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market-data.csv");
            var passwords = new Dictionary<string, string>();
            var entitled = new List<string>();

            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--user":
                        var user = args[i + 1].Split(new[] { ':' }, 2);
                        passwords[user[0]] = user.Length > 1 ? user[1] : "";
                        break;
                    case "--data":
                        dataFile = args[i + 1];
                        break;
                    case "--step-ms":
                        stepMs = int.Parse(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }
            if (passwords.Count == 0)
            {
                // The users the data-server stand-in signs in.
                passwords["trader"] = "trader";
                passwords["DEMO"] = "DEMO";
            }

            var market = MarketBook.Load(dataFile);
            market.Start(TimeSpan.FromMilliseconds(stepMs));
            var service = new DalneViaService(market, passwords, entitled);
            service.Start(port);
            Console.WriteLine("DalneVia stand-in listening on http://127.0.0.1:" + service.Port + "/");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            service.Dispose();
            market.Dispose();
            return 0;
        }
    }
}
