/*
 * Holds one account's map of symbol tiles, drawn as a grid, in a control that can be pinned and
 * whose settings are saved and restored. UpdateChart (directly or through NewChart) swaps in a
 * fresh tile list. AddEditSymbolPosition and ClearSymbolPositionList keep the held-share table.
 * Both are guarded by one lock, so they can be called away from the UI thread. Redraw requests an
 * Invalidate, and OnPaint copies both collections under the lock before drawing from the copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    /// <summary>
    /// The Money Machine's map of one account's candidate symbols: one tile per row of the
    /// session's top list, in list order, green when the row's filter value (FilterCode) is above
    /// zero and red when below, deeper for larger values. Symbols the account holds are framed
    /// and show their shares.
    /// </summary>
    public class MoneyMachineTreemapControl : UserControl, IRobotSaveable
    {
        /// <summary>
        /// Guards _tiles and _symbolPositions; OnPaint holds it only long enough to copy them.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Symbol to shares, one entry per open position; a later call for the same symbol
        /// overwrites the shares.
        /// </summary>
        private readonly Dictionary<string, double> _symbolPositions = new Dictionary<string, double>();
        /// <summary>
        /// Replaced as a whole by UpdateChart and ClearChart rather than edited in place, so a copy
        /// taken in OnPaint stays consistent.
        /// </summary>
        private List<KeyValuePair<string, double>> _tiles = new List<KeyValuePair<string, double>>();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly ToolStripMenuItem _pinnedMenuItem = new ToolStripMenuItem("Pinned") { CheckOnClick = true };
        private bool _pinned;

        public MoneyMachineTreemapControl()
        {
            Text = "Money Machine";
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.Black;
            // Only a user click lands here; setting Pinned changes Checked without raising Click,
            // so the parent form is updated only from the menu.
            _pinnedMenuItem.Click += (sender, e) =>
            {
                _pinned = _pinnedMenuItem.Checked;
                if (Parent is FormWithSingleControl form)
                {
                    form.Pinned = _pinned;
                }
            };
            _menu.Items.Add(_pinnedMenuItem);
            // The menu stays closed unless the host turns on UsingPinnedMenuItem.
            _menu.Opening += (sender, e) => e.Cancel = !UsingPinnedMenuItem;
            ContextMenuStrip = _menu;
        }

        /// <summary>
        /// The account whose session draws on this map; the title shows it.
        /// </summary>
        public string AccountName
        {
            get { return _accountName; }
            set
            {
                _accountName = value;
                Text = string.IsNullOrEmpty(value) ? "Money Machine" : "Money Machine - " + value;
            }
        }
        private string _accountName = "";

        /// <summary>
        /// The row field that colours the tiles.
        /// </summary>
        public string FilterCode { get; set; } = "";

        public bool UsingPinnedMenuItem { get; set; }

        public bool Pinned
        {
            get { return _pinned; }
            set
            {
                _pinned = value;
                _pinnedMenuItem.Checked = value;
            }
        }

        /// <summary>
        /// Records the account's position in a symbol; an open position is framed on the map.
        /// </summary>
        public void AddEditSymbolPosition(string symbol, double shares, bool open)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            lock (_lock)
            {
                // Closing a position removes its frame; no redraw is requested here, so the change
                // shows on the next paint.
                if (open)
                {
                    _symbolPositions[symbol] = shares;
                }
                else
                {
                    _symbolPositions.Remove(symbol);
                }
            }
        }

        public void ClearSymbolPositionList()
        {
            lock (_lock)
            {
                _symbolPositions.Clear();
            }
            Redraw();
        }

        public void ClearChart()
        {
            lock (_lock)
            {
                _tiles = new List<KeyValuePair<string, double>>();
            }
            Redraw();
        }

        /// <summary>
        /// Draws the map for the first time; false when there is nothing to draw yet, so the
        /// caller tries again with the next rows.
        /// </summary>
        public bool NewChart(List<RowData> rows)
        {
            // Returns false without drawing for a null or empty list or a disposed control.
            if (rows == null || rows.Count == 0 || IsDisposed)
            {
                return false;
            }
            UpdateChart(rows);
            return true;
        }

        public void UpdateChart(List<RowData> rows)
        {
            if (rows == null)
            {
                return;
            }
            // Rows are copied before enumerating. A row missing FilterCode scores 0 and is drawn
            // grey. Rows with an empty symbol get no tile.
            List<KeyValuePair<string, double>> tiles = rows.ToList()
                .Select(row => new KeyValuePair<string, double>(CommonAlertFields.GetSymbol(row), row.GetAsDouble(FilterCode, 0)))
                .Where(x => x.Key != "")
                .ToList();
            lock (_lock)
            {
                _tiles = tiles;
            }
            Redraw();
        }

        private void Redraw()
        {
            if (!IsDisposed)
            {
                MiscHelper.BeginInvokeIfRequired(this, Invalidate);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            List<KeyValuePair<string, double>> tiles;
            Dictionary<string, double> positions;
            lock (_lock)
            {
                tiles = _tiles.ToList();
                positions = new Dictionary<string, double>(_symbolPositions);
            }
            if (tiles.Count == 0 || ClientSize.Width <= 0 || ClientSize.Height <= 0)
            {
                return;
            }
            // Picks roughly square tiles: columns = ceil(sqrt(n * width / height)). For example,
            // 10 tiles in 400x200 gives ceil(sqrt(20)) = 5 columns, then ceil(10 / 5) = 2 rows of
            // 80x100 tiles.
            int columns = (int)Math.Ceiling(Math.Sqrt(tiles.Count * (double)ClientSize.Width / Math.Max(1, ClientSize.Height)));
            columns = Math.Max(1, Math.Min(columns, tiles.Count));
            int rows = (int)Math.Ceiling(tiles.Count / (double)columns);
            float width = ClientSize.Width / (float)columns;
            float height = ClientSize.Height / (float)rows;
            // The largest absolute value sets full colour depth.
            double scale = tiles.Max(x => Math.Abs(x.Value));
            for (int i = 0; i < tiles.Count; i++)
            {
                RectangleF tile = new RectangleF((i % columns) * width, (i / columns) * height, width, height);
                double value = tiles[i].Value;
                // Depth runs from 60 to 200. With scale 5, a value of 2.5 gives 60 + 70 = 130.
                // When every value is zero, scale is 0, the division is skipped and every tile is
                // grey.
                int depth = scale > 0 ? 60 + (int)(140 * Math.Abs(value) / scale) : 60;
                Color color = value > 0 ? Color.FromArgb(0, depth, 0) : value < 0 ? Color.FromArgb(depth, 0, 0) : Color.DimGray;
                using (Brush brush = new SolidBrush(color))
                {
                    e.Graphics.FillRectangle(brush, tile);
                }
                e.Graphics.DrawRectangle(Pens.Black, tile.X, tile.Y, tile.Width, tile.Height);
                string text = tiles[i].Key;
                // A held symbol gets its share count on a second line and a yellow frame inset 2
                // pixels inside the tile border.
                if (positions.TryGetValue(tiles[i].Key, out double shares))
                {
                    text += "\n" + shares.ToString("N0");
                    e.Graphics.DrawRectangle(Pens.Yellow, tile.X + 2, tile.Y + 2, tile.Width - 4, tile.Height - 4);
                }
                TextRenderer.DrawText(e.Graphics, text, Font, Rectangle.Round(tile), Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }

        public void Restore(XmlNode description)
        {
            // A missing PINNED turns pinning off, while a missing ACCOUNT_NAME keeps the current
            // name.
            Pinned = XmlHelper.Property(description, "PINNED", false);
            AccountName = XmlHelper.Property(description, "ACCOUNT_NAME", AccountName);
        }

        public void Save(XmlNode parent)
        {
            // Writes the same two keys that Restore reads.
            XmlHelper.SetProperty(parent, "PINNED", Pinned);
            XmlHelper.SetProperty(parent, "ACCOUNT_NAME", AccountName);
        }
    }
}
