/*
 * Keeps the typed symbols as RowData rows bound to a grid and fills in each row's price and change
 * from the quote feed. AddSymbol normalizes and de-duplicates a symbol, appends its row and
 * subscribes it to the feed. A one-second timer then copies the latest values into each row. The
 * grid reads every cell by using the column's Name as the row's data key, and the list goes into
 * the layout as one space-separated string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.WatchlistV2
{
    /// <summary>
    /// The v2 watchlist: symbols the user types in, each with its last quote (price and change
    /// from the close, from the quote feed), refreshed every second. Double-clicking one sends it
    /// to the linked windows.
    /// </summary>
    public class WatchlistWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "WATCHLIST_V2";
        /// <summary>
        /// Holds the watched symbols for Symbols, the grid and the timer; each RowData holds SYMBOL
        /// plus the quote keys that RefreshQuotes copies in.
        /// </summary>
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        private readonly TextBox _symbolBox = new TextBox { Dock = DockStyle.Top };
        private readonly Timer _timer = new Timer { Interval = 1000 };

        public WatchlistWindowV2(IConnectionMaster connectionMaster)
        {
            ClientSize = new System.Drawing.Size(360, 300);
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false };
            grid.SetGridDefaults();
            // Each pair is header text and a RowData key; the key becomes the column Name that
            // CellFormatting looks up.
            foreach (string[] column in new[] { new[] { "Symbol", "SYMBOL" }, new[] { "Price", "c_Price" }, new[] { "Change", "c_FCD" }, new[] { "Change %", "c_FCP" } })
                grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = column[0], Name = column[1] });
            grid.CellFormatting += (sender, e) =>
            {
                // The header row and any index past the list are skipped; a missing value shows as
                // an empty cell.
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                    e.Value = _rows[e.RowIndex].GetAsString(grid.Columns[e.ColumnIndex].Name, "");
            };
            grid.CellDoubleClick += (sender, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                    GuiEnvironment.sendSymbolToExternalConnector(_rows[e.RowIndex].GetSymbol(""), "", "", this, _rows[e.RowIndex], false, Text, false, LinkChannel, GuiEnvironment.GetDockWindowID(this));
            };
            grid.DataSource = _rows;
            Controls.Add(grid);
            Controls.Add(_symbolBox);
            _symbolBox.KeyDown += (sender, e) =>
            {
                // Only Enter commits the text; SuppressKeyPress keeps the keystroke from going on
                // to the text box.
                if (e.KeyCode != Keys.Enter)
                    return;
                OnSymbolEntered(_symbolBox.Text);
                _symbolBox.Clear();
                e.SuppressKeyPress = true;
            };
            _timer.Tick += (sender, e) => RefreshQuotes();
            _timer.Start();
            SetOwnName("Watchlist");
        }

        /// <summary>
        /// The watched symbols, in order.
        /// </summary>
        public List<string> Symbols
        {
            // Symbols is built on each read by walking the rows, so a duplicate check through it
            // makes one pass over the list.
            get { return _rows.Select(row => row.GetSymbol("")).ToList(); }
        }

        /// <summary>
        /// Adds a symbol (upper case) unless it is there already.
        /// </summary>
        public void AddSymbol(string symbol)
        {
            // Example: " msft " becomes "MSFT"; if MSFT is listed already, or the input is null or
            // blank, nothing is added and no feed is requested.
            symbol = (symbol ?? "").Trim().ToUpperInvariant();
            if (symbol == "" || Symbols.Contains(symbol))
                return;
            RowData row = new RowData();
            row.Data["SYMBOL"] = symbol;
            _rows.Add(row);
            GuiEnvironment.QuoteFeedManager.AddQuoteFeed(symbol);
        }

        /// <summary>
        /// The user typed a symbol: it is added.
        /// </summary>
        protected virtual void OnSymbolEntered(string symbol)
        {
            AddSymbol(symbol);
        }

        /// <summary>
        /// Removes every symbol.
        /// </summary>
        protected void ClearSymbols()
        {
            _rows.Clear();
        }

        private void RefreshQuotes()
        {
            for (int index = 0; index < _rows.Count; index++)
            {
                // A symbol whose feed has no values yet keeps its old cells and is tried again on
                // the next tick.
                RowData quote = GuiEnvironment.QuoteFeedManager.GetCurrentValues(_rows[index].GetSymbol(""));
                if (null == quote)
                    continue;
                foreach (string key in new[] { "c_Price", "c_FCD", "c_FCP" })
                    _rows[index].Data[key] = quote.GetAsObject(key);
                // ResetItem raises a change for this row alone, which makes the bound grid format
                // its cells again.
                _rows.ResetItem(index);
            }
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void SaveSettings(XmlNode description)
        {
            // Example: AAPL and MSFT are stored as "AAPL MSFT", which the restore rule splits back
            // on spaces.
            description.SetProperty("SYMBOLS", string.Join(" ", Symbols));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops the refresh so the timer does not keep firing for a closed window.
            _timer.Stop();
            base.OnFormClosed(e);
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                WatchlistWindowV2 window = new WatchlistWindowV2(connectionMaster);
                // An empty SYMBOLS value splits into one empty string, which AddSymbol ignores, so
                // the window comes back with no symbols.
                foreach (string symbol in description.Property("SYMBOLS", "").Split(' '))
                    window.AddSymbol(symbol);
                return window;
            });
        }
    }
}
