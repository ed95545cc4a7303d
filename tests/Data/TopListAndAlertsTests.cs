using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using DataServer;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// A top list request and an alert subscription sent through ConnectionMaster, signed in as the
    /// program does, to the data-server stand-in on a free loopback port; the answers are computed
    /// from the stand-in's MarketData.xml.
    /// </summary>
    public class TopListAndAlertsTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public TopListAndAlertsTests()
        {
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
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

        /// <summary>
        /// Records the order of callbacks in Calls and each batch of rows in Rows. A test can then
        /// check that metadata comes before data and take the batches one at a time.
        /// </summary>
        private class Listener : TopListRequest.Listener
        {
            public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
            public readonly BlockingCollection<List<RowData>> Rows = new BlockingCollection<List<RowData>>();

            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                Calls.Add("rows");
                Rows.Add(rows);
            }

            public void OnMetaData(TopListRequest.Token token)
            {
                Calls.Add("metadata");
            }

            public void OnDisconnect(TopListRequest.Token token)
            {
                Calls.Add("disconnect");
            }
        }

        /// <summary>
        /// Takes the next item, failing the test if nothing arrives within 15 s.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> collection)
        {
            T item;
            Assert.True(collection.TryTake(out item, WAIT_MS), "nothing arrived");
            return item;
        }

        [Fact]
        public void StreamingTopListRanksTheFilteredSymbolsAndKeepsSendingUntilCancelled()
        {
            TopListRequest request = new TopListRequest
            {
                Collaborate = "form=1&sort=MaxFCP&count=3&MinPrice=5",
                Streaming = true,
                SkipMetaData = false
            };
            // AddExtraColumn returns the wire name under which the FCP values appear in the rows.
            // The metadata check below ties that name to the FCP column.
            string changeKey = request.AddExtraColumn("FCP");
            Listener listener = new Listener();
            TopListRequest.Token token = request.Send(_master.SendManager, listener, "mine");

            // With SkipMetaData false, the metadata callback comes first, before any rows.
            Assert.Equal("metadata", Next(listener.Calls));
            Assert.Contains(token.GetMetaData().Columns, c => c.InternalCode == "FCP" && c.WireName == changeKey);
            Assert.Same(request, token.GetRequest());
            Assert.Equal("mine", token.GetClientInfo());
            // PLUG has the biggest change but costs less than 5 dollars.
            List<RowData> rows = Next(listener.Rows);
            // sort=MaxFCP with count=3 keeps the three largest changes among the symbols priced at
            // 5 or more, largest first.
            Assert.Equal(new[] { "NVDA", "AMD", "AAPL" }, rows.Select(r => CommonAlertFields.GetSymbol(r, "")));
            // The last argument compares the values rounded to 2 decimal places.
            Assert.Equal(4.80, rows[0].GetAsDouble(changeKey, 0), 2);
            // NVDA's price of the moment swings 0.7% (half its 15-minute change) around the file's 121.40.
            Assert.InRange(CommonAlertFields.GetPrice(rows[0], 0), 120.55, 122.25);

            // A second batch shows the request keeps streaming, and it still holds three rows.
            Assert.Equal(3, Next(listener.Rows).Count);
            token.Cancel();
            // Drains any batches already on their way when Cancel ran, 100 ms at a time, until
            // none arrives.
            while (listener.Rows.TryTake(out rows, 100))
            {
            }
            // Then 2.5 s with no rows checks that the server stopped sending.
            Assert.False(listener.Rows.TryTake(out rows, 2500), "rows arrived after the cancel");
        }

        [Fact]
        public void AlertSubscriptionSendsTheSymbolsThatMeetTheAlertAndTheFilters()
        {
            // form=0 with Sh_NHP=on asks for the NHP alert, MinPrice=5 drops cheaper symbols, and
            // show0=D_Name adds the company name column.
            StreamingAlerts alerts = new StreamingAlertsManager(_master.SendManager).GetAlerts("form=0&Sh_NHP=on&MinPrice=5&show0=D_Name", false);
            BlockingCollection<string> events = new BlockingCollection<string>();
            BlockingCollection<List<RowData>> data = new BlockingCollection<List<RowData>>();
            // Handlers are attached before Start, so neither the config event nor the first data
            // can be missed.
            alerts.StreamingAlertsConfig += source => events.Add("config");
            alerts.StreamingAlertsData += (rows, source) => data.Add(rows);
            alerts.Start();

            // The config event comes first, and by then Columns holds the requested D_Name column.
            Assert.Equal("config", Next(events));
            Assert.Contains(alerts.Columns, c => c.InternalCode == "D_Name");
            // NVDA and PLUG are at the top of their range; PLUG costs less than 5 dollars.
            List<RowData> alert = Next(data);
            // Single() fails the test if the first batch holds any row besides NVDA's.
            Assert.Equal("NVDA", CommonAlertFields.GetSymbol(alert.Single(), ""));
            Assert.Equal("NHP", CommonAlertFields.GetAlertType(alert[0], ""));
            Assert.Equal("NVIDIA Corporation", CommonAlertFields.GetCompanyName(alert[0], ""));
            Assert.NotNull(CommonAlertFields.GetTime(alert[0]));
            alerts.Stop();
        }
    }
}
