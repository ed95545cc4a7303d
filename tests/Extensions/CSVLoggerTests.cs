using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using Xunit;

namespace Tests.Extensions
{
    /// <summary>
    /// The CSV logger extension (013): loaded as the program loads it, its "Alert Logging" item on a
    /// top list window writes the window's rows to DataDirectory\alertlogging.&lt;win&gt;.&lt;yyyyMMdd&gt;.csv,
    /// and its setting goes into the window's layout.
    /// </summary>
    [Collection("Windows")]
    public class CSVLoggerTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "csvlogger-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read when the instance is created, before the constructor changes it, so Dispose can put
        /// the process-wide setting back for later tests.
        /// </summary>
        private readonly string _oldDataDirectory = GuiEnvironment.DataDirectory;
        /// <summary>
        /// Every extension LoadLogger registers, so Dispose can remove each one from the shared
        /// GuiEnvironment list.
        /// </summary>
        private readonly List<IRowDataExtension> _added = new List<IRowDataExtension>();

        public CSVLoggerTests()
        {
            Directory.CreateDirectory(_folder);
            // Set before anything is logged, so the files land in this test's folder, where FileOf
            // looks for them.
            GuiEnvironment.DataDirectory = _folder;
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            GuiEnvironment.Add("", _master);
        }

