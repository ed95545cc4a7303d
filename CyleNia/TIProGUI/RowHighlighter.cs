using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Draws attention to one row of a grid: the row whose key column holds the same value as
    /// the given row data is coloured, and the colour fades back to the rows' own over the
    /// duration, a step at a time. The row is found again at each step, so sorting or new rows
    /// in between do not matter.
    /// </summary>
    public class RowHighlighter
    {
        private readonly DataGridView _grid;
        private readonly RowData _rowData;
        private readonly Color _color;
        private readonly int _durationMs;
        private readonly string _keyColumn;
        private readonly Timer _timer = new Timer();
        private DateTime _started;
        private Color _background;

        /// <param name="grid">The grid the row is in (its rows are bound to RowData).</param>
        /// <param name="rowData">The row to highlight.</param>
        /// <param name="color">The colour it starts with.</param>
        /// <param name="durationMs">How long the colour takes to fade away.</param>
        /// <param name="stepMs">How often the colour is changed.</param>
        /// <param name="keyColumn">The row data key that tells rows apart ("ID").</param>
        public RowHighlighter(DataGridView grid, RowData rowData, Color color, int durationMs, int stepMs, string keyColumn)
        {
            _grid = grid;
            _rowData = rowData;
            _color = color;
            _durationMs = Math.Max(1, durationMs);
            _keyColumn = keyColumn;
            _timer.Interval = Math.Max(1, stepMs);
            _timer.Tick += (sender, e) => Step();
        }

        /// <summary>
        /// Colours the row and starts the fading.
        /// </summary>
        public void Start()
        {
            _started = DateTime.Now;
            // The grid's rows take their own colour from its row template (a dark grid's rows
            // are dark), else from the grid.
            _background = _grid.RowTemplate.DefaultCellStyle.BackColor;
            if (_background.IsEmpty)
            {
                _background = _grid.DefaultCellStyle.BackColor.IsEmpty ? SystemColors.Window : _grid.DefaultCellStyle.BackColor;
            }
            Step();
            _timer.Start();
        }

        private void Step()
        {
            if (_grid == null || _grid.IsDisposed)
            {
                _timer.Stop();
                _timer.Dispose();
                return;
            }
            double done = (DateTime.Now - _started).TotalMilliseconds / _durationMs;
            DataGridViewRow row = FindRow();
            if (done >= 1)
            {
                _timer.Stop();
                _timer.Dispose();
                if (row != null)
                {
                    OwnStyle(row).BackColor = _grid.RowTemplate.DefaultCellStyle.BackColor;
                }
                return;
            }
            if (row != null)
            {
                OwnStyle(row).BackColor = Blend(_color, _background, done);
            }
        }

        /// <summary>
        /// The row's own style: Mono's grid hands every row its template's style object, so a
        /// colour set there would colour every row (and the template).
        /// </summary>
        private DataGridViewCellStyle OwnStyle(DataGridViewRow row)
        {
            if (ReferenceEquals(row.DefaultCellStyle, _grid.RowTemplate.DefaultCellStyle))
            {
                row.DefaultCellStyle = new DataGridViewCellStyle(row.DefaultCellStyle);
            }
            return row.DefaultCellStyle;
        }

        private DataGridViewRow FindRow()
        {
            object key = _rowData?.GetAsObject(_keyColumn);
            foreach (DataGridViewRow row in _grid.Rows)
            {
                RowData data = row.DataBoundItem as RowData;
                if (data == null)
                {
                    continue;
                }
                if (data == _rowData || key != null && Equals(data.GetAsObject(_keyColumn), key))
                {
                    return row;
                }
            }
            return null;
        }

        private static Color Blend(Color from, Color to, double fraction)
        {
            fraction = Math.Max(0, Math.Min(1, fraction));
            return Color.FromArgb(
                (int)(from.R + (to.R - from.R) * fraction),
                (int)(from.G + (to.G - from.G) * fraction),
                (int)(from.B + (to.B - from.B) * fraction));
        }
    }
}
