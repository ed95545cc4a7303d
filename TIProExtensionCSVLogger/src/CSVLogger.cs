/*
 * Writes the rows that row-data hosts receive into CSV files, with logging switched on or off for
 * each host. GetExtensions builds the single instance, and GetMenuItem gives each host a checkable
 * item whose click updates _enabledForHost. While a host is enabled, HandleRowData sends each row
 * to LogRowData. LogRowData asks LogFilePath for a file name, writes a header if the file is new,
 * then appends a timestamped line. SaveToLayout and RestoreFromLayout keep the same per-host flag
 * in layout XML under ENABLED.
 */
namespace TIProExtensionCSVLogger {
	using System;
	using System.Collections;
	using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
	using System.Xml;
	using CyleNia.Extensions;
	using CyleNia.MiscSupport;
    using CyleNia.TIProData;
    using CyleNia.TIProData.Interfaces;
    using CyleNia.TIProGUI;
	using CyleNia.XML;
	
	public class CSVLogger : IMainInit, IRowDataExtension {				
		private const string VERSION = "0.04";

		readonly IMainProgram _mainProgram;
		public static IList<object> GetExtensions(object mainProgram) {
			// The object passed in must implement IMainProgram, otherwise the cast throws
			// InvalidCastException.
			return new List<object> { new CSVLogger((IMainProgram)mainProgram) };
		}

		CSVLogger(IMainProgram mainProgram)
		{
			_mainProgram = mainProgram;
		}

        /// <summary>
        /// Keys are the host objects themselves. A missing key counts as disabled, so every lookup
        /// checks ContainsKey before reading.
        /// </summary>
        private Dictionary<object, bool> _enabledForHost = new Dictionary<object, bool>();

        public void MainInit()
        {
            ISendManager sendManager = GuiEnvironment.FindConnectionMaster("").SendManager;
            GuiEnvironment.RecordUseCase("Extensions.IRowDataExtension.CSVLogger" + VERSION + ".Loaded", sendManager);
        }

        public ToolStripMenuItem GetMenuItem(object host) {
            RowDataHostMenuItem item = new RowDataHostMenuItem();
            item.Text = "Alert Logging" ;
            item.CheckOnClick = true;
            // Checks the key first, so a host never seen before shows unchecked instead of
            // throwing KeyNotFoundException.
            item.Checked = _enabledForHost.ContainsKey(host) && _enabledForHost[host];
            item.RowDataHost = host;
            item.Click += menuItem_Click;

            return item;
        }

        private class RowDataHostMenuItem : ToolStripMenuItem
        {
            public object RowDataHost { get; set; }
        }

        /// <summary>
        /// Because CheckOnClick is set, Checked already holds the state after the click. Checking
        /// stores true for the host, and unchecking removes the host's entry.
        /// </summary>
        private void menuItem_Click(object sender, EventArgs e) {
            RowDataHostMenuItem item = sender as RowDataHostMenuItem;
            if (item != null) {
                if (item.Checked) {
                    ISendManager sendManager = GuiEnvironment.FindConnectionMaster("").SendManager;
                    GuiEnvironment.RecordUseCase("Extensions.IRowDataExtension.CSVLogger" + VERSION + ".Enabled", sendManager);
                    
                    if (_enabledForHost.ContainsKey(item.RowDataHost)) {
                        _enabledForHost[item.RowDataHost] = item.Checked;
                    }
                    else
                    {
                        _enabledForHost.Add(item.RowDataHost, item.Checked);
                    }
                }
                else {
                    if (_enabledForHost.ContainsKey(item.RowDataHost)) {
                        _enabledForHost.Remove(item.RowDataHost);
                    }
                    ISendManager sendManager = GuiEnvironment.FindConnectionMaster("").SendManager;
                    GuiEnvironment.RecordUseCase("Extensions.IRowDataExtension.CSVLogger" + VERSION + ".Enabled", sendManager);
                }
           }
        }

        public IList<ColumnInfo> HandleColumnInfo(object host, IList<ColumnInfo> columns) {
            // Returns the columns unchanged, so the logger adds no columns of its own.
            return columns;
        }

        public List<RowData> HandleRowData(object host, string windowName, IList<ColumnInfo> columns, List<RowData> rowDatas) {
            if (_enabledForHost.ContainsKey(host) && _enabledForHost[host]) {
                // For TopListForm hosts, the day's non-historical file is deleted before each
                // batch, so that file keeps only the latest list and not every past update.
                if (host is TopListForm) {
                    this.DeleteCsvFile(windowName);
                }
                foreach (RowData rowData in rowDatas) {
                    this.LogRowData(windowName, columns, rowData);
                }
            }
            return rowDatas;
        }

        public string GetId() {
            return "ROWDATA_LOGGER";
        }

