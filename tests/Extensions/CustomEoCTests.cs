using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CustomClassLibrary;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.EocV2;
using CyleNia.XML;
using DataServer;
using Xunit;

namespace Tests.Extensions
{
    /// <summary>
    /// Premium RBI and GBI (006): the extension's menu opens an end-of-candle window for a
    /// category, which fills from the stand-in's alert stream for a user granted "rbi_gbi" and
    /// shows the marketing panel to one who is not; FilterValues decides which alerts it shows.
    /// </summary>
    [Collection("Windows")]
    public class CustomEoCTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "customeoc-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly RecordingHost _host;

        public CustomEoCTests()
        {
            _host = new RecordingHost(_master);
            // The stand-in's market, with its "RBI5" alert type met by no symbol yet;
            // SetRbi5Minimum makes symbols start to meet it.
            ServerFolder.CopyTo(_folder);
            XmlDocument market = new XmlDocument();
            market.Load(Path.Combine(_folder, "MarketData.xml"));
            ((XmlElement)market.SelectSingleNode("//ALERT[@TYPE='RBI5']")).SetAttribute("MIN", "100");
            market.Save(Path.Combine(_folder, "MarketData.xml"));

            _server = new Server(new ServerData(_folder), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            GuiEnvironment.Add("", _master);
            WaitFor(() => _master.LoginManager.AccountStatus == AccountStatus.GoodAccount, "no login");
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.OfType<CustomEoC>().ToList())
            {
                form.Close();
            }
            GuiEnvironment.Authorizations.Remove("rbi_gbi");
            _master.ConnectionBase.Reset();
            _server.Stop();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// RBI5 alerts fire for the symbols whose change in 15 minutes is at least this.
        /// </summary>
        private void SetRbi5Minimum(string minimum)
        {
            string path = Path.Combine(_folder, "MarketData.xml");
            XmlDocument market = new XmlDocument();
            market.Load(path);
            ((XmlElement)market.SelectSingleNode("//ALERT[@TYPE='RBI5']")).SetAttribute("MIN", minimum);
            market.Save(path);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(5));
        }

