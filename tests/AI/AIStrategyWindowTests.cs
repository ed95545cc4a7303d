using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AIStrategyWindow;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.XML;
using DataServer;
using Xunit;

namespace Tests.AI
{
    /// <summary>
    /// The AI strategy windows (004) as the program loads them: the extension's menu item opens
    /// the strategy trades window, which fills with the stand-in's AI trades for a user granted
    /// "ai" and shows the marketing panel to one who is not.
    /// </summary>
    [Collection("Windows")]
    public class AIStrategyWindowTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly RecordingHost _host;

        public AIStrategyWindowTests()
        {
            _host = new RecordingHost(_master);
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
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
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is StrategyTradesForm || f is LongTermStrategyTradesForm || f is AIStrategyForm).ToList())
            {
                form.Close();
            }
            GuiEnvironment.Authorizations.Remove("ai");
            _master.ConnectionBase.Reset();
            _server.Stop();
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
        /// Loads the extension as the program does and clicks the strategy trades item.
        /// </summary>
        private StrategyTradesForm OpenTradesWindow()
        {
            ExtensionHelper helper = new ExtensionHelper(_host, "AIStrategyWindowExtension.DLL", "GetExtensions");
            helper.GetExtensions<IMainInit>().Single().MainInit();
            Assert.Equal(3, _host.ToolsMenu.Count);
            List<StrategyTradesForm> before = Application.OpenForms.OfType<StrategyTradesForm>().ToList();
            _host.ToolsMenu["Premium AI Strateg&y Trades Window"]();
            return Application.OpenForms.OfType<StrategyTradesForm>().Except(before).Single();
        }

        private static List<string> Symbols(StrategyTradesForm window)
        {
            DataGridView grid = window.DataGrids.Single();
            return grid.Rows.Cast<DataGridViewRow>().Select(r => ((RowData)r.DataBoundItem).GetSymbol("")).ToList();
        }

        [Fact]
        public void AGrantedUserSeesTheAiTradesOfEverySegment()
        {
            _server.Data.Grant("trader", "ai");
            GuiEnvironment.Authorizations["ai"] = true;

            StrategyTradesForm window = OpenTradesWindow();
            Assert.True(window.DataGrids.Single().Parent.Parent.Parent.Visible);
            // NVDA is at a new high and running up (main); TSLA runs down (the second segment).
            WaitFor(() => Symbols(window).Contains("NVDA") && Symbols(window).Contains("TSLA"), "no AI trades");
        }

        /// <summary>Lets the window work for a while (answers that should not change it).</summary>
        private static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        private static ToolStripMenuItem Item(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                ToolStripMenuItem found = item.Name == name ? item : Item(item.DropDownItems, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        [Fact]
        public void InHistoryModeTheWindowShowsTheDaysTradesNotTheLiveOnesUntilLive()
        {
            _server.Data.Grant("trader", "ai");
            GuiEnvironment.Authorizations["ai"] = true;
            StrategyTradesForm window = OpenTradesWindow();
            WaitFor(() => Symbols(window).Count > 0, "no AI trades");

            // History: All Signals > Yesterday. The stand-in's trades are all of today, so the
            // previous trading day has none, and the live trades must not come in meanwhile.
            ToolStripMenuItem yesterday = Item(window.MyContextMenuStrip.Items, "historyAllYesterdayToolStripMenuItem1");
            yesterday.PerformClick();
            Assert.True(yesterday.Checked);
            WaitFor(() => Symbols(window).Count == 0, "live trades in history mode");
            Pump(2000);
            Assert.Empty(Symbols(window));

            // Live again: the live trades come back.
            Item(window.MyContextMenuStrip.Items, "historyAllLiveToolStripMenuItem1").PerformClick();
            Assert.False(yesterday.Checked);
            WaitFor(() => Symbols(window).Count > 0, "no live trades");
        }

        [Fact]
        public void TheHistoryRangeDialogTakesItsDefaultTodayRange()
        {
            _server.Data.Grant("trader", "ai");
            GuiEnvironment.Authorizations["ai"] = true;
            StrategyTradesForm window = OpenTradesWindow();
            using (AIHistoryForm dialog = new AIHistoryForm(_master, window))
            {
                // As it opens: from today, back to "Today" in the days list.
                dialog.Show(window);
                Application.DoEvents();
                ControlTree.All(dialog).OfType<Button>().Single(b => b.Name == "btnOK").PerformClick();
                Assert.True(dialog.ClickOK);
            }
        }

        [Fact]
        public void TheLongTermWindowShowsTheHeldTradesAsRowsAndTiles()
        {
            _server.Data.Grant("trader", "ai");
            GuiEnvironment.Authorizations["ai"] = true;
            // The long-term feed goes through the program's one connection, the first made
            // (ConnectionMaster.First): in this process that may be an earlier test's, so it is
            // pointed at this test's stand-in (it signs in again with its own user, "trader").
            ConnectionMaster first = ConnectionMaster.First;
            first.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            first.ConnectionBase.Reset();
            ExtensionHelper helper = new ExtensionHelper(_host, "AIStrategyWindowExtension.DLL", "GetExtensions");
            helper.GetExtensions<IMainInit>().Single().MainInit();
            _host.ToolsMenu["Premium AI &Long Term Strategy Trades Window"]();
            LongTermStrategyTradesForm window = Application.OpenForms.OfType<LongTermStrategyTradesForm>().Single();
            DataGridView grid = ControlTree.All(window).OfType<DataGridView>().Single();

            // The stand-in holds every symbol that moved since the close: AAPL long, MSFT short.
            Func<List<RowData>> rows = () => grid.Rows.Cast<DataGridViewRow>().Select(r => (RowData)r.DataBoundItem).ToList();
            WaitFor(() => rows().Any(r => r.GetSymbol("") == "MSFT"), "no long-term trades");
            Assert.Equal("true", rows().Single(r => r.GetSymbol("") == "AAPL").GetAsString("Long", ""));
            WaitFor(() => ControlTree.All(window).OfType<LongTermStrategyTradeTileControl>().Any(t => t.Symbol == "AAPL"), "no tiles");
        }

        [Fact]
        public void TheStrategyWindowListsEverySegmentsStrategiesAndLetsTheFeedGoWhenClosed()
        {
            _server.Data.Grant("trader", "ai");
            GuiEnvironment.Authorizations["ai"] = true;
            ExtensionHelper helper = new ExtensionHelper(_host, "AIStrategyWindowExtension.DLL", "GetExtensions");
            helper.GetExtensions<IMainInit>().Single().MainInit();
            _host.ToolsMenu["Premium A&I Strategy Window"]();
            AIStrategyForm window = Application.OpenForms.OfType<AIStrategyForm>().Single();
            AIStrategyGrid strategyGrid = ControlTree.All(window).OfType<AIStrategyGrid>().Single();
            DataGridView grid = ControlTree.All(strategyGrid).OfType<DataGridView>().Single();
            // The stand-in's strategies: three in "Main", two in "Momentum".
            WaitFor(() => grid.RowCount == 5, "no strategies");
            Pump(1000);
            Assert.Equal(5, grid.RowCount);
            Assert.Contains(strategyGrid.getAIStrategies(), strategy => strategy.Strategy == "Volume Surge");

            // Closed, it answers no later list of segments (another window asks for one).
            window.Close();
            Assert.Empty(strategyGrid.getAIStrategies());
            bool answered = false;
            Action<List<AiSegment>> onSegments = segments => answered = true;
            IAiData main = AiDataManager.Instance().GetAiData("main");
            main.AiSegmentsReceived += onSegments;
            try
            {
                main.RequestSegments();
                WaitFor(() => answered, "no segments");
                Pump(2000);
                Assert.Empty(strategyGrid.getAIStrategies());
            }
            finally
            {
                main.AiSegmentsReceived -= onSegments;
            }
        }

        [Fact]
        public void AUserWithoutTheServiceSeesTheMarketingPanel()
        {
            StrategyTradesForm window = OpenTradesWindow();
            Application.DoEvents();
            Assert.False(window.DataGrids.Single().Parent.Parent.Parent.Visible);
            Assert.Empty(Symbols(window));
        }
    }
}