        public void SaveToLayout(object host, XmlNode description) {
            if (_enabledForHost.ContainsKey(host) && _enabledForHost[host]) {
                XmlHelper.SetProperty(description, "ENABLED", true);
            }
            else {
                XmlHelper.SetProperty(description, "ENABLED", false);
            }
        }

        public void RestoreFromLayout(object host, XmlNode description) {
            bool enabled = XmlHelper.Property(description, "ENABLED", false);
            if (_enabledForHost.ContainsKey(host)) {
                _enabledForHost[host] = enabled;
            }
            else {
                _enabledForHost.Add(host, enabled);
            }
        }

        private string GetCsvHeader(IList<ColumnInfo> columns) {
            string tooltip = "";
            string pad = "";
            foreach (ColumnInfo column in columns) {
                String name = column.Description;
                // Each description is wrapped in double quotes and joined with commas. For
                // example, columns "Symbol" and "Price" give "Symbol","Price", and no columns give
                // an empty string.
                tooltip = tooltip + pad + $"\"{name}\"";
                pad = ",";
            }
            return tooltip;
        }

        private string GetCsv(RowData rowData, IList<ColumnInfo> columns) {
            string tooltip = "";
            string pad = "";
            foreach (ColumnInfo column in columns) {
                String key = column.WireName;
                // A column with no value in this row is written as "" so the fields still line up
                // with the header.
                string value = rowData.GetAsString(key, "");
                tooltip = tooltip + pad + $"\"{value}\"";
                pad = ",";
            }
            return tooltip;
        }

        private void DeleteCsvFile(string windowName) {
            try {
                // Uses historical = false, so any .history file is left alone. Errors during the
                // delete are ignored.
                string filePath = LogFilePath(windowName, false);
                if (File.Exists(filePath)) {
                    File.Delete(filePath);
                }
            }
            catch { }
        }

        private void LogRowData(string windowName, IList<ColumnInfo> columns, RowData rowData) {
            try {
                // Rows whose data holds a HISTORICAL key go to a separate .history file. If Data
                // is not a Dictionary<object, object>, the cast throws, the catch below handles
                // it, and the row is not written.
                bool historical = ((Dictionary<object, object>)rowData.Data).ContainsKey("HISTORICAL");
                String filePath = LogFilePath(windowName, historical);

                // The header is written only when the file does not exist yet; FileMode.Append
                // creates the file. The TimeStamp column in the header matches the timestamp put
                // in front of each row.
                if (!File.Exists(filePath)) {
                    String header = GetCsvHeader(columns);
                    using (FileStream binaryFileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None)) {
                        using (StreamWriter streamWriter = new StreamWriter(binaryFileStream)) {
                            streamWriter.WriteLine("TimeStamp," + header);
                        }
                    }
                }
                // FileShare.None means no other open of this file can succeed while the line is
                // being written. Any failure here drops this one row.
                using (FileStream binaryFileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None)) {
                    using (StreamWriter streamWriter = new StreamWriter(binaryFileStream)) {
                        string csv = GetCsv(rowData, columns);
                        streamWriter.WriteLine(GetLogTimestamp() + "," + csv);
                    }
                }
            }
            catch (Exception ex) {
                ex.ToString();
            }
        }

        private static string GetLogTimestamp() {
            // Local time to the second. Rows written within the same second get identical
            // timestamps.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private string LogFilePath(string windowName, bool historical) {
            string cleanWindowName = CleanFileName(windowName);
            string historicalSuffix = "";
            if (historical) {
                historicalSuffix = ".history";
            }
            string unique = "";
            // Builds the config key from the window name, with spaces and "@" changed to "_". For
            // example, "My List@1" becomes "My_List_1", which is looked up under
            // GUI_LIB/ROWDATA_LOGGER.
            string handleForXml = cleanWindowName.Replace(" ", "_");
            handleForXml = handleForXml.Replace("@", "_");
            var xmlNode = XmlHelper.Node(XmlHelper.Node(
                  XmlHelper.Node(GuiEnvironment.AppConfig, "GUI_LIB"), 
                this.GetId()), 
                handleForXml);
            // When DONT_OVERWRITE is "1", a suffix based on ServerFormats.ToTimeT of the current
            // time is added. Rows written at different times can then land in different files.
            if (XmlHelper.Property(xmlNode, "DONT_OVERWRITE", "0") == "1") {
                unique = "." + ServerFormats.ToTimeT(ServerFormats.Now).ToString();
            }
            // For example, window "Top: Gainers" with historical rows gives
            // DataDirectory\alertlogging.Top Gainers.<yyyyMMdd>.history.csv. Because the date is
            // in the name, a new file starts each local day.
            return GuiEnvironment.DataDirectory + "\\alertlogging." + cleanWindowName + "." + DateTime.Now.ToString("yyyyMMdd") + unique + historicalSuffix + ".csv";
        }

        private static string CleanFileName(string fileName) {
            // Removes every character that is invalid in a file name, one character at a time. For
            // example, "a/b:c" becomes "abc".
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }
    }
}
