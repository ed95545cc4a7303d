/*
 * Writes a five-minute bar file for one symbol into a copied data folder before starting a local
 * Server on it. The first test opens a Charts window and waits for the candles. It then swaps in a
 * list of orders and checks which ones become price lines. The second test waits for a
 * CompareCount window to count the alerts of two strategies. GuiEnvironment.CurrentOrders is
 * static: its list is captured when the test object is built and put back in Dispose, before the
 * charts close, the connection resets and the bar file is deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// The classic chart windows against the data-server stand-in: the candles of a symbol with
    /// the user's working orders on top of them, and the compare count of alert strategies.
    /// </summary>
    [Collection("Windows")]
    public class ChartsTests : IDisposable
    {
        /// <summary>
        /// The bar file name is built from this symbol plus "_5". The chart is given it in lower
        /// case and must report it in upper case.
        /// </summary>
        private const string SYMBOL = "ZZCHART";

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly string _bars;
        /// <summary>
        /// Holds the shared list as it was before a test replaces it.
        /// </summary>
        private readonly List<RowData> _orders = GuiEnvironment.CurrentOrders;

        public ChartsTests()
        {
            string data = ServerFolder.Copy;
            Directory.CreateDirectory(Path.Combine(data, "Bars"));
            _bars = Path.Combine(data, "Bars", SYMBOL + "_5.csv");
            // Three five-minute bars, written out of order: the chart shows them by time.
            File.WriteAllLines(_bars, new[]
            {
                "1700000600,10.2,10.6,10.1,10.5,3000",
                "1700000000,10.0,10.3,9.9,10.1,1000",
                "1700000300,10.1,10.4,10.0,10.2,2000",
            });
            // The server is created only after the bar file exists in its data folder.
            _server = new Server(new ServerData(data), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
        }

        public void Dispose()
        {
            GuiEnvironment.CurrentOrders = _orders;
            foreach (Charts chart in Charts.GetAllOpenCharts())
            {
                chart.Close();
                chart.Dispose();
            }
            _master.ConnectionBase.Reset();
            _server.Stop();
            // Only the bar file is removed. The Bars folder created above stays.
            File.Delete(_bars);
        }

        [Fact]
        public void TheChartShowsTheBarsAndTheWorkingOrdersOfItsSymbol()
        {
            Charts chart = new Charts(_master, null, null);
            chart.Show();
            chart.SetTheSymbol(SYMBOL.ToLowerInvariant());
            Stopwatch watch = Stopwatch.StartNew();
            // Waits for all three bars to become candles, for at most 15 s.
            while (chart.Candles.Count < 3 && watch.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            Assert.Equal(SYMBOL, chart.Symbol);
            Assert.Contains(chart, Charts.GetAllOpenCharts());
            // The file lists closes 10.5, 10.1, 10.2. Sorted by time (1700000000, 1700000300,
            // 1700000600) they become 10.1, 10.2, 10.5.
            Assert.Equal(new[] { 10.1, 10.2, 10.5 }, chart.Candles.Select(candle => candle.Close));

            // Of these three orders, only the first is expected as a line. It is a working order
            // on the chart's symbol. The filled order and the order on another symbol are left
            // out.
            GuiEnvironment.CurrentOrders = new List<RowData>
            {
                Order(SYMBOL, true, 10.05m, "Submitted"),
                Order(SYMBOL, false, 10.9m, "Filled"),
                Order("OTHER", true, 20m, "Submitted"),
            };
            // The orders were replaced after the chart loaded, so the chart must be told to read
            // them again.
            chart.RefreshOrders();

            List<double> lines = chart.PriceLines.Select(line => line.Price).ToList();
            Assert.Equal(new[] { 10.05 }, lines);
        }

        [Fact]
        public void CompareCountCountsTheAlertsOfEachStrategy()
        {
            CompareCount window = new CompareCount(_master);
            window.Settings = Settings.DecentSample();
            window.Show();
            window.UpdateChartDisplay();
            // Sums every count kept for one strategy, whatever the keys of its dictionary.
            Func<int, int> total = index => window.Counts[index].Values.Sum();
            Stopwatch watch = Stopwatch.StartNew();
            // Waits until the first strategy has at least two alerts and the second at least one.
            while ((total(0) < 2 || total(1) < 1) && watch.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            // New highs: NVDA and PLUG; new lows: TSLA.
            Assert.Equal(2, total(0));
            Assert.Equal(1, total(1));
            window.Close();
        }

        /// <summary>
        /// Fills only the fields the tests vary, with a fixed 100 shares.
        /// </summary>
        private static RowData Order(string symbol, bool buy, decimal limit, string status)
        {
            RowData order = new RowData();
            order.Data["Symbol"] = symbol;
            order.Data["Buy"] = buy;
            order.Data["LimitPrice"] = limit;
            order.Data["Shares"] = 100m;
            order.Data["Status"] = status;
            return order;
        }
    }
}
