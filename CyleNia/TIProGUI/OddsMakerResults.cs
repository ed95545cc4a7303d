using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.OddsMakerConfiguration;
using CyleNia.XML;
using LumenWorks.Framework.IO.Csv;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The results of an OddsMaker back test of a strategy: its trades (from the test's CSV: one
    /// record a trade, with Symbol, Entry Time, Entry Price, Exit Time and Exit Price) and what
    /// they add up to: the number of trades, the part that made money, the profit factor and the
    /// total. The results (with the strategy's name) are kept in the layout.
    /// </summary>
    public class OddsMakerResults : Form, ISaveLayout
    {
        public const string FORM_TYPE = "ODDSMAKER_RESULTS";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly string _strategyName;
        private readonly bool _long;
        private readonly DataGridView _grid = new DataGridView();
        private readonly Label _summary = new Label();
        private string _csv = "";

        /// <param name="request">The test that was run (its direction tells long from short trades).</param>
        /// <param name="connectionMaster">The connection the test ran on.</param>
        /// <param name="configWindow">The settings window the test was started from.</param>
        /// <param name="strategyName">The name of the strategy tested.</param>
        /// <param name="settings">The settings of the test.</param>
        public OddsMakerResults(OddsMakerRequest request, IConnectionMaster connectionMaster, OddsMakerConfigWindow configWindow, string strategyName, OddsMakerConfigMemento settings)
        {
            _strategyName = strategyName ?? "";
            _long = request != null ? request.SuccessDirectionUp : settings == null || settings.Long;
            Text = "OddsMaker Results" + (_strategyName == "" ? "" : " - " + _strategyName);
            Size = new Size(640, 420);
            _windowIconCache.SetIcon(this);
            BuildWindow();
        }

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return _windowIconCache; }
        }

        public bool Pinned { get; set; }

        /// <summary>
        /// Makes results windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            OddsMakerConfigMemento settings = new OddsMakerConfigMemento { Long = XmlHelper.Property(description, "LONG", true) };
            OddsMakerResults form = new OddsMakerResults(null, null, null, XmlHelper.Property(description, "STRATEGY", ""), settings);
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            form.SetCSV(XmlHelper.Property(description, "CSV", ""));
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "STRATEGY", _strategyName);
            XmlHelper.SetProperty(description, "LONG", _long);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlHelper.SetProperty(description, "CSV", _csv);
        }

        /// <summary>
        /// A trade of a test's CSV, from the current record; null when the record does not hold
        /// one (a field missing or not a number or time). The exit price in the CSV is where the
        /// trade ended, whether by the stop, the target or the time, so the stop and target
        /// settings need not be applied again.
        /// </summary>
        public static OddsMakerTradeRecord GetTradeFromCsvRecord(CsvReader reader, bool isLong, bool useStopLoss, bool useProfitTarget)
        {
            try
            {
                double entryPrice;
                double exitPrice;
                DateTime entryTime;
                DateTime exitTime;
                if (!double.TryParse(reader["Entry Price"], NumberStyles.Float, CultureInfo.InvariantCulture, out entryPrice)
                    || !double.TryParse(reader["Exit Price"], NumberStyles.Float, CultureInfo.InvariantCulture, out exitPrice)
                    || !DateTime.TryParse(reader["Entry Time"], CultureInfo.InvariantCulture, DateTimeStyles.None, out entryTime)
                    || !DateTime.TryParse(reader["Exit Time"], CultureInfo.InvariantCulture, DateTimeStyles.None, out exitTime))
                {
                    return null;
                }
                return new OddsMakerTradeRecord
                {
                    Symbol = reader["Symbol"] ?? "",
                    Long = isLong,
                    EntryTime = entryTime,
                    ExitTime = exitTime,
                    EntryPrice = entryPrice,
                    ExitPrice = exitPrice,
                };
            }
            catch (Exception)
            {
                // A record without one of the columns.
                return null;
            }
        }

        /// <summary>
        /// Shows the trades of a test's CSV and what they add up to.
        /// </summary>
        public void SetCSV(string csv)
        {
            _csv = csv ?? "";
            List<OddsMakerTradeRecord> trades = new List<OddsMakerTradeRecord>();
            if (_csv != "")
            {
                using (CsvReader reader = new CsvReader(new StringReader(_csv), true))
                {
                    while (reader.ReadNextRecord())
                    {
                        OddsMakerTradeRecord trade = GetTradeFromCsvRecord(reader, _long, false, false);
                        if (trade != null)
                        {
                            trades.Add(trade);
                        }
                    }
                }
            }
            _grid.Rows.Clear();
            foreach (OddsMakerTradeRecord trade in trades)
            {
                int index = _grid.Rows.Add(trade.Symbol, trade.EntryTime, trade.EntryPrice, trade.ExitTime, trade.ExitPrice, trade.ProfitDollars(), trade.ProfitPercent());
                _grid.Rows[index].DefaultCellStyle.ForeColor = trade.ProfitDollars() > 0 ? Color.Green : trade.ProfitDollars() < 0 ? Color.Red : _grid.DefaultCellStyle.ForeColor;
            }
            _summary.Text = Summary(trades);
        }

        private static string Summary(List<OddsMakerTradeRecord> trades)
        {
            if (trades.Count == 0)
            {
                return "No trades.";
            }
            double wins = trades.Where(trade => trade.ProfitDollars() > 0).Sum(trade => trade.ProfitDollars());
            double losses = -trades.Where(trade => trade.ProfitDollars() < 0).Sum(trade => trade.ProfitDollars());
            double winners = trades.Count(trade => trade.ProfitDollars() > 0) * 100.0 / trades.Count;
            string profitFactor = losses == 0 ? "-" : (wins / losses).ToString("N2", CultureInfo.CurrentCulture);
            return string.Format(CultureInfo.CurrentCulture, "{0} trades, {1:N1}% winners, profit factor {2}, total {3:N2} $",
                trades.Count, winners, profitFactor, wins - losses);
        }

        private void BuildWindow()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.ReadOnly = true;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("Symbol", "Symbol");
            _grid.Columns.Add("EntryTime", "Entry Time");
            _grid.Columns.Add("EntryPrice", "Entry Price");
            _grid.Columns.Add("ExitTime", "Exit Time");
            _grid.Columns.Add("ExitPrice", "Exit Price");
            _grid.Columns.Add("Profit", "Profit $");
            _grid.Columns.Add("ProfitPercent", "Profit %");
            foreach (string column in new[] { "EntryPrice", "ExitPrice", "Profit", "ProfitPercent" })
            {
                _grid.Columns[column].DefaultCellStyle.Format = "N2";
                _grid.Columns[column].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            _grid.Columns["EntryTime"].DefaultCellStyle.Format = "g";
            _grid.Columns["ExitTime"].DefaultCellStyle.Format = "g";
            _summary.Dock = DockStyle.Top;
            _summary.AutoSize = true;
            _summary.Padding = new Padding(6);
            Controls.Add(_grid);
            Controls.Add(_summary);
        }
    }
}
