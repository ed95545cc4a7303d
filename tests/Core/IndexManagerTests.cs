/*
 * Runs the index manager against a local data server. It checks that toolbar index data arrives
 * once the global settings have come in, in the order of the TOOLBAR_INDICES list. The constructor
 * starts the server with port 0 and points a connection master at the port the server reports,
 * using a test login. Global settings and their received flag are saved in fields when the
 * instance is built. Dispose puts them back, unsubscribes the index manager, clears its connection
 * and stops the server, because these are static and shared by the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class IndexManagerTests : IDisposable
    {
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        /// <summary>
        /// Captured when the instance is built, before the test changes them, so Dispose can put
        /// them back.
        /// </summary>
        private readonly List<XmlNode> _settingsWere = GuiEnvironment.GlobalSettings;
        private readonly bool _receivedWere = GuiEnvironment.ReceivedGlobalSettings;

        public IndexManagerTests()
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
            IndexManager.Instance.UnsubscribeToUpdates();
            IndexManager.Instance.setConnectionMaster(null);
            GuiEnvironment.GlobalSettings = _settingsWere;
            GuiEnvironment.ReceivedGlobalSettings = _receivedWere;
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        [Fact]
        public void OnceTheSettingsArriveTheIndicesTheMarketPricesAreHandedOverInStripOrder()
        {
            List<IndicesData> received = null;
            IndexManager.ReceiveIndexData listener = data => received = data;
            IndexManager manager = IndexManager.Instance;
            manager.receiveIndexEvent += listener;
            try
            {
                // Marked as not received before subscribing. The settings are supplied only after
                // the subscription is made.
                GuiEnvironment.ReceivedGlobalSettings = false;
                manager.setConnectionMaster(_master);
                manager.SubscribeToUpdates();
                Assert.True(IndexManager.IsSubscribed);

                XmlDocument settings = new XmlDocument();
                // The unknown symbol is expected to be dropped. The hidden one stays, flagged
                // Hidden, and keeps Order 2. So Order is the position in the settings list, not in
                // the result.
                settings.LoadXml("<GLOBAL_SETTINGS><TOOLBAR_INDICES>" +
                    "<INDEX SYMBOL='SPY'/><INDEX SYMBOL='NOSUCHINDEX'/><INDEX SYMBOL='MSFT' HIDDEN='True'/>" +
                    "</TOOLBAR_INDICES></GLOBAL_SETTINGS>");
                GuiEnvironment.GlobalSettings = new List<XmlNode> { settings.DocumentElement };
                GuiEnvironment.ReceivedGlobalSettings = true;

                // Waits up to 15 seconds, polling every 20 ms, for the event handler to store a
                // list.
                Stopwatch watch = Stopwatch.StartNew();
                while (received == null && watch.ElapsedMilliseconds < 15000)
                {
                    System.Threading.Thread.Sleep(20);
                }

                Assert.NotNull(received);
                Assert.Equal(new[] { "SPY", "MSFT" }, received.Select(index => index.Symbol));
                Assert.Equal(new[] { 0, 2 }, received.Select(index => index.Order));
                Assert.Equal(new[] { false, true }, received.Select(index => index.Hidden));
            }
            finally
            {
                manager.receiveIndexEvent -= listener;
            }
        }
    }
}
