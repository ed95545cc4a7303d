/*
 * Opens a ConfigWindow for an alert strategy against a local Server and waits for the server's
 * alert types to fill the alert list. The test unchecks one alert and presses the accept button.
 * It then checks that only that setting left the strategy, while the others survive unchanged. The
 * second test needs no server: it builds a link for a config string, pastes it back with line
 * breaks, and checks that the same string comes out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using DataServer;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// The strategy configuration window against the data-server stand-in, and the links that
    /// share a strategy.
    /// </summary>
    [Collection("Windows")]
    public class ConfigWindowTests : IDisposable
    {
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public ConfigWindowTests()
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

        [Fact]
        public void AnEditChangesOnlyWhatTheWindowShows()
        {
            // The strategy turns on two alerts and carries a minimum price, a count, a form number
            // and a window name. Each should survive an edit that touches none of them.
            using (ConfigWindow window = new ConfigWindow(ConfigurationType.Alerts, _master, "form=0&Sh_NHP=on&Sh_NLP=on&MinPrice=5&count=3&WN=Two+Ways", true, null))
            {
                window.AllowOkayImmediately = true;
                window.Show();
                // Takes the first CheckedListBox in the window's only TableLayoutPanel, so the
                // test depends on that layout.
                CheckedListBox alerts = window.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<CheckedListBox>().First();
                // The server's alert types come in beside the two the strategy uses.
                Stopwatch watch = Stopwatch.StartNew();
                // Before the server answers, the list holds only the strategy's own two alerts, so
                // more than two means the server's types have arrived.
                while (alerts.Items.Count <= 2 && watch.ElapsedMilliseconds < 15000)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.True(alerts.Items.Count > 2, "the alert types did not come");

                // FindIndex returns -1 when no item is "New low", and SetItemChecked then throws
                // for that index.
                int newLows = alerts.Items.Cast<object>().ToList().FindIndex(item => item.ToString() == "New low");
                alerts.SetItemChecked(newLows, false);
                ((Button)window.AcceptButton).PerformClick();

                Assert.Equal(DialogResult.OK, window.DialogResult);
                ConfigStrategy strategy = window.Strategy;
                Assert.Equal("on", strategy.Get("Sh_NHP"));
                // The unchecked alert is gone from the strategy rather than set to some other
                // value.
                Assert.Null(strategy.Get("Sh_NLP"));
                Assert.Equal("5", strategy.Get("MinPrice"));
                Assert.Equal("3", strategy.Get("count"));
                Assert.Equal("0", strategy.Get("form"));
                // The window name keeps its encoded form, with + for the space.
                Assert.Contains("WN=Two+Ways", strategy.MakeConfigString());
            }
        }

        [Fact]
        public void ASharedLinkGivesBackTheStrategy()
        {
            string config = "form=1&sort=MaxFCP&MinPrice=5&WN=Big+Movers";
            string link = CollaborateForm.LinkFor(config);
            // Mail programs break long links over lines.
            string pasted = link.Substring(0, 20) + "\r\n" + link.Substring(20) + "\n";

            // The pasted link breaks after 20 characters and ends with a newline, yet it gives
            // back the exact config string. Text that holds no link gives an empty string.
            Assert.Equal(config, CollaborateForm.FormatConfigString(pasted));
            Assert.Equal("", CollaborateForm.FormatConfigString("just some words"));
            // A QR matrix can be built from the same link.
            Assert.NotNull(CollaborateForm.QrMatrix(link));
        }
    }
}
