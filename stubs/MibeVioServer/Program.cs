// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;
using System.Threading;

namespace MibeVioServer
{
    /// <summary>
    /// Stand-in for the MibeVio brokerage's REST API and its sign-in service, on 127.0.0.1.
    /// Usage: MibeVioServer.exe [--port N] [--app KEY:SECRET]... [--user NAME:PASSWORD]... [--step-ms N]
    /// Defaults: port 5095, the application key stand-in-key:stand-in-secret, the users
    /// trader:trader and DEMO:DEMO (those of the data-server stand-in), a market step every
    /// second. The MIBEVIO global setting names it (API_HOST_SANDBOX, API_HOST_PRODUCTION,
    /// AUTHORIZATION_URL http://127.0.0.1:5095/authorize) and gives the application key
    /// (SANDBOX_KEY/SANDBOX_SECRET, PRODUCTION_KEY/PRODUCTION_SECRET).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5095;
            var stepMs = 1000;
            var applications = new Dictionary<string, string>();
            var users = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var pair = args[i + 1].Split(new[] { ':' }, 2);
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--app":
                        applications[pair[0]] = pair.Length > 1 ? pair[1] : "";
                        break;
                    case "--user":
                        users[pair[0]] = pair.Length > 1 ? pair[1] : "";
                        break;
                    case "--step-ms":
                        stepMs = int.Parse(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }
            if (applications.Count == 0)
            {
                applications["stand-in-key"] = "stand-in-secret";
            }
            if (users.Count == 0)
            {
                users["trader"] = "trader";
                users["DEMO"] = "DEMO";
            }

            using (var market = new Market(TimeSpan.FromMilliseconds(stepMs)))
            using (var service = new MibeVioService(new SignInDesk(applications, users), new Brokerage(market)))
            {
                service.Start(port);
                Console.WriteLine("MibeVio stand-in listening on http://127.0.0.1:" + service.Port + "/");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
