using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AIStrategyWindow;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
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
        private readonly Dictionary<string, Action> _menu = new Dictionary<string, Action>();

        private class Host : IMainProgram
        {
            private readonly AIStrategyWindowTests _test;
            public Host(AIStrategyWindowTests test) { _test = test; }
            public ToolStripMenuItem AddToToolsMenu(string name, Action callback) { _test._menu[name] = callback; return new ToolStripMenuItem(name); }
            public ToolStripMenuItem AddToRealToolsMenu(string name, Action callback) { return new ToolStripMenuItem(name); }
            public ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback) { return null; }
            public void AddMonitorControl(Control control) { }
            public IConnectionMaster ConnectionMaster { get { return _test._master; } }
            public string AppNameInternal { get { return "Test"; } }
            public bool DockPanelMode { get { return false; } }
            public string MainDockPanelName { get { return ""; } }
            public string MainDockPanelTitle { get { return ""; } }
            public LayoutManager LayoutManager { get { return LayoutManager.Instance(); } }
        }

        public AIStrategyWindowTests()
        {
            _server = new Server(new ServerData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData")), 0);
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
            foreach (Form form in Application.OpenForms.OfType<StrategyTradesForm>().ToList())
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
            ExtensionHelper helper = new ExtensionHelper(new Host(this), "AIStrategyWindowExtension.DLL", "GetExtensions");
            helper.GetExtensions<IMainInit>().Single().MainInit();
            Assert.Equal(3, _menu.Count);
            List<StrategyTradesForm> before = Application.OpenForms.OfType<StrategyTradesForm>().ToList();
            _menu["Premium AI Strateg&y Trades Window"]();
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
