using System;
using System.IO;
using System.Threading;
using CyleNia.ServerConnection;
using DalneVia.Clients.MarketData;
using DalneViaServer;
using Xunit;

namespace Tests.DalneVia
{
    /// <summary>
    /// Starts the DalneVia stand-in in this process, on a free port of 127.0.0.1, with one user
    /// entitled to market data, and signs that user in through the program's MarketDataClient,
    /// as the main program does after its own login. The client is a process-wide singleton, so
    /// every DalneVia test shares this one.
    /// </summary>
    public sealed class DalneViaStandIn : IDisposable
    {
        // The program signs in to both services as one user, and every LoginManager login writes
        // the session's user (TIUserSession), also the late login of another test's connection.
        // So the stand-in knows the user the data-server tests sign in with.
        public const string USER = "trader";
        public const string PASSWORD = "trader";

        public DalneViaStandIn()
        {
            Market = MarketBook.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market-data.csv"));
            Market.Start(TimeSpan.FromMilliseconds(100));
            Service = new DalneViaService(Market, new System.Collections.Generic.Dictionary<string, string> { { USER, PASSWORD } }, new[] { USER });
            Service.Start(0);

            TIUserSession.UserName = USER;
            TIUserSession.Password = PASSWORD;
            if (MarketDataClient.Created)
            {
                // A main-form test ran first and its client (one a process) reaches another endpoint.
                MarketDataClient.Instance.Disconnect();
                typeof(MarketDataClient).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            }
            MarketDataClient.Create(Endpoint, "", "test-api-key", 0, 0, false, false);
            // Signed in before any test runs, as the program is before its windows open: a halt
            // check asked before the logon gets no answer, and the trade waiting on it never goes out.
            WaitFor(() => MarketDataClient.Instance.Connected, TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// The service endpoint as the BROKER_SERVICES/SERVICE_ENDPOINT setting names it.
        /// </summary>
        public string Endpoint => "http://127.0.0.1:" + Service.Port;

        public MarketBook Market { get; }
        public DalneViaService Service { get; private set; }

        /// <summary>
        /// Takes the service down, dropping its sockets and tokens, and brings a new one up on the
        /// same port over the same market.
        /// </summary>
        public void RestartService()
        {
            var port = Service.Port;
            Service.Dispose();
            Service = new DalneViaService(Market, new System.Collections.Generic.Dictionary<string, string> { { USER, PASSWORD } }, new[] { USER });
            Service.Start(port);
        }

        /// <summary>
        /// Waits until the condition holds, for at most the timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            MarketDataClient.Instance.Disconnect();
            Service.Dispose();
            Market.Dispose();
        }
    }

    [CollectionDefinition("DalneVia")]
    public class DalneViaCollection : ICollectionFixture<DalneViaStandIn>
    {
    }
}
