/*
 * Drives the market explorer extension end to end against a local server. The server runs on a
 * temporary copy of the server folder, seeded with a per-user file that holds two kept windows.
 * The constructor signs in. Most tests then load the extension through ExtensionHelper and
 * MainInit, click its menu items and dialog buttons, and pump the message loop with WaitFor until
 * the replies show up in lists and grids. Two tests check helpers directly instead: the AVWAP date
 * finder and the menu tree built from a saved-windows reply. Dispose closes the opened forms,
 * resets the connection, stops the server and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.MarketExplorerV2;
using DataServer;
using MarketExplorer;
using MarketExplorer.Menu;
using Xunit;

namespace Tests.Extensions
{
    /// <summary>
    /// Market Explorer (005): from the extension's menu, the windows the user keeps on the server
    /// are listed, shared, deleted and loaded; a loaded window shows its strategy's symbols; a new
    /// window runs a strategy chosen from its menu.
    /// </summary>
    [Collection("Windows")]
    public class MarketExplorerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for each WaitFor poll; past it, the assertion fails with the given message
        /// instead of hanging.
        /// </summary>
        private const int WAIT_MS = 15000;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and the
        /// file the server rewrites when sharing or deleting never carries over.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "marketexplorer-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly RecordingHost _host;

        public MarketExplorerTests()
        {
            _host = new RecordingHost(_master);
            ServerFolder.CopyTo(_folder);
            // Two windows kept on the server for the user.
            string layout = "<LAYOUT><WINDOW FORM_TYPE=\"MARKET_EXPLORER\" CONFIG=\"form=1&amp;sort=MaxFCP&amp;count=3&amp;WN=Gappers\" /></LAYOUT>";
            Directory.CreateDirectory(Path.Combine(_folder, "MarketExplorer"));
            // The file is named after the user who signs in below. The layout is XML-escaped
            // because it sits as text inside the WINDOW element.
            File.WriteAllText(Path.Combine(_folder, "MarketExplorer", "trader.xml"),
                "<WINDOWS><WINDOW ID=\"7\" NAME=\"Gappers\" DESCRIPTION=\"Up on the day\" SHARED=\"0\" SYMBOLS=\"3\" ROW_COUNT=\"3\" STARTED=\"1700000000\">"
                + SecurityElement.Escape(layout) + "</WINDOW>"
                + "<WINDOW ID=\"8\" NAME=\"Old\" SHARED=\"1\" SYMBOLS=\"0\" ROW_COUNT=\"0\" STARTED=\"0\" /></WINDOWS>");

            // Port 0 is passed here, and the port in use is read back from _server.Port for the
            // connection factory.
            _server = new Server(new ServerData(_folder), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            // The connection master is registered under an empty key before the login is awaited.
            GuiEnvironment.Add("", _master);
            // The program offers its menus once signed in.
            WaitFor(() => _master.LoginManager.AccountStatus == AccountStatus.GoodAccount, "no login");
        }

        public void Dispose()
        {
            // ToList copies the matching forms first, because closing a form removes it from
            // Application.OpenForms while the loop would still be enumerating it.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is MarketExplorer.MarketExplorer || f is AllWindows).ToList())
            {
                form.Close();
            }
            _master.ConnectionBase.Reset();
            _server.Stop();
            // An IOException on delete leaves the folder behind rather than failing the test.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Polls on the UI thread: DoEvents lets the forms process queued messages, and Sleep keeps
        /// the loop from spinning. The condition is checked once more in the assertion, so a
        /// condition met on the last pass still passes.
        /// </summary>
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

        [Fact]
        public void TheKeptWindowsAreListedSharedDeletedAndLoaded()
        {
            ExtensionHelper helper = new ExtensionHelper(_host, "MarketExplorerExtension.DLL", "GetExtensions");
            // Single also asserts that the extension exposes exactly one IMainInit, and MainInit
            // must run before ToolsMenu is used below.
            helper.GetExtensions<IMainInit>().Single().MainInit();

            // ToolsMenu maps an item's text to its click action; invoking it opens the AllWindows
            // dialog.
            _host.ToolsMenu["All Market Explorer Windows"]();
            AllWindows dialog = Application.OpenForms.OfType<AllWindows>().Single();
            ListView list = ControlTree.All(dialog).OfType<ListView>().Single();
            WaitFor(() => list.Items.Count == 2, "no window list");
            Assert.Equal(new[] { "Gappers", "Old" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            // SubItems[1] is the shared column; the second window was seeded with SHARED="1".
            Assert.Equal("True", list.Items[1].SubItems[1].Text);
            // Finds a button by its caption anywhere in the dialog's control tree; Single fails if
            // the caption is missing or repeated.
            Button Button(string text) => ControlTree.All(dialog).OfType<Button>().Single(b => b.Text == text);

            // Sharing the first: the server keeps it, and the list shows it.
            list.Items[0].Selected = true;
            Button("Share").PerformClick();
            WaitFor(() => list.Items[0].SubItems[1].Text == "True", "not shared");
            // The check reads the server's file rather than the list, so it proves the change was
            // saved.
            Assert.Contains("SHARED=\"1\"", File.ReadAllText(Path.Combine(_folder, "MarketExplorer", "trader.xml")));

            // Loading it opens its window, which shows the symbols of its strategy.
            Button("Load").PerformClick();
            WaitFor(() => Application.OpenForms.OfType<MarketExplorer.MarketExplorer>().Any(), "no window loaded");
            MarketExplorer.MarketExplorer window = Application.OpenForms.OfType<MarketExplorer.MarketExplorer>().Single();
            // WindowId and the title come from the ID and NAME attributes of the first seeded
            // window.
            Assert.Equal("7", window.WindowId);
            Assert.Equal("Gappers", window.Text);
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            WaitFor(() => grid.Rows.Count > 0, "no symbols");

            // Deleting the second: gone from the list and from the server.
            list.Items[0].Selected = false;
            // The first item is deselected first, so only the second window is selected when
            // Delete is clicked.
            list.Items[1].Selected = true;
            Button("Delete").PerformClick();
            WaitFor(() => list.Items.Count == 1, "not deleted");
            Assert.DoesNotContain("ID=\"8\"", File.ReadAllText(Path.Combine(_folder, "MarketExplorer", "trader.xml")));
        }

        [Fact]
        public void AWindowFromNewRunsAStrategyChosenFromItsMenu()
        {
            ExtensionHelper helper = new ExtensionHelper(_host, "MarketExplorerExtension.DLL", "GetExtensions");
            helper.GetExtensions<IMainInit>().Single().MainInit();

            // The ampersand is the item's access-key marker, and the lookup needs the text as
            // written.
            _host.ToolsMenu["Ma&rket Explorer Window"]();
            MarketExplorer.MarketExplorer window = Application.OpenForms.OfType<MarketExplorer.MarketExplorer>().Single();
            ContextMenuStrip menu = window.ContextMenuStrip;
            // The strategy items arrive after the window opens, so they are awaited before the
            // checks.
            WaitFor(() => menu.Items.Count > 0, "no strategies in the menu");
            // The server's strategies by category (MarketExplorerStrategies.xml).
            Assert.Equal(new[] { "Momentum", "Volume", "Near the High of the Day" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            // The cast holds because a category item carries its strategies as drop-down items.
            ToolStripMenuItem momentum = (ToolStripMenuItem)menu.Items[0];
            Assert.Equal(new[] { "Up from the Close", "Down from the Close", "Intraday" }, momentum.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            // Choosing a strategy retitles the window and fills its grid.
            momentum.DropDownItems[0].PerformClick();
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            WaitFor(() => grid.Rows.Count > 0, "no symbols");
            Assert.Equal("Up from the Close", window.Text);
            // Each grid row is bound to a RowData, read back here to check the symbols in order.
            List<RowData> rows = grid.Rows.Cast<DataGridViewRow>().Select(r => (RowData)r.DataBoundItem).ToList();
            // Up on the day, the most first.
            Assert.Equal("PLUG", rows[0].GetSymbol(""));
            Assert.DoesNotContain(rows, r => r.GetSymbol("") == "TSLA");
        }

        [Fact]
        public void TheV2WindowListsTheKeptWindows()
        {
            // The V2 window is built directly on the connection master, without the extension or
            // its menus. It lists the same two kept windows as rows with NAME and DESCRIPTION
            // fields.
            using (MarketExplorerWindowV2 window = new MarketExplorerWindowV2(_master))
            {
                window.Show();
                DataGridView grid = window.Controls.OfType<DataGridView>().Single();
                WaitFor(() => grid.Rows.Count == 2, "no window list");
                List<RowData> rows = grid.Rows.Cast<DataGridViewRow>().Select(r => (RowData)r.DataBoundItem).ToList();
                Assert.Equal(new[] { "Gappers", "Old" }, rows.Select(r => r.GetAsString("NAME", "")));
                Assert.Equal("Up on the day", rows[0].GetAsString("DESCRIPTION", ""));
            }
        }

        [Fact]
        public void AvwapColumnsFindTheirStartTimesAsTimeT()
        {
            RowData row = new RowData();
            row.Data["AVWAP_DYNAMIC start"] = "12.5";
            row.Data["start_time"] = "1700000000";
            row.Data["AVWAP_DYNAMIC LOW_TIME"] = "11.0";
            row.Data["low_time"] = "";
            row.Data["AVWAP_DYNAMIC"] = "10";

            // Go returns one map for each key made of "AVWAP_DYNAMIC " plus a suffix, in the order
            // shown. Here the two maps draw their dates from start_time and from the empty
            // low_time.
            List<AvwapColumnMap> maps = new FindAvwapDynamicDateTimesForRowCommand().Go(row);

            // A key without its column's name is no AVWAP column; an empty time gives no date.
            Assert.Equal(new[] { "start", "LOW_TIME" }, maps.Select(m => m.AvwapDateParemterColumnName));
            Assert.Equal(ServerFormats.FromTimeT(1700000000), maps[0].AvwapDate);
            Assert.Null(maps[1].AvwapDate);
            // GetValidAvwapDateTimes drops the map whose date is null, leaving only the start_time
            // value.
            Assert.Equal(new[] { ServerFormats.FromTimeT(1700000000).Value }, FindAvwapDynamicDateTimesForRowCommand.GetValidAvwapDateTimes(maps));
            // A non-numeric time gives null rather than an exception.
            Assert.Null(MarketExplorer.MarketExplorer.ConvertUnixTimeColumnToNullableDateTime("soon"));
        }

        [Fact]
        public void SavedWindowsFormATreeOfTheirCategories()
        {
            // The reply numbers its entries 1 to cnt, and CATEGORY nests with "|". So Gappers sits
            // under Scans and then Morning, Faders sits directly under Scans, and Mine, with no
            // category, is at the top level.
            string xml = "<API type=\"windows\" cnt=\"3\" NAME1=\"Gappers\" ID1=\"1\" CATEGORY1=\"Scans|Morning\" LAYOUT1=\"a\""
                + " NAME2=\"Faders\" ID2=\"2\" CATEGORY2=\"Scans\" NAME3=\"Mine\" ID3=\"3\" />";
            List<MarketExplorer.Menu.Models.MenuItem> tree = new MarketExplorerMenuTreeGeneratorCommand(System.Text.Encoding.UTF8.GetBytes(xml)).Execute();

            MarketExplorer.Menu.Models.MenuItem scans = tree.Single(m => m.Name == "Scans");
            // Scans comes before Mine because entry 1 creates it first. Within Scans, the Morning
            // folder comes before the Faders leaf.
            Assert.Equal(new[] { "Scans", "Mine" }, tree.Select(m => m.Name));
            Assert.Equal(new[] { "Morning", "Faders" }, scans.Children.Select(m => m.Name));
            Assert.Equal("Gappers", scans.Children[0].Children.Single().Name);
            // Only entry 1 has a LAYOUT attribute, and it is carried onto its leaf.
            Assert.Equal("a", scans.Children[0].Children.Single().Layout);
        }
    }
}
