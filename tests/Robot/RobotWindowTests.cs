/*
 * Joins the Robot to the program through RecordingHost and drives the Brokerage Plus window as a
 * user would, through menu paths, the toolbar callback and grid context menus. The constructor
 * starts a local server, logs the ConnectionMaster in, and points the layout and data directories
 * at a fresh temporary folder. Dispose closes the Robot and account windows and puts the global
 * authorizations and directories back. Pump keeps the message loop running while a test waits, and
 * WhenOpen answers modal dialogs from a timer armed before the click that opens them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using EvvoTia;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Tests.RobotCore
{
    /// <summary>
    /// The Robot as the program joins it: RobotInit.GetExtensions and MainInit with a host, the
    /// classic Brokerage Plus window from its Tools menu item, its brokers (loaded from the
    /// *BrokerInterface.DLL files beside the runner), the paper broker against the data-server
    /// stand-in, the accounts grid and the window's layout.
    /// </summary>
    [Collection("Windows")]
    public class RobotWindowTests : IDisposable
    {
        /// <summary>
        /// This is the longest wait, in milliseconds, for Pump and WhenOpen.
        /// </summary>
        private const int WAIT_MS = 15000;
        private const string PAPER = "CyleNia Paper Trading";
        /// <summary>The Brokers menu; its text counts the connected brokers.</summary>
        private const string BROKERS = "connectToolStripMenuItem";

        /// <summary>
        /// The fields with initializers run before the constructor body, so these snapshots hold
        /// the global state from before this test changes it.
        /// </summary>
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly RecordingHost _host;
        private readonly Dictionary<string, bool> _oldAuthorizations = new Dictionary<string, bool>(GuiEnvironment.Authorizations);
        private readonly string _oldLayoutDirectory = LayoutManager.Instance().Directory;
        private readonly string _oldDataDirectory = GuiEnvironment.DataDirectory;
        /// <summary>
        /// Each test instance gets its own folder, so saved layouts and logs never carry over
        /// between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "robot-" + Guid.NewGuid().ToString("N"));

        public RobotWindowTests()
        {
            _host = new RecordingHost(_master);
            Directory.CreateDirectory(_folder);
            // The layout directory is redirected before any window opens, so Save as Default
            // writes into _folder.
            LayoutManager.Instance().Directory = _folder;
            // The Robot writes its message log under the data directory.
            GuiEnvironment.DataDirectory = _folder;
            // The server is given port 0, and the connection factory below uses the port read back
            // from Port after Start.
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            GuiEnvironment.Add("", _master);
            // Pump does not fail on timeout; a login that never succeeds shows up later as failed
            // waits or assertions.
            Pump(() => _master.LoginManager.AccountStatus == AccountStatus.GoodAccount);
        }

        public void Dispose()
        {
            // The open forms are copied first because closing a form changes Application.OpenForms
            // while it is being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is EvvoTia.Robot || form is AccountForm)
                {
                    form.Close();
                }
            }
            // This lets the close messages run before the shared state is restored.
            Application.DoEvents();
            // Clearing before copying back also removes keys that the test added.
            GuiEnvironment.Authorizations.Clear();
            foreach (var pair in _oldAuthorizations)
            {
                GuiEnvironment.Authorizations[pair.Key] = pair.Value;
            }
            LayoutManager.Instance().Directory = _oldLayoutDirectory;
            GuiEnvironment.DataDirectory = _oldDataDirectory;
            // The connection is reset before the server stops.
            _master.ConnectionBase.Reset();
            _server.Stop();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
                // The closed window's background logger may still be writing its last lines.
            }
        }

        /// <summary>
        /// This polls until is true, checking every 20 ms and running the message loop so that
        /// window events and WinForms timers fire on this thread. It returns silently after ms
        /// milliseconds, so callers assert afterwards.
        /// </summary>
        private static void Pump(Func<bool> until, int ms = WAIT_MS)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            // A last pass handles messages queued by the change that ended the wait.
            Application.DoEvents();
        }

        /// <summary>
        /// The menu item reached by following the texts (or names) from the window's menu bar.
        /// </summary>
        private static ToolStripMenuItem MenuItem(Control window, params string[] path)
        {
            // The first MenuStrip found in the window is taken as its menu bar.
            ToolStripItemCollection items = ControlTree.All(window).OfType<MenuStrip>().First().Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                // Each step matches the text or the name; for example, ("New", "Tab", "Orders")
                // goes from the bar's New to its Tab and then to Orders. A missing step makes
                // First throw, and an empty path returns null.
                item = items.OfType<ToolStripMenuItem>().First(x => x.Text == text || x.Name == text);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// The widgets of the window's dock documents, in the dock panel's order.
        /// </summary>
        private static List<TITabPageWithSingleControl> Tabs(EvvoTia.Robot robot)
        {
            DockPanel dockPanel = ControlTree.All(robot).OfType<DockPanel>().First();
            // The control tree of every dock content is flattened, so tabs are found however
            // deeply they are nested.
            return dockPanel.Contents.OfType<Control>().SelectMany(ControlTree.All).OfType<TITabPageWithSingleControl>().ToList();
        }

        /// <summary>
        /// Joins the Robot to the program and opens Brokerage Plus from the Tools menu.
        /// </summary>
        private EvvoTia.Robot OpenBrokeragePlus()
        {
            // Exactly one extension is expected, and it must implement IMainInit; otherwise Single
            // or the cast throws.
            IMainInit init = (IMainInit)RobotInit.GetExtensions(_host).Single();
            init.MainInit();
            // The key keeps the ampersand because the host stores the name exactly as the
            // extension passed it.
            _host.ToolsMenu["&Brokerage Plus"]();
            // A window closed by an earlier step may remain listed, so disposed forms are skipped.
            EvvoTia.Robot robot = Application.OpenForms.OfType<EvvoTia.Robot>().Single(x => !x.IsDisposed);
            Application.DoEvents();
            return robot;
        }

        /// <summary>
        /// Connects simulated trading from the toolbar panel's button, with Brokerage Plus open.
        /// </summary>
        private EvvoTia.Robot ConnectPaper()
        {
            // This is set before the window opens because the window reads the authorization while
            // it builds its menu.
            GuiEnvironment.Authorizations["robot"] = true;
            EvvoTia.Robot robot = OpenBrokeragePlus();
            // The toolbar's simulated callback was recorded by the host when MainInit added the
            // panel.
            _host.SimulatedToolbarCallback();
            Pump(() => robot.SimulatedTradingConnected && robot.GetSimulatedAccount != null);
            // The assertion turns a timed-out wait into a clear failure.
            Assert.NotNull(robot.GetSimulatedAccount);
            return robot;
        }

        [Fact]
        public void MainInitAddsTheRobotsMenusAndBrokeragePlusListsTheBrokersFromTheProgramsFolder()
        {
            GuiEnvironment.Authorizations["robot"] = true;
            // The global is cleared first, so the check below proves that MainInit set it.
            GuiEnvironment.ChartTradeInitiated = null;
            EvvoTia.Robot robot = OpenBrokeragePlus();

            Assert.Contains("Brokerage Plus ver2", _host.ToolsMenu.Keys);
            Assert.Contains("Brokerage Panel", _host.ToolsMenu.Keys);
            Assert.Contains("Trading Accounts", _host.RealToolsMenu.Keys);
            Assert.NotNull(GuiEnvironment.ChartTradeInitiated);
            Assert.Same(robot, RobotUtils.Current);

            ToolStripMenuItem brokers = MenuItem(robot, BROKERS);
            string[] names = brokers.DropDownItems.OfType<ToolStripMenuItem>().Select(x => x.Text).ToArray();
            Assert.Contains(PAPER, names);
            Assert.Contains("Interactive Brokers", names);
            // While the paper broker is not connected, its submenu begins with Connect.
            Assert.Equal("Connect", MenuItem(robot, BROKERS, PAPER).DropDownItems[0].Text);
            Assert.Contains(EvvoTia.Robot.BROKERS, x => x.InternalCode() == "PAP");
            // The candle trade helpers come from CandleTrader.DLL.
            Assert.NotEmpty(robot.CandleDataHandlers);
        }

        [Fact]
        public void WithoutTheRobotAuthorizationTheMarketingPanelShowsInsteadOfTheMenu()
        {
            GuiEnvironment.Authorizations["robot"] = false;
            EvvoTia.Robot robot = OpenBrokeragePlus();
            MenuStrip menu = ControlTree.All(robot).OfType<MenuStrip>().First();
            Label message = ControlTree.All(robot).OfType<Label>().First(x => x.Text.StartsWith("This feature"));

            Control marketing = robot.Controls["pnlMarketing"];

            Assert.False(menu.Visible);
            Assert.Equal("This feature is not available with your subscription.", message.Text);
            // In WinForms, child index 0 is the front of the z-order, so the marketing panel
            // covers the window.
            Assert.Equal(0, robot.Controls.GetChildIndex(marketing));

            // The program runs the code registered for "robot" when the authorization changes.
            GuiEnvironment.Authorizations["robot"] = true;
            // The registered code is called directly, as the program would call it after the
            // change.
            GuiEnvironment.AuthorizationsCode["robot"]();
            Assert.True(menu.Visible);
            // The last index is the back of the z-order, which puts the panel behind every other
            // control.
            Assert.Equal(robot.Controls.Count - 1, robot.Controls.GetChildIndex(marketing));
        }

        [Fact]
        public void TheNewTabMenuOpensEachGridAsADockDocument()
        {
            GuiEnvironment.Authorizations["robot"] = true;
            EvvoTia.Robot robot = OpenBrokeragePlus();
            // A single & in menu text marks a mnemonic, so these items hold a doubled && to show
            // one &.
            foreach (string text in new[] { "Strategies", "Orders", "Executions", "Messages", "Accounts", "Trading Summary", "Calendar", "Performance", "Daily P&&L Summary Chart", "Daily P&&L Detail Chart" })
            {
                MenuItem(robot, "New", "Tab", text).PerformClick();
            }

            // The tabs follow the click order; both chart items open the same control type with
            // different widget types.
            Assert.Equal(new[] { BrokerManagerWidget.Strategies, BrokerManagerWidget.Orders, BrokerManagerWidget.Executions, BrokerManagerWidget.Messages, BrokerManagerWidget.Accounts, BrokerManagerWidget.Summary, BrokerManagerWidget.Calendar, BrokerManagerWidget.Performance, BrokerManagerWidget.DailyProfitLossSummaryChart, BrokerManagerWidget.DailyProfitLossDetailChart },
                Tabs(robot).Select(x => x.WidgetType).ToArray());
            Assert.Equal(new[] { typeof(StrategyGrid), typeof(OrdersGrid), typeof(ExecutionsGrid), typeof(MessagesGrid), typeof(AccountsGrid), typeof(TradingSummary), typeof(Calendar), typeof(PerformanceForm), typeof(ChromiumProfitLossControl), typeof(ChromiumProfitLossControl) },
                Tabs(robot).Select(x => x.TheControl.GetType()).ToArray());
        }

        [Fact]
        public void PaperBrokerConnectsWithItsAccountAndDisconnects()
        {
            EvvoTia.Robot robot = ConnectPaper();
            // Once connected, the broker item's text gains " (Connected)", and the path must match
            // that text.
            ToolStripMenuItem paper = MenuItem(robot, BROKERS, PAPER + " (Connected)");
            Assert.Equal("Disconnect", paper.DropDownItems[0].Text);
            Assert.Equal("TI Paper Trading", robot.GetSimulatedAccount.Name);
            Assert.True(robot.Connected);

            paper.DropDownItems[0].PerformClick();
            // The same item object changes its text back, so the wait watches both the flag and
            // the text.
            Pump(() => !robot.SimulatedTradingConnected && paper.Text == PAPER);
            Assert.Equal(PAPER, paper.Text);
            Assert.Equal("Connect", paper.DropDownItems[0].Text);
            Assert.False(robot.Connected);
        }
    
        /// <summary>
        /// Runs answer on the next tick of the message loop that a modal dialog runs, once a form
        /// that matches is open. A dialog that never matches is closed after the wait, so that the
        /// test fails instead of hanging.
        /// </summary>
        private static void WhenOpen(Func<Form, bool> match, Action<Form> answer)
        {
            // This is a WinForms timer, so it ticks on this thread, including inside the message
            // loop of a modal ShowDialog. It must be armed before the click, because the click
            // blocks until the dialog closes.
            Timer timer = new Timer { Interval = 50 };
            Stopwatch watch = Stopwatch.StartNew();
            timer.Tick += (sender, e) =>
            {
                // Hidden or disposed forms are skipped, so a dialog is answered only once it is
                // really on screen.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => !x.IsDisposed && x.Visible && match(x));
                if (form != null || watch.ElapsedMilliseconds > WAIT_MS)
                {
                    // The timer stops before answering, so the answer runs only once.
                    timer.Stop();
                    timer.Dispose();
                    if (form != null)
                    {
                        answer(form);
                    }
                    else
                    {
                        // Closing the modals ends the blocked ShowDialog so that the test can
                        // fail.
                        foreach (Form modal in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                        {
                            modal.Close();
                        }
                    }
                }
            };
            timer.Start();
        }

        private static ToolStripItem ContextItem(DataGridView grid, string text)
        {
            // Opening the menu runs its Opening handler, which enables the items.
            grid.ContextMenuStrip.Show(grid, new System.Drawing.Point(5, 5));
            // This lets the menu finish opening before its items are read.
            Application.DoEvents();
            return grid.ContextMenuStrip.Items.Cast<ToolStripItem>().First(x => x.Text == text);
        }

        [Fact]
        public void AccountsGridAddsAndDeletesASimulatedAccount()
        {
            EvvoTia.Robot robot = ConnectPaper();
            MenuItem(robot, "New", "Tab", "Accounts").PerformClick();
            AccountsGrid accounts = (AccountsGrid)Tabs(robot).Single().TheControl;
            DataGridView grid = ControlTree.All(accounts).OfType<DataGridView>().First();
            // Before anything is added, the grid has one row, the paper account.
            Pump(() => grid.Rows.Count == 1);

            // Armed before the Add click, since that click opens AccountForm modally and does not
            // return until it closes.
            WhenOpen(x => x is AccountForm, form =>
            {
                ControlTree.All(form).OfType<TextBox>().First().Text = "Swing";
                ControlTree.All(form).OfType<NumericUpDown>().First().Value = 25000;
                ControlTree.All(form).OfType<Button>().First(x => x.Text == "OK").PerformClick();
            });
            ToolStripItem add = ContextItem(grid, "Add New Simulated Trading Account...");
            Assert.True(add.Enabled);
            add.PerformClick();
            // Both conditions are awaited because the Robot and the grid update separately.
            Pump(() => robot.GetAccount("Swing") != null && grid.Rows.Count == 2);
            Account swing = robot.GetAccount("Swing");
            Assert.NotNull(swing);
            Assert.Equal(25000, swing.AccountValue);
            Assert.Equal(2, grid.Rows.Count);

            // The pointer over the new account's row, then Delete from its menu, and Yes.
            int row = grid.Rows.Cast<DataGridViewRow>().First(x => ((CyleNia.MiscSupport.RowData)x.DataBoundItem).Data["object"] == swing).Index;
            // OnCellMouseEnter is protected, so it is called through reflection to make the
            // account's row the one the menu acts on.
            typeof(DataGridView).GetMethod("OnCellMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, row) });
            WhenOpen(x => x.Text == "Confirm Account Deletion", form =>
                ControlTree.All(form).OfType<Button>().First(x => x.Text.Replace("&", "") == "Yes").PerformClick());
            ToolStripItem delete = ContextItem(grid, "Delete Simulated Trading Account...");
            Assert.True(delete.Enabled);
            delete.PerformClick();
            Pump(() => robot.GetAccount("Swing") == null && grid.Rows.Count == 1);
            Assert.Null(robot.GetAccount("Swing"));
            Assert.Equal(1, grid.Rows.Count);
        }

        [Fact]
        public void SaveAsDefaultIsWhatTheToolsMenuOpensNextTime()
        {
            GuiEnvironment.Authorizations["robot"] = true;
            EvvoTia.Robot robot = OpenBrokeragePlus();
            MenuItem(robot, "New", "Tab", "Orders").PerformClick();
            MenuItem(robot, "New", "Tab", "Accounts").PerformClick();
            ToolStripMenuItem windows = MenuItem(robot, "Windows");
            // The Windows menu is filled as it opens.
            windows.ShowDropDown();
            windows.DropDownItems.OfType<ToolStripMenuItem>().First(x => x.Text == "Privacy Mode").PerformClick();
            windows.ShowDropDown();
            windows.DropDownItems.OfType<ToolStripMenuItem>().First(x => x.Text == "Save as Default").PerformClick();
            windows.HideDropDown();
            // The default file lands in _folder because the constructor redirected the layout
            // directory there.
            Assert.True(File.Exists(Path.Combine(_folder, EvvoTia.Robot.DEFAULT_FILENAME)));
            robot.Close();
            Application.DoEvents();

            // The same Tools callback opens a new window, which is expected to start from the
            // saved default.
            _host.ToolsMenu["&Brokerage Plus"]();
            EvvoTia.Robot restored = Application.OpenForms.OfType<EvvoTia.Robot>().Single(x => !x.IsDisposed);
            Assert.NotSame(robot, restored);
            Assert.Equal(new[] { BrokerManagerWidget.Orders, BrokerManagerWidget.Accounts }, Tabs(restored).Select(x => x.WidgetType).ToArray());
            windows = MenuItem(restored, "Windows");
            windows.ShowDropDown();
            // Privacy Mode, switched on before saving, is read back from the new window's filled
            // Windows menu.
            Assert.True(windows.DropDownItems.OfType<ToolStripMenuItem>().First(x => x.Text == "Privacy Mode").Checked);
            windows.HideDropDown();
        }
    }
}