        public void Dispose()
        {
            // ToList copies the open forms first, because closing a form changes
            // Application.OpenForms during the loop.
            foreach (Form form in Application.OpenForms.OfType<TopListForm>().ToList())
            {
                form.Close();
            }
            foreach (IRowDataExtension extension in _added)
            {
                GuiEnvironment.RowDataExtensions.Remove(extension);
            }
            GuiEnvironment.DataDirectory = _oldDataDirectory;
            _master.ConnectionBase.Reset();
            _server.Stop();
            // If deleting throws an IOException, for example while a log file is still in use, the
            // folder is left behind instead of failing the test.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The logger as the program loads it: ExtensionHelper finds CSVLoggerExtension.DLL, the
        /// program calls MainInit and hands the IRowDataExtension items to GuiEnvironment.
        /// </summary>
        private IRowDataExtension LoadLogger()
        {
            // The host gets the connection registered under the empty name, which is the one the
            // constructor added.
            ExtensionHelper helper = new ExtensionHelper(new RecordingHost(GuiEnvironment.FindConnectionMaster("")), "CSVLoggerExtension.DLL", "GetExtensions");
            // MainInit runs before the row-data extensions are taken, in the same order the
            // program uses.
            foreach (IMainInit init in helper.GetExtensions<IMainInit>())
            {
                init.MainInit();
            }
            // Single() fails unless the DLL supplies exactly one IRowDataExtension.
            IRowDataExtension logger = helper.GetExtensions<IRowDataExtension>().Single();
            GuiEnvironment.RowDataExtensions.Add(logger);
            _added.Add(logger);
            return logger;
        }

        private string FileOf(string window, string suffix = "")
        {
            // Builds the path alertlogging.<window>.<yyyyMMdd><suffix>.csv from today's local
            // date. For example, FileOf("Highs ab", ".history") gives alertlogging.Highs
            // ab.<yyyyMMdd>.history.csv.
            return Path.Combine(_folder, "alertlogging." + window + "." + DateTime.Now.ToString("yyyyMMdd") + suffix + ".csv");
        }

        /// <summary>
        /// The WireName is the key of the value in RowData.Data, and the Description is what the
        /// logger writes in the header, as the expected "TimeStamp,\"Symbol\",\"Price\"" line
        /// shows.
        /// </summary>
        private static List<ColumnInfo> Columns()
        {
            return new List<ColumnInfo>
            {
                new ColumnInfo { WireName = "D_Symbol", Description = "Symbol" },
                new ColumnInfo { WireName = "price", Description = "Price" },
            };
        }

        private static RowData Row(string symbol, string price, bool historical = false)
        {
            RowData row = new RowData();
            row.Data["D_Symbol"] = symbol;
            row.Data["price"] = price;
            if (historical)
            {
                // The HISTORICAL flag sends the row to the .history file instead of the live one.
                row.Data["HISTORICAL"] = "1";
            }
            return row;
        }

        private static string[] Lines(string path)
        {
            // FileShare.ReadWrite lets the test read the file while the logger may still hold it
            // open for writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                // Splitting on both '\n' and '\r' and dropping empty entries gives one entry per
                // line whatever the line ending, with no trailing blank.
                return reader.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void AlertLoggingOnATopListWritesItsLatestListAndIsKeptInTheLayout()
        {
            IRowDataExtension logger = LoadLogger();
            // WN=Logged+List names the window, and the log file takes that name, with the + read
            // as a space.
            TopListForm form = new TopListForm(_master, "form=1&sort=MaxFCP&count=3&WN=Logged+List");
            form.Show();
            ToolStripMenuItem item = form.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Alert Logging");
            item.PerformClick();
            Assert.True(item.Checked);

            string path = FileOf("Logged List");
            DataGridView grid = form.Controls.OfType<DataGridView>().Single();
            Stopwatch watch = Stopwatch.StartNew();
            // The list comes again every second: wait for one written with the window's columns.
            Func<bool> logged = () =>
            {
                try
                {
                    // Keep waiting until the grid has rows and the file's first line is a header
                    // holding the quoted column descriptions.
                    return grid.Rows.Count > 0 && Lines(path)[0].Contains("\"Symbol\"");
                }
                catch (Exception e) when (e is IOException || e is IndexOutOfRangeException)
                {
                    return false;
                }
            };
            while (!logged() && watch.ElapsedMilliseconds < WAIT_MS)
            {
                // DoEvents lets queued UI work, such as filling the grid, run while the test
                // thread waits.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(logged(), "no log file");

            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("LAYOUT");
            document.AppendChild(root);
            // SaveLayout writes the logger's setting as a ROWDATA_LOGGER element with an ENABLED
            // attribute.
            form.SaveLayout(root);
            Assert.Equal("True", root.SelectSingleNode("//ROWDATA_LOGGER/@ENABLED")?.Value);

            // The window restored from that layout has its logging on too.
            TopListForm.RegisterLayout();
            LayoutManager.Instance().Restore(root, false, false, false, "", "", 0);
            // The restored window is the only TopListForm other than form.
            TopListForm restored = Application.OpenForms.OfType<TopListForm>().Single(f => f != form);
            Assert.True(restored.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Alert Logging").Checked);
            restored.Close();

            // Switched off, the layout says so, and the file keeps the last list.
            item = form.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Alert Logging");
            // A second click turns logging off again.
            item.PerformClick();
            // A header, then one line for each row of the latest list: the file starts again with
            // every list, so it is read once the list being written when logging stopped is whole.
            string[] lines = Lines(path);
            // Re-reads the file until the lines after the header match the grid's row count,
            // because the file is rewritten with each list.
            watch.Restart();
            while (lines.Length - 1 != grid.Rows.Count && watch.ElapsedMilliseconds < WAIT_MS)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
                lines = Lines(path);
            }
            Assert.StartsWith("TimeStamp,", lines[0]);
            Assert.Equal(grid.Rows.Count, lines.Length - 1);
            List<string> symbols = grid.Rows.Cast<DataGridViewRow>().Select(r => ((RowData)r.DataBoundItem).GetSymbol("")).ToList();
            // Each symbol in the grid appears, in quotes, on some line of the file.
            Assert.All(symbols, s => Assert.Contains(lines, l => l.Contains("\"" + s + "\"")));

            // Clears the earlier saved layout, so the lookup below finds only the new setting.
            root.RemoveAll();
            form.SaveLayout(root);
            Assert.Equal("False", root.SelectSingleNode("//ROWDATA_LOGGER/@ENABLED")?.Value);
        }

        [Fact]
        public void OtherWindowsAppendAndHistoricalRowsGoToTheirOwnFile()
        {
            IRowDataExtension logger = LoadLogger();
            // Any object can serve as the window key, and the logger keeps its setting for each
            // object separately.
            object alertWindow = new object();
            XmlDocument document = new XmlDocument();
            XmlElement settings = document.CreateElement("ROWDATA_LOGGER");
            settings.SetAttribute("ENABLED", "True");
            // A layout element with ENABLED=True turns logging on for this key without a form.
            logger.RestoreFromLayout(alertWindow, settings);

            // Unlike the top list window, whose file starts over with each list, this window's
            // second call appends to the same file.
            logger.HandleRowData(alertWindow, "Highs a/b", Columns(), new List<RowData> { Row("AAPL", "1") });
            logger.HandleRowData(alertWindow, "Highs a/b", Columns(), new List<RowData> { Row("MSFT", "2"), Row("IBM", "3", true) });

            // Characters that a file name cannot hold are dropped from the window's name.
            string[] live = Lines(FileOf("Highs ab"));
            Assert.Equal("TimeStamp,\"Symbol\",\"Price\"", live[0]);
            // Each line starts with a time stamp and a comma, so cutting at the first comma leaves
            // the quoted values. IBM is absent because its row is historical.
            Assert.Equal(new[] { "\"AAPL\",\"1\"", "\"MSFT\",\"2\"" }, live.Skip(1).Select(l => l.Substring(l.IndexOf(',') + 1)));
            string[] history = Lines(FileOf("Highs ab", ".history"));
            // The history file holds a header plus IBM's line.
            Assert.Equal(2, history.Length);
            Assert.EndsWith(",\"IBM\",\"3\"", history[1]);

            // A window whose logging is not on writes nothing.
            logger.HandleRowData(new object(), "Quiet", Columns(), new List<RowData> { Row("AAPL", "1") });
            // The key with no restored setting leaves no file behind.
            Assert.False(File.Exists(FileOf("Quiet")));
        }
    }
}
