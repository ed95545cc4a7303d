/*
 * Loads the performance monitor extension as the program does and checks what its MainInit sets
 * up. That covers a running PerformanceMonitorService, one light in the host's MonitorControls, a
 * Tools item for the monitor window, and a census of open windows reported with each sample.
 * NextSample hooks the service's Sampled event, so assertions run on a reading taken after the
 * windows changed. One test saves and restores the monitor window through a layout; another checks
 * PerformanceSample's health thresholds without any window. Dispose closes forms and lights, stops
 * the service and drops the "ai" authorization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AIStrategyWindow;
using CyleNia.Extensions;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.PerformanceMonitorV2;
using DataServer;
using Xunit;

namespace Tests.Extensions
{
    /// <summary>
    /// The performance monitor (011) as the program loads it: its MainInit starts the monitor,
    /// adds the "Performance Monitor" item and the monitor light, and registers its census of the
    /// Robot's and the AI windows; the monitor window shows the census of what is open.
    /// </summary>
    [Collection("Windows")]
    public class TelnoVexTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly RecordingHost _host;

        public TelnoVexTests()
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
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is StrategyTradesForm || f is PerformanceMonitorWindowV2).ToList())
            {
                form.Close();
            }
            // The lights live in the host rather than in a form, so they are disposed here
            // explicitly.
            foreach (Control control in _host.MonitorControls)
            {
                control.Dispose();
            }
            // The service and the authorizations are static, so they are undone here or the next
            // test would see them.
            PerformanceMonitorService.Stop();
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

        /// <summary>Loads an extension as the program does (ExtensionHelper, then MainInit).</summary>
        private void Load(string fileName)
        {
            ExtensionHelper helper = new ExtensionHelper(_host, fileName, "GetExtensions");
            helper.GetExtensions<IMainInit>().Single().MainInit();
        }

        /// <summary>The next reading of the monitor.</summary>
        private static PerformanceSample NextSample()
        {
            PerformanceSample next = null;
            // The handler only keeps the sample it receives, so WaitFor ends on the first reading
            // after subscribing.
            Action<PerformanceSample> sampled = sample => next = sample;
            PerformanceMonitorService.Sampled += sampled;
            try
            {
                WaitFor(() => next != null, "no reading");
            }
            finally
            {
                // Unsubscribing in finally keeps handlers from piling up on the static event, even
                // when WaitFor's assertion throws.
                PerformanceMonitorService.Sampled -= sampled;
            }
            return next;
        }

        [Fact]
        public void TheMonitorCountsTheAiWindowsGridsAndOpensFromItsLightAndItem()
        {
            Load("TelnoVexExtension.DLL");
            Assert.True(PerformanceMonitorService.Running);
            // Single also asserts that MainInit added exactly one control to the host's monitor
            // area.
            Control light = _host.MonitorControls.Single();

            // An AI strategy trades window (004) with the stand-in's trades, as the program opens it.
            _server.Data.Grant("trader", "ai");
            // The right is granted both on the server for the user and in the client's
            // authorizations before the AI window extension is loaded.
            GuiEnvironment.Authorizations["ai"] = true;
            Load("AIStrategyWindowExtension.DLL");
            // The ampersand is the item's access-key marker and is part of the lookup text.
            _host.ToolsMenu["Premium AI Strateg&y Trades Window"]();
            StrategyTradesForm trades = Application.OpenForms.OfType<StrategyTradesForm>().Single();
            DataGridView grid = trades.DataGrids.Single();
            WaitFor(() => grid.RowCount > 0, "no AI trades");

            // The extension's census counts it as an AI window, by its grids (with their rows).
            PerformanceSample sample = NextSample();
            // Each census name is the window title, " / ", then a grid name, one entry per grid.
            // So the entry count is compared with every DataGridView in the window's control tree,
            // nested ones included.
            List<WindowCensusEntry> entries = sample.Census.Where(e => e.Name.StartsWith(trades.Text + " / ")).ToList();
            Assert.Equal(ControlTree.All(trades).OfType<DataGridView>().Count(), entries.Count);
            Assert.All(entries, e => Assert.Equal(WindowKind.AIWindow, e.Kind));

            // The light opens the monitor window; the item brings the same one forward.
            light.Show();
            // OnClick is protected, so reflection raises the light's click as a user click would.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(light, new object[] { EventArgs.Empty });
            PerformanceMonitorWindowV2 monitor = Application.OpenForms.OfType<PerformanceMonitorWindowV2>().Single();
            // Choosing the item while the window is open must not open a second one; Same checks
            // that the window the light opened is still the only one.
            _host.RealToolsMenu["&Performance Monitor"]();
            Assert.Same(monitor, Application.OpenForms.OfType<PerformanceMonitorWindowV2>().Single());

            // After the next reading the window lists the AI windows, and the light shows the health.
            sample = NextSample();
            Assert.Contains(sample.Census, e => e.Kind == WindowKind.AIWindow && e.Name == trades.Text + " / " + grid.Name && e.Rows > 0);
            ListView census = monitor.Controls.OfType<ListView>().Single();
            ListViewItem ai = census.Items.Cast<ListViewItem>().Single(i => i.Text == WindowKind.AIWindow.ToString());
            // SubItems[2] of the AI row must equal the sum of Rows over all AI entries of the same
            // sample.
            Assert.Equal(sample.Census.Where(e => e.Kind == WindowKind.AIWindow).Sum(e => e.Rows).ToString(), ai.SubItems[2].Text);
            using (Bitmap bitmap = new Bitmap(light.Width, light.Height))
            {
                light.DrawToBitmap(bitmap, new Rectangle(0, 0, light.Width, light.Height));
                // The light's centre pixel must be the colour ColorOf gives for the sample's
                // health.
                Assert.Equal(PerformanceMonitorLight.ColorOf(sample.Health).ToArgb(), bitmap.GetPixel(light.Width / 2, light.Height / 2).ToArgb());
            }
        }

        [Fact]
        public void TheMonitorWindowIsKeptInTheLayout()
        {
            Load("TelnoVexExtension.DLL");
            _host.RealToolsMenu["&Performance Monitor"]();
            PerformanceMonitorWindowV2 monitor = Application.OpenForms.OfType<PerformanceMonitorWindowV2>().Single();
            XmlDocument layout = new XmlDocument();
            XmlElement root = layout.CreateElement("LAYOUT");
            layout.AppendChild(root);
            // SaveLayout writes the window into root. Restore, run after the window is closed,
            // must rebuild exactly one monitor window from it.
            monitor.SaveLayout(root);
            monitor.Close();

            LayoutManager.Instance().Restore(root, false, false, false, "", "", 0);
            Assert.Single(Application.OpenForms.OfType<PerformanceMonitorWindowV2>());
        }

        [Fact]
        public void ASlowUiOrPingMakesTheHealthBusyThenPoor()
        {
            // Read together: a UI delay of 249 ms with CPU at 79 stays Good, and CPU 80 or a ping
            // of 1250 ms is Busy. A UI delay of 1 s, or a 5 s ping even with CPU at 10, is Poor.
            Assert.Equal(PerformanceHealth.Good, new PerformanceSample { UiDelay = TimeSpan.FromMilliseconds(249), CpuPercent = 79 }.Health);
            Assert.Equal(PerformanceHealth.Busy, new PerformanceSample { CpuPercent = 80 }.Health);
            Assert.Equal(PerformanceHealth.Busy, new PerformanceSample { Ping = TimeSpan.FromMilliseconds(1250) }.Health);
            Assert.Equal(PerformanceHealth.Poor, new PerformanceSample { UiDelay = TimeSpan.FromSeconds(1) }.Health);
            Assert.Equal(PerformanceHealth.Poor, new PerformanceSample { Ping = TimeSpan.FromSeconds(5), CpuPercent = 10 }.Health);
        }
    }
}
