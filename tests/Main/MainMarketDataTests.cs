using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;
using DalneViaServer;
using Xunit;

namespace Tests.Main
{
    /// <summary>
    /// The main program's market-data client at sign-in: it is made against the broker services
    /// that the server's global settings name (here a DalneVia stand-in on a port of its own, with
    /// trader entitled by the test's own call), logs on there and opens the feed.
    /// </summary>
    [Collection("Windows")]
    public class MainMarketDataTests
    {
        [Fact]
        public void TheSignInsClientReachesTheBrokerServicesOfTheGlobalSettings()
        {
            using (MarketBook market = MarketBook.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market-data.csv")))
            using (DalneViaService service = new DalneViaService(market, new Dictionary<string, string> { { "trader", "trader" } }, new[] { "trader" }))
            using (MainProgram program = new MainProgram())
            {
                service.Start(0);
                string settingsFile = Path.Combine(program.Data.Folder, "GlobalSettings.xml");
                XmlDocument settings = new XmlDocument();
                settings.Load(settingsFile);
                settings.SelectSingleNode("//BROKER_SERVICES/SERVICE_ENDPOINT").InnerText = "http://127.0.0.1:" + service.Port;
                settings.Save(settingsFile);
                // As at the program's start: no client, no settings and no token yet (a process
                // holds one client, which an earlier test may have made).
                if (MarketDataClient.Created)
                {
                    MarketDataClient.Instance.Disconnect();
                    typeof(MarketDataClient).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                }
                GuiEnvironment.ReceivedGlobalSettings = false;
                TIUserSession.TokenDateTime = null;
                try
                {
                    program.Run(() =>
                    {
                        Assert.True(MainProgram.PumpUntil(() => MarketDataClient.Created && MarketDataClient.Instance.Connected), MarketDataClient.Created ? MarketDataClient.Instance.Status : "no client");
                        Assert.False(string.IsNullOrEmpty(MarketDataClient.Instance.AccessToken));
                        Assert.Equal(MarketDataClient.Instance.AccessToken, TIUserSession.Token);
                    });
                }
                finally
                {
                    if (MarketDataClient.Created)
                        MarketDataClient.Instance.Disconnect();
                }
            }
        }
    }
}
