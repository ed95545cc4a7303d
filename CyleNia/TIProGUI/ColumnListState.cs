using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The order and widths of the columns of a grid, kept between a grid and a layout:
    /// LoadFrom(grid) then SaveTo(node) writes them into a window's layout; LoadFrom(node) then
    /// SaveTo(grid) gives them back. Columns are known by their internal code (a Column's
    /// ColumnInfo; the column's Name otherwise). The layout holds one COLUMN child a column,
    /// in display order, with CODE, WIDTH and VISIBLE. With ControlsColumnVisibility the state
    /// also shows and hides the columns. isNewer marks a state in the current layout format; it
    /// is kept as NEWER on the COLUMNS node.
    /// </summary>
    public class ColumnListState
    {
        private const string COLUMN = "COLUMN";
        private const string CODE = "CODE";
        private const string WIDTH = "WIDTH";
        private const string VISIBLE = "VISIBLE";

        /// <summary>
        /// The codes of the columns in display order.
        /// </summary>
        public List<string> _columnOrder = new List<string>();

        private readonly Dictionary<string, int> _widths = new Dictionary<string, int>();
        private readonly Dictionary<string, bool> _visible = new Dictionary<string, bool>();

        /// <summary>
        /// The state also decides which columns are shown.
        /// </summary>
        public bool ControlsColumnVisibility { get; set; }

        /// <summary>
        /// The state is in the current layout format.
        /// </summary>
        public bool isNewer { get; set; }

        private static string CodeOf(DataGridViewColumn column)
        {
            Column ourColumn = column as Column;
            return ourColumn != null && ourColumn.ColumnInfo != null ? ourColumn.ColumnInfo.InternalCode : column.Name;
        }

        /// <summary>
        /// Takes the order and widths that the grid shows now.
        /// </summary>
        public void LoadFrom(DataGridView grid)
        {
            _columnOrder.Clear();
            _widths.Clear();
            _visible.Clear();
            foreach (DataGridViewColumn column in grid.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex))
            {
                string code = CodeOf(column);
                if (_widths.ContainsKey(code))
                {
                    continue;
                }
                _columnOrder.Add(code);
                _widths[code] = column.Width;
                _visible[code] = column.Visible;
            }
        }

        /// <summary>
        /// Takes the order and widths saved in a layout's COLUMNS node (none when it is null).
        /// </summary>
        public void LoadFrom(XmlNode columns)
        {
            _columnOrder.Clear();
            _widths.Clear();
            _visible.Clear();
            isNewer = XmlHelper.Property(columns, "NEWER", false);
            foreach (XmlElement column in XmlHelper.Enum(columns).Where(node => node.Name == COLUMN))
            {
                string code = XmlHelper.Property(column, CODE, "");
                if (code == "" || _widths.ContainsKey(code))
                {
                    continue;
                }
                _columnOrder.Add(code);
                _widths[code] = XmlHelper.Property(column, WIDTH, -1);
                _visible[code] = XmlHelper.Property(column, VISIBLE, true);
            }
        }

        /// <summary>
        /// Writes the order and widths under a layout's COLUMNS node.
        /// </summary>
        public void SaveTo(XmlNode columns)
        {
            XmlHelper.SetProperty(columns, "NEWER", isNewer);
            foreach (string code in _columnOrder)
            {
                XmlElement column = XmlHelper.NewNode(columns, COLUMN);
                XmlHelper.SetProperty(column, CODE, code);
                XmlHelper.SetProperty(column, WIDTH, _widths[code]);
                XmlHelper.SetProperty(column, VISIBLE, _visible[code]);
            }
        }

        /// <summary>
        /// Gives the grid's columns the saved order and widths. Columns the state does not know
        /// keep their place after the known ones.
        /// </summary>
        /// <param name="formType">The kind of window the grid belongs to.</param>
        public void SaveTo(DataGridView grid, string formType)
        {
            if (_columnOrder.Count == 0)
            {
                return;
            }
            Dictionary<string, DataGridViewColumn> byCode = new Dictionary<string, DataGridViewColumn>();
            foreach (DataGridViewColumn column in grid.Columns)
            {
                string code = CodeOf(column);
                if (!byCode.ContainsKey(code))
                {
                    byCode.Add(code, column);
                }
            }
            int displayIndex = 0;
            foreach (string code in _columnOrder)
            {
                DataGridViewColumn column;
                if (!byCode.TryGetValue(code, out column))
                {
                    continue;
                }
                column.DisplayIndex = displayIndex++;
                int width = _widths[code];
                if (width > 0)
                {
                    column.Width = width;
                }
                if (ControlsColumnVisibility)
                {
                    column.Visible = _visible[code];
                }
            }
        }

        /// <summary>
        /// The saved width of a column, -1 when there is none.
        /// </summary>
        public int GetColumnStateWidth(string code)
        {
            int width;
            return code != null && _widths.TryGetValue(code, out width) ? width : -1;
        }
    }
}
