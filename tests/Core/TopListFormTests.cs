/*
 * Opens real TopListForm windows, and one AlertWindowV2, against a local data Server on a free
 * port, through a ConnectionMaster signed in as "trader". A CountingExtension registered in
 * GuiEnvironment.RowDataExtensions watches every row list, column list and layout save or restore
 * that the windows pass through it. The constructor starts the server and registers the extension
 * and the master. Dispose closes every TopListForm still open, unregisters the extension, resets
 * the connection and stops the server, so the next test finds no leftover windows. WaitFor pumps
 * the message loop while it polls, so updates queued for the UI thread can run. The last two tests
 * hold the window back until the server has answered, then check that every grid change still ran
 * on the test's own thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using DataServer;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// The top list window against the data-server stand-in: it shows the ranked rows, passes
    /// them through the row data extensions and keeps their settings in its layout.
    /// </summary>
    [Collection("Windows")]
    public class TopListFormTests : IDisposable
    {
        /// <summary>
        /// Upper bound in milliseconds for every wait in these tests: 15000 ms, so a window gets 15
        /// seconds to fill before the test fails.
        /// </summary>
        private const int WAIT_MS = 15000;

        /// <summary>
        /// Created on port 0 so that the system picks a free port, which is read back from Port
        /// once the server has started.
        /// </summary>
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so the counts start from zero in
        /// every test.
        /// </summary>
        private readonly CountingExtension _extension = new CountingExtension();

        /// <summary>
        /// Records what the window hands to its row data extensions and returns every list
        /// unchanged, so the grid shows exactly what the server sent.
        /// </summary>
        private class CountingExtension : IRowDataExtension
        {
            /// <summary>
            /// The window name from each HandleRowData call, in call order and with repeats kept.
            /// </summary>
            public readonly List<string> Windows = new List<string>();
            /// <summary>
            /// Rises by one on each row list and is read from other threads by the waits below.
            /// </summary>
            public int RowLists;
            public int Columns;
            /// <summary>
            /// Set only by RestoreFromLayout and echoed in the Checked state of the menu item.
            /// </summary>
            public bool Restored;

            public string GetId() { return "COUNTING"; }
            public ToolStripMenuItem GetMenuItem(object host) { return new ToolStripMenuItem("Counting") { Checked = Restored }; }
            public IList<ColumnInfo> HandleColumnInfo(object host, IList<ColumnInfo> columns) { Columns = columns.Count; return columns; }
            public List<RowData> HandleRowData(object host, string windowName, IList<ColumnInfo> columns, List<RowData> rowDatas)
            {
                RowLists++;
                Windows.Add(windowName);
                return rowDatas;
            }
            /// <summary>
            /// Writes "1" once at least one row list has come through and "0" before that; the cast
            /// throws if the node is not an element.
            /// </summary>
            public void SaveToLayout(object host, XmlNode description) { ((XmlElement)description).SetAttribute("SEEN", RowLists > 0 ? "1" : "0"); }
            public void RestoreFromLayout(object host, XmlNode description)
            {
                // True only for exactly "1"; GetAttribute gives an empty string when the attribute
                // is missing, so an older layout restores as false.
                Restored = ((XmlElement)description).GetAttribute("SEEN") == "1";
                // Runs synchronously inside the restore, so anything it waits on also holds up the
                // rest of the restore, including showing the window.
                HoldRestore?.Invoke((Form)host);
            }

            /// <summary>Run while the window is being restored, before it is shown.</summary>
            public Action<Form> HoldRestore;
        }

        /// <summary>
        /// The server must be started before its Port is read for the connection factory.
        /// </summary>
        public TopListFormTests()
        {
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            // RowDataExtensions is shared by every window in the process, so Dispose must take the
            // extension out again.
            GuiEnvironment.RowDataExtensions.Add(_extension);
            GuiEnvironment.Add("", _master);
        }

        public void Dispose()
        {
            // ToList copies the forms first, because closing a form takes it out of
            // Application.OpenForms while the loop would still be walking it.
            foreach (TopListForm form in Application.OpenForms.OfType<TopListForm>().ToList())
            {
                form.Close();
            }
            GuiEnvironment.RowDataExtensions.Remove(_extension);
            // The connection is reset before the server stops.
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        /// <summary>
        /// Polls every 20 ms and calls DoEvents between polls, so messages queued for this thread,
        /// such as grid updates marshalled from the network, are run. The assertion checks the
        /// condition one last time after the 15 seconds, so a condition that turns true at the very
        /// end still passes.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < WAIT_MS)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(done(), "the window did not get its list");
        }

        private static DataGridView GridOf(Form form)
        {
            // Looks only at controls placed directly on the form; Single throws when there is no
            // grid or more than one.
            return form.Controls.OfType<DataGridView>().Single();
        }

        [Fact]
        public void TheWindowShowsTheRankedListAndItsExtensionsSeeIt()
        {
            // The test expects WN=Big+Movers to become the title "Big Movers", the sort MaxFCP to
            // become the wire name c_FCP, and count=3 to cap the rows.
            TopListForm form = new TopListForm(_master, "form=1&sort=MaxFCP&count=3&MinPrice=5&WN=Big+Movers");
            form.Show();
            DataGridView grid = GridOf(form);
            // Both are waited on because the grid can fill before or after the extension sees the
            // list.
            WaitFor(() => grid.Rows.Count > 0 && _extension.RowLists > 0);

            Assert.Equal("Big Movers", form.Text);
            Assert.Equal("c_FCP", form.SortWireName);
            // Three is only a cap, so anything from one to three rows passes.
            Assert.InRange(grid.Rows.Count, 1, 3);
            Assert.True(grid.Columns.Count > 0);
            Assert.Contains("Big Movers", _extension.Windows);

            // The ranking is the server's: change from the close, largest first.
            List<double> changes = grid.Rows.Cast<DataGridViewRow>()
                .Select(row => double.Parse(((RowData)row.DataBoundItem).GetAsString("c_FCP", "0"), System.Globalization.CultureInfo.InvariantCulture)).ToList();
            // The list equals its own descending sort only when it never rises. For example 4.2,
            // 3.1, 3.1 passes, while 3.1, 4.2 fails. A row without c_FCP parses as 0.
            Assert.Equal(changes.OrderByDescending(c => c), changes);
        }

        [Fact]
        public void TheWindowAndItsExtensionSettingsComeBackFromALayout()
        {
            // LayoutManager can only save and rebuild TopListForms once the form type is
            // registered, so each layout test calls this first.
            TopListForm.RegisterLayout();
            TopListForm form = new TopListForm(_master, "form=1&sort=MaxFCP&count=3&WN=Saved");
            // Set before the layout is saved, so that the saved layout carries it and the restored
            // window can be checked for it.
            form.Pinned = true;
            form.Show();
            WaitFor(() => _extension.RowLists > 0);

            XmlDocument layout = LayoutManager.Instance().SaveAll();
            form.Close();
            // Cleared after the save, so a true value later can only come from RestoreFromLayout
            // reading SEEN="1".
            _extension.Restored = false;

            LayoutManager.Instance().Restore(layout.DocumentElement, false, false, false, "", "", 0);
            // The closed window may still be listed, so disposed forms are skipped; Single then
            // demands exactly one live TopListForm.
            TopListForm back = Application.OpenForms.OfType<TopListForm>().Single(f => !f.IsDisposed);
            // Equal config strings show that the rebuilt window took back the same settings as the
            // saved one.
            Assert.Equal(form.GetConfigString(), back.GetConfigString());
            Assert.True(back.Pinned);
            Assert.True(_extension.Restored);
        }

        [Fact]
        public void ARestoredWindowGetsTheListOnItsOwnThreadWhenTheServerAnswersBeforeItIsShown()
        {
            TopListForm.RegisterLayout();
            TopListForm form = new TopListForm(_master, "form=1&sort=MaxFCP&count=3&WN=Restored");
            form.Show();
            WaitFor(() => _extension.RowLists > 0);
            XmlDocument layout = LayoutManager.Instance().SaveAll();
            form.Close();

            // The restore is held until the server has sent the list, so that the list comes
            // while the restored window is not shown yet.
            int uiThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // A set, so repeated events from one thread count once and the final check sees only
            // the distinct thread ids.
            HashSet<int> threads = new HashSet<int>();
            DataGridView grid = null;
            // Hooks the restored window's grid before it is shown, then blocks the UI thread until
            // RowLists rises above its value on entry, or 15 seconds pass. Because this thread is
            // blocked, any new row list in that time must have come in on another thread.
            _extension.HoldRestore = restored =>
            {
                grid = GridOf(restored);
                grid.ColumnAdded += (sender, e) => threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
                ((System.ComponentModel.IBindingList)grid.DataSource).ListChanged += (sender, e) => threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
                int before = _extension.RowLists;
                System.Threading.SpinWait.SpinUntil(() => _extension.RowLists > before, WAIT_MS);
            };
            LayoutManager.Instance().Restore(layout.DocumentElement, false, false, false, "", "", 0);
            // Cleared so that no later restore blocks.
            _extension.HoldRestore = null;
            // WaitFor pumps messages, so updates that were marshalled to the UI thread while it
            // was blocked can reach the grid now.
            WaitFor(() => grid.Rows.Count > 0 && grid.Columns.Count > 0);

            // Any ColumnAdded or ListChanged raised on a network thread would add a second id and
            // fail the test.
            Assert.Equal(new[] { uiThread }, threads);
            Assert.False(grid.InvokeRequired);
        }

        [Fact]
        public void AV2WindowGetsItsFirstAnswerOnItsOwnThreadWhenTheServerAnswersBeforeItIsShown()
        {
            // The window is built as a restore builds it and is shown only once the server has
            // sent its columns and alerts.
            int uiThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            HashSet<int> threads = new HashSet<int>();
            AlertWindowV2 window = new AlertWindowV2(_master, "Sh_NHP=on&Sh_NLP=on&WN=Highs");
            DataGridView grid = GridOf(window);
            grid.ColumnAdded += (sender, e) => threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
            ((System.ComponentModel.IBindingList)grid.DataSource).ListChanged += (sender, e) => threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);
            bool answered = false;
            // SpinUntil blocks the UI thread without pumping messages, so the first answer arrives
            // before Show, and anything sent to this thread waits for WaitFor.
            window.LiveAlerts.StreamingAlertsData += (rows, source) => answered = true;
            System.Threading.SpinWait.SpinUntil(() => answered, WAIT_MS);
            window.Show();
            WaitFor(() => grid.Rows.Count > 0 && grid.Columns.Count > 0);
            // Closed here because Dispose only closes TopListForms.
            window.Close();

            Assert.Equal(new[] { uiThread }, threads);
        }
    }
}
