using System;
using System.Collections.Generic;
using System.Diagnostics;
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
            // The stand-in's market, with a "RBI5" alert type that no symbol meets yet (the
            // shipped market defines none); SetRbi5Minimum makes symbols start to meet it.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(_folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            XmlDocument market = new XmlDocument();
            market.Load(Path.Combine(_folder, "MarketData.xml"));
            XmlElement alert = market.CreateElement("ALERT");
            alert.SetAttribute("TYPE", "RBI5");
            alert.SetAttribute("DESCRIPTION", "RBI 5");
            alert.SetAttribute("CODE", "FCP");
            alert.SetAttribute("MIN", "100");
            market.SelectSingleNode("//ALERTS").AppendChild(alert);
            // The window works out the position in range itself.
            foreach (XmlElement symbol in market.SelectNodes("//SYMBOL"))
            {
                symbol.RemoveAttribute("RD");
            }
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
        /// RBI5 alerts fire for the symbols whose change from the close is at least this.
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

            // The symbols up 1% or more: NVDA (121.40), AAPL (189.20) ... (the stand-in's market).
            SetRbi5Minimum("1");
            WaitFor(() => Symbols(window).Contains("NVDA") && Symbols(window).Contains("AAPL"), "no alerts");
            WaitFor(() => Symbols(filtered).Contains("AAPL"), "no alerts in the filtered window");
            Assert.DoesNotContain("NVDA", Symbols(filtered));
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
                    List<TextBox> textBoxes = All(dialog).OfType<TextBox>().ToList();
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        textBoxes[i].Text = boxes[i];
                    }
                    All(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }
            };
            answer.Start();
            window.MyContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Customize...").PerformClick();
            answer.Dispose();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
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