        private static void WaitFor(Func<bool> done, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < WAIT_MS)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(done(), what);
        }

        /// <summary>
        /// Loads the extension as the program does (once) and clicks an item of its menu.
        /// </summary>
        private CustomEoC Open(params string[] path)
        {
            if (_host.MenuItems.Count == 0)
            {
                ExtensionHelper helper = new ExtensionHelper(_host, "CustomClassLibraryExtension.DLL", "GetExtensions");
                helper.GetExtensions<IMainInit>().Single().MainInit();
            }
            ToolStripItemCollection items = _host.MenuItems["Premium RBI and GBI"].DropDownItems;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            List<CustomEoC> before = Application.OpenForms.OfType<CustomEoC>().ToList();
            item.PerformClick();
            return Application.OpenForms.OfType<CustomEoC>().Except(before).Single();
        }

        private static List<string> Symbols(CustomEoC window)
        {
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            return grid.Rows.Cast<DataGridViewRow>().Select(r => CommonAlertFields.GetSymbol((RowData)r.DataBoundItem)).ToList();
        }

        [Fact]
        public void AGrantedUserSeesTheCategorysAlertsThatPassTheFilters()
        {
            _server.Data.Grant("trader", "rbi_gbi");
            GuiEnvironment.Authorizations["rbi_gbi"] = true;

            CustomEoC window = Open("&Confirmed", "&RBI 5");
            Assert.Equal("Confirmed RBI5", window.Text);
            Assert.Equal("tipro-RBI5", window.Category);
            Assert.Equal(0, window.Controls.GetChildIndex(window.Controls.OfType<DataGridView>().Single()));

            // A second window of the category, from a layout that sets a minimum price.
            XmlDocument layout = new XmlDocument();
            XmlElement root = layout.CreateElement("LAYOUT");
            layout.AppendChild(root);
            window.SaveLayout(root);
            XmlElement saved = (XmlElement)root.FirstChild;
            saved.SetAttribute("MIN_PRICE", "150");
            saved.SetAttribute("WINDOW_NAME", "Above 150");
            LayoutManager.Instance().Restore(root, false, false, false, "", "", 0);
            CustomEoC filtered = Application.OpenForms.OfType<CustomEoC>().Single(f => f != window);
            filtered.Show();
            Assert.Equal("Above 150", filtered.Text);

            // The symbols up 0.3% or more in 15 minutes: NVDA (121.40), AAPL (189.20) ... (the
            // stand-in's market).
            SetRbi5Minimum("0.3");
            WaitFor(() => Symbols(window).Contains("NVDA") && Symbols(window).Contains("AAPL"), "no alerts");
            WaitFor(() => Symbols(filtered).Contains("AAPL"), "no alerts in the filtered window");
            Assert.DoesNotContain("NVDA", Symbols(filtered));

            // The rows show their values in the window's own columns; AAPL enters at its price of
            // the moment (0.15% around 189.20), stopped 1.90 under it, sits at 82% of its range and
            // trades 41,000,000 of its 55,000,000 shares a day.
            Dictionary<string, string> aapl = Cells(window, "AAPL");
            Assert.Equal(new[] { "Time", "Symbol", "Entry", "Stop", "Previous Close", "Today's Volume", "Average Daily Volume", "Volume Percent", "Position in Range", "Relative Volume" }, aapl.Keys);
            double entry = double.Parse(aapl["Entry"], CultureInfo.InvariantCulture);
            Assert.InRange(entry, 188.92, 189.48);
            Assert.Equal(entry - 1.90, double.Parse(aapl["Stop"], CultureInfo.InvariantCulture), 2);
            Assert.Equal("82.0 %", aapl["Position in Range"]);
            Assert.Equal("74.55 %", aapl["Volume Percent"]);
            Assert.Equal("NVDA", Cells(window, "NVDA")["Symbol"]);
        }

        [Fact]
        public void AGbiWindowShowsItsAlertsWithTheirValues()
        {
            _server.Data.Grant("trader", "rbi_gbi");
            GuiEnvironment.Authorizations["rbi_gbi"] = true;

            // GBI 30 fires for the symbols down 1% or more from the close: TSLA, XOM and GME.
            CustomEoC window = Open("&Confirmed", "GBI &30");
            Assert.Equal("tipro-GBI30", window.Category);
            WaitFor(() => Symbols(window).Contains("TSLA") && Symbols(window).Contains("GME"), "no alerts");
            Dictionary<string, string> tsla = Cells(window, "TSLA");
            // TSLA enters at its price of the moment (0.8% around 176.30), stopped 4.10 above it.
            double entry = double.Parse(tsla["Entry"], CultureInfo.InvariantCulture);
            Assert.InRange(entry, 174.89, 177.71);
            Assert.Equal(entry + 4.10, double.Parse(tsla["Stop"], CultureInfo.InvariantCulture), 2);
            Assert.Equal("182.13", tsla["Previous Close"]);
            Assert.Equal("0.0 %", tsla["Position in Range"]);
            Assert.Equal("1.60 Ratio", tsla["Relative Volume"]);
            Assert.Equal("21,000,000 Shares", Cells(window, "GME")["Today's Volume"]);
            // The time is on the market's clock (New York), as the program's alert windows show theirs.
            double late = (ServerFormats.Now.TimeOfDay - TimeSpan.Parse(tsla["Time"])).TotalSeconds;
            Assert.InRange((late + 86400) % 86400, 0, 60);
            // Each row is as tall as its cells need (Mono draws no text in a lower one).
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.True(r.Height >= r.Cells[1].PreferredSize.Height));
            // Each value fits its column (the header wraps instead).
            Assert.All(grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()),
                c => Assert.True(c.OwningColumn.Width >= c.PreferredSize.Width, c.OwningColumn.HeaderText + ": " + c.FormattedValue));
        }

        [Fact]
        public void TheV2PreviewWindowShowsItsAlertsTimesAndAClassicOneBesideItFills()
        {
            _server.Data.Grant("trader", "rbi_gbi");
            // The window that the main program's "Premium RBI and GBI v2" menu opens for GBI 30 (preview).
            EocWindowV2 window = new EocWindowV2(_master, EocKind.FromCode("preview_GBI30"));
            window.Show();
            try
            {
                DataGridView grid = ControlTree.All(window).OfType<DataGridView>().Single();
                WaitFor(() => grid.Rows.Count > 0, "no alerts");
                // On the market's clock, as the classic window shows it.
                double late = (ServerFormats.Now.TimeOfDay - TimeSpan.Parse(Convert.ToString(grid.Rows[0].Cells["time"].FormattedValue))).TotalSeconds;
                Assert.InRange((late + 86400) % 86400, 0, 60);

                // A classic window of the category, opened beside it, gets the alerts in force too.
                GuiEnvironment.Authorizations["rbi_gbi"] = true;
                CustomEoC classic = Open("GBI &30");
                WaitFor(() => Symbols(classic).Contains("TSLA") && Symbols(classic).Contains("GME"), "no alerts in the classic window");
            }
            finally
            {
                window.Close();
            }
        }

        /// <summary>
        /// The text of each shown column of the symbol's row, by header.
        /// </summary>
        private static Dictionary<string, string> Cells(CustomEoC window, string symbol)
        {
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => CommonAlertFields.GetSymbol((RowData)r.DataBoundItem) == symbol);
            return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex)
                .ToDictionary(c => c.HeaderText, c => Convert.ToString(row.Cells[c.Index].FormattedValue));
        }

        [Fact]
        public void AUserWithoutTheServiceSeesTheMarketingPanel()
        {
            CustomEoC window = Open("&RBI 5");
            Assert.Equal("RBI5", window.Text);
            Assert.Equal("tipro-preview_RBI5", window.Category);
            Assert.Equal(0, window.Controls.GetChildIndex(window.Controls.OfType<CustomPanel>().Single()));
        }

        /// <summary>
        /// The window's "Customize..." item, with the dialog's boxes (name, min and max price,
        /// volume today, average volume, volume percent, min and max position in range) filled.
        /// </summary>
        private static void Customize(CustomEoC window, params string[] boxes)
        {
            Timer answer = new Timer { Interval = 50 };
            answer.Tick += (s, e) =>
            {
                RBIGBIConfig dialog = Application.OpenForms.OfType<RBIGBIConfig>().FirstOrDefault(f => f.Visible);
                if (dialog != null)
                {
                    answer.Stop();
                    List<TextBox> textBoxes = ControlTree.All(dialog).OfType<TextBox>().ToList();
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        textBoxes[i].Text = boxes[i];
                    }
                    ControlTree.All(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }
            };
            answer.Start();
            window.MyContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Customize...").PerformClick();
            answer.Dispose();
        }

        private static XmlElement Saved(CustomEoC window)
        {
            XmlDocument layout = new XmlDocument();
            XmlElement root = layout.CreateElement("LAYOUT");
            layout.AppendChild(root);
            window.SaveLayout(root);
            return (XmlElement)root.FirstChild;
        }

        [Fact]
        public void CustomizeRenamesTheWindowAndSetsItsFilters()
        {
            CustomEoC confirmed = Open("&Confirmed", "&RBI 5");
            Customize(confirmed, "Mine", "150", "", "", "", "", "20");
            Assert.Equal("Mine", confirmed.Text);
            Assert.Equal("150", Saved(confirmed).GetAttribute("MIN_PRICE"));
            Assert.Equal("20", Saved(confirmed).GetAttribute("MIN_POSITION_IN_RANGE"));

            // A preview window has no range limits, and a blank name gives back the category's.
            CustomEoC preview = Open("&RBI 5");
            Customize(preview, "", "", "", "", "", "", "20");
            Assert.Equal("RBI5", preview.Text);
            Assert.True(double.IsNaN(XmlHelper.Property(Saved(preview), "MIN_POSITION_IN_RANGE", 0.0)));
        }

        private static RowData Alert(string price, string tvol, string volPercent, string range)
        {
            RowData row = new RowData();
            row.Data["price"] = price;
            row.Data["tvol"] = tvol;
            row.Data["advol"] = "1000";
            row.Data["volPercent"] = volPercent;
            row.Data["RD"] = range;
            return row;
        }

        [Fact]
        public void FilterValuesKeepTheRowsThatMeetEverySetLimit()
        {
            FilterValues filters = new FilterValues();
            // No limit set: every row passes, even one without values.
            Assert.True(filters.willRowBeDisplayed(new RowData()));

            filters.setMinPrice("5");
            filters.setMaxPrice("10");
            filters.setMinPosInRange("20");
            // Limits are inclusive.
            Assert.True(filters.willRowBeDisplayed(Alert("5", "100", "", "20")));
            Assert.True(filters.willRowBeDisplayed(Alert("10", "100", "", "100")));
            Assert.False(filters.willRowBeDisplayed(Alert("10.01", "100", "", "50")));
            Assert.False(filters.willRowBeDisplayed(Alert("7", "100", "", "19")));
            // A row without a value fails the limit set on it, but not the ones that are unset.
            Assert.False(filters.willRowBeDisplayed(Alert("7", "100", "", "")));
            filters.setMinPosInRange("");
            Assert.True(filters.willRowBeDisplayed(Alert("7", "", "", "")));

            // Text that is not a number clears the limit.
            filters.setMinVolToday("lots");
            Assert.True(double.IsNaN(filters.getMinVolToday()));
            filters.setMinVolumePercent("50");
            Assert.False(filters.willRowBeDisplayed(Alert("7", "100", "49.9", "")));
            Assert.True(filters.willRowBeDisplayed(Alert("7", "100", "50", "")));
        }
    }
}
