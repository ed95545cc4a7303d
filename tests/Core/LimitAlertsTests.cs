/*
 * Runs a limit alerts manager against a local data server. It checks that an alert set on a price
 * the market data will reach goes off and marks the alert triggered. The server and the test's
 * MarketData read the same server data, so the test can look ahead at prices the server will
 * report. The constructor starts the server and points a connection master at it with a test
 * login. Dispose resets the connection and stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI.LimitAlerts;
using DataServer;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class LimitAlertsTests : IDisposable
    {
        private readonly ServerData _data = new ServerData(ServerFolder.Copy);
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public LimitAlertsTests()
        {
            _server = new Server(_data, 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
        }

        public void Dispose()
        {
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        [Fact]
        public void AnAlertSetAheadOfTheMovingPriceGoesOffWhenThePriceCrossesIt()
        {
            // The symbol that moves most in the next seconds; the alert waits for the price it
            // will reach then, in the direction it is moving.
            MarketData market = new MarketData(_data);
            DateTime now = DateTime.UtcNow;
            // Picks the symbol with the largest absolute move between now and four seconds ahead,
            // counting a missing price as 0. For example, a move from 10.0 to 10.6 beats one from
            // 20.0 to 20.1.
            string symbol = market.Symbols.Select(s => s["D_Symbol"])
                .OrderByDescending(s => Math.Abs((market.PriceAt(s, now.AddSeconds(4)) ?? 0) - (market.PriceAt(s, now) ?? 0))).First();
            double target = market.PriceAt(symbol, now.AddSeconds(4)).Value;
            // The direction decides which side the alert watches. Rising means it must go off at
            // or above the target, as the last assertion checks.
            bool rising = target > market.PriceAt(symbol, now).Value;

            LimitAlertsManager manager = new LimitAlertsManager(_master);
            XmlNode fired = null;
            // Each message goes back to HandleMessage before the test looks at it, so the manager
            // can update the alert's status. Only messages of type alert are stored.
            manager.MessageReceived += (type, message) =>
            {
                // As the main window does: the message goes back to the manager.
                manager.HandleMessage(type, message);
                if (type == "alert")
                    fired = message;
            };
            manager.StartListening();
            manager.Add(symbol, target, rising);

            Stopwatch watch = Stopwatch.StartNew();
            // Waits up to 20 seconds, polling every 20 ms.
            while (fired == null && watch.ElapsedMilliseconds < 20000)
                Thread.Sleep(20);

            Assert.NotNull(fired);
            LimitAlert alert = manager.Alerts.Single(a => a.Symbol == symbol);
            Assert.Equal(LimitAlert.TRIGGERED, alert.Status);
            Assert.NotNull(alert.Triggered);
            // The current price must have reached the target on the side chosen above.
            Assert.True(rising ? alert.CurrentPrice >= target : alert.CurrentPrice <= target);
            manager.StopListening();
        }
    }
}
