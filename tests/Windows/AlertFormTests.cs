/*
 * Starts a local Server on a copied data folder and points a ConnectionMaster at it. It registers
 * that connection and a recording row data extension with GuiEnvironment, then opens an AlertForm
 * for a strategy. The test pumps Windows messages until the grid holds two rows. It then checks
 * the grid, the title, the extension's record and the form's state after it closes.
 * GuiEnvironment's extension list is static, so Dispose takes the extension back out, closes any
 * AlertForm still open, resets the connection and stops the server.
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
using DataServer;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// The classic alert window against the data-server stand-in: it shows the alerts of its
    /// strategy as they stream in and passes them through the row data extensions.
    /// </summary>
    [Collection("Windows")]
    public class AlertFormTests : IDisposable
    {
        /// <summary>
        /// Upper bound for the polling loop. Running out of time does not fail by itself; the
        /// assertions after the loop report it.
        /// </summary>
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly SeeingExtension _extension = new SeeingExtension();

        /// <summary>
        /// Records the window name and symbols of every batch passed to HandleRowData and returns
        /// the rows unchanged, so the grid still shows what the server sent.
        /// </summary>
        private class SeeingExtension : IRowDataExtension
        {
            public readonly List<string> Symbols = new List<string>();
            public readonly List<string> Windows = new List<string>();

            public string GetId() { return "SEEING"; }
            public ToolStripMenuItem GetMenuItem(object host) { return new ToolStripMenuItem("Seeing"); }
            public IList<ColumnInfo> HandleColumnInfo(object host, IList<ColumnInfo> columns) { return columns; }
            public List<RowData> HandleRowData(object host, string windowName, IList<ColumnInfo> columns, List<RowData> rowDatas)
            {
                // The test reads both lists under the same lock, so its reads do not interleave
                // with these adds.
                lock (Symbols)
                {
                    Windows.Add(windowName);
                    Symbols.AddRange(rowDatas.Select(row => row.GetSymbol("")));
                }
                return rowDatas;
            }
            public void SaveToLayout(object host, XmlNode description) { }
            public void RestoreFromLayout(object host, XmlNode description) { }
        }

        public AlertFormTests()
        {
            // Port 0 lets the server take a port, which is read back from _server.Port when the
            // connection factory is built.
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            // The extension list is shared by every test in the process, which is why Dispose
            // removes this entry.
            GuiEnvironment.RowDataExtensions.Add(_extension);
            GuiEnvironment.Add("", _master);
        }

        public void Dispose()
        {
            // ToList takes a copy first, because closing a form removes it from
            // Application.OpenForms while the loop would still be walking it.
            foreach (AlertForm form in Application.OpenForms.OfType<AlertForm>().ToList())
            {
                form.Close();
            }
            GuiEnvironment.RowDataExtensions.Remove(_extension);
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        [Fact]
        public void TheWindowShowsTheAlertsOfItsStrategy()
        {
            AlertForm form = new AlertForm(_master, "Sh_NHP=on&WN=Highs");
            form.Show();
            DataGridView grid = form.Controls.OfType<DataGridView>().Single();
            Stopwatch watch = Stopwatch.StartNew();
            // DoEvents lets the form handle queued messages on this thread while the test waits.
            // The loop stops at two rows or after WAIT_MS, checking every 20 ms.
            while (grid.Rows.Count < 2 && watch.ElapsedMilliseconds < WAIT_MS)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            // New highs: the symbols at the top of their range.
            List<string> symbols = grid.Rows.Cast<DataGridViewRow>().Select(row => ((RowData)row.DataBoundItem).GetSymbol("")).ToList();
            // Rows may arrive in either order, so both sides are compared sorted.
            Assert.Equal(new[] { "NVDA", "PLUG" }, symbols.OrderBy(s => s));
            Assert.Equal("Highs", form.Text);
            Assert.True(form.LiveAlerts.Active);
            lock (_extension.Symbols)
            {
                Assert.Equal(new[] { "NVDA", "PLUG" }, _extension.Symbols.OrderBy(s => s));
                // Every batch the extension saw carried the window name from WN=Highs, the same
                // text the title shows.
                Assert.All(_extension.Windows, name => Assert.Equal("Highs", name));
            }

            form.Close();
            // After Close the form no longer holds its LiveAlerts object.
            Assert.Null(form.LiveAlerts);
        }
    }
}
