using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The grids of RowData rows: their columns from the ColumnInfo attributes of a class, rows
    /// from objects, sorting on one column, and which columns are shown.
    /// </summary>
    public static class RowDataHelper
    {
        /// <summary>
        /// The first tile of the sub-tab windows (all of them).
        /// </summary>
        public const int SubtabWindownId = 0;

        /// <summary>
        /// The value masked properties show in a private row.
        /// </summary>
        public const string PRIVATE_VALUE = "*****";

        #region Columns and rows from a class

        /// <summary>
        /// One column for each property of type that has a ColumnInfo attribute, in declaration
        /// order: its code and wire name are the property's name, and the attribute gives the
        /// description (the name when it has none), format, size hint, units and visibility. A
        /// format stored in the global settings for formType and the column replaces the
        /// attribute's.
        /// </summary>
        public static List<ColumnInfo> GetColumnInfoFromClass(Type type, string formType)
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.MetadataToken))
            {
                ColumnInfoAttribute attribute = property.GetCustomAttributes(typeof(ColumnInfoAttribute), true).OfType<ColumnInfoAttribute>().FirstOrDefault();
                if (attribute == null)
                {
                    continue;
                }
                ColumnInfo column = new ColumnInfo
                {
                    InternalCode = property.Name,
                    WireName = property.Name,
                    Description = string.IsNullOrEmpty(attribute.DisplayName) ? property.Name : attribute.DisplayName,
                    Format = attribute.Format ?? "",
                    SizeHint = attribute.SizeHint ?? "",
                    Units = attribute.Units ?? "",
                    DefaultVisible = attribute.DefaultVisible,
                    TextField = property.PropertyType == typeof(string)
                };
                string globalFormat = GlobalDataSettings.GetDataGridColumnSetting(formType, column.InternalCode).Format;
                if (!string.IsNullOrEmpty(globalFormat))
                {
                    column.Format = globalFormat;
                }
                columns.Add(column);
            }
            return columns;
        }

        /// <summary>
        /// A row of the object's ColumnInfo properties (keyed by property name), with the object
        /// itself under "object".
        /// </summary>
        public static RowData GetRowDataFromObject(object source)
        {
            return GetRowDataFromObjectPrivately(source, null, null);
        }

        /// <summary>
        /// As GetRowDataFromObject, with the privateProperties masked and the values of
        /// overrides (by property name) in place of the object's.
        /// </summary>
        public static RowData GetRowDataFromObjectPrivately(object source, List<string> privateProperties, Dictionary<string, object> overrides)
        {
            RowData rowData = new RowData();
            rowData.Data["object"] = source;
            foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0
                    || !property.IsDefined(typeof(ColumnInfoAttribute), true))
                {
                    continue;
                }
                object value;
                if (overrides != null && overrides.TryGetValue(property.Name, out value))
                {
                }
                else if (privateProperties != null && privateProperties.Contains(property.Name))
                {
                    value = PRIVATE_VALUE;
                }
                else
                {
                    try
                    {
                        value = property.GetValue(source, null);
                    }
                    catch (TargetInvocationException)
                    {
                        value = null;
                    }
                }
                rowData.Data[property.Name] = value;
            }
            if (overrides != null)
            {
                foreach (KeyValuePair<string, object> pair in overrides)
                {
                    rowData.Data[pair.Key] = pair.Value;
                }
            }
            return rowData;
        }

        #endregion

        #region Grid defaults

        /// <summary>
        /// The look every RowData grid shares: read-only, no row headers or new-row line, rows
        /// selected whole, the user's font and grid-line option, columns from code only.
        /// </summary>
        public static void SetGridDefaults(this DataGridView grid)
        {
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.AllowUserToOrderColumns = true;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.EnableHeadersVisualStyles = false;
            grid.CellBorderStyle = GuiEnvironment.ShowGridLines ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.None;
            grid.Font = GuiEnvironment.FontSettings;
            grid.BackgroundColor = SystemColors.Window;
            // A DataGridView redraws without flicker only when double buffered, which is not public.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grid, true, null);
        }

        /// <summary>
        /// Column headers are centred and wrap.
        /// </summary>
        public static void SetHeaderCellDefaults(this DataGridViewColumnHeaderCell headerCell)
        {
            headerCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerCell.Style.WrapMode = DataGridViewTriState.True;
        }

        /// <summary>
        /// Headers show the descriptions of their columns, and the sort column is marked.
        /// </summary>
        public static void FixCellHeaders(DataGridView grid, IList<ColumnInfo> columns, ColumnInfo sortBy)
        {
            foreach (Column column in grid.Columns.OfType<Column>())
            {
                if (column.ColumnInfo == null)
                {
                    continue;
                }
                column.HeaderText = column.ColumnInfo.Description;
                Font font = column.HeaderCell.Style.Font ?? grid.ColumnHeadersDefaultCellStyle.Font ?? grid.Font;
                bool sorted = sortBy != null && (column.ColumnInfo == sortBy || column.ColumnInfo.InternalCode == sortBy.InternalCode);
                column.HeaderCell.Style.Font = new Font(font, sorted ? FontStyle.Bold : FontStyle.Regular);
            }
        }

        #endregion

        #region Sorting

        /// <summary>
        /// A number for sorting: the text as a number, defaultValue when it is none.
        /// </summary>
        public static double ParseRowElementValue(string text, double defaultValue)
        {
            double value;
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value)
                || double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value)
                ? value : defaultValue;
        }

        /// <summary>
        /// Compares two values of a column: missing values after all others, numbers and times
        /// by size, everything else as text without case.
        /// </summary>
        internal static int CompareValues(object a, object b)
        {
            bool aMissing = a == null || a is DBNull || (a is string && (string)a == "");
            bool bMissing = b == null || b is DBNull || (b is string && (string)b == "");
            if (aMissing || bMissing)
            {
                return aMissing == bMissing ? 0 : (aMissing ? 1 : -1);
            }
            if (a is DateTime && b is DateTime)
            {
                return ((DateTime)a).CompareTo((DateTime)b);
            }
            double x;
            double y;
            if (Number(a, out x) && Number(b, out y))
            {
                return x.CompareTo(y);
            }
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool Number(object value, out double number)
        {
            number = 0;
            if (value is bool || value is DateTime || value is Enum)
            {
                return false;
            }
            if (value is string)
            {
                return double.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
            }
            try
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// The rows in sortType order on sortBy (missing values last either way); ties keep
        /// their order, or follow tieBreakWireName when given. None or no column keeps the rows
        /// as they are.
        /// </summary>
        internal static List<RowData> Sorted(IEnumerable<RowData> rows, ColumnInfo sortBy, SortType sortType, string tieBreakWireName = "")
        {
            List<RowData> list = rows.ToList();
            if (sortBy == null || sortType == SortType.None)
            {
                return list;
            }
            string key = sortBy.WireName;
            int sign = sortType == SortType.Ascending ? 1 : -1;
            Comparison<RowData> compare = (a, b) =>
            {
                object x = a == null ? null : a.GetAsObject(key);
                object y = b == null ? null : b.GetAsObject(key);
                int result = CompareValues(x, y);
                bool missing = result != 0 && (IsMissing(x) || IsMissing(y));
                result = missing ? result : sign * result;
                if (result == 0 && !string.IsNullOrEmpty(tieBreakWireName))
                {
                    result = CompareValues(a == null ? null : a.GetAsObject(tieBreakWireName), b == null ? null : b.GetAsObject(tieBreakWireName));
                }
                return result;
            };
            return list.StableSort(compare);
        }

        private static bool IsMissing(object value)
        {
            return value == null || value is DBNull || (value is string && (string)value == "");
        }

        /// <summary>
        /// List.Sort does not keep the order of equal rows; this does.
        /// </summary>
        private static List<RowData> StableSort(this List<RowData> list, Comparison<RowData> compare)
        {
            List<KeyValuePair<int, RowData>> indexed = list.Select((row, index) => new KeyValuePair<int, RowData>(index, row)).ToList();
            indexed.Sort((a, b) =>
            {
                int result = compare(a.Value, b.Value);
                return result != 0 ? result : a.Key.CompareTo(b.Key);
            });
            return indexed.Select(pair => pair.Value).ToList();
        }

        /// <summary>
        /// Puts the rows in sortType order on sortBy (see Sorted). The grid shows the new order
        /// at once; with refresh it is also redrawn.
        /// </summary>
        public static void DoSorting(DataGridView grid, BindingList<RowData> rows, ColumnInfo sortBy, SortType sortType, string tieBreakWireName = "", bool refresh = false)
        {
            if (rows == null)
            {
                return;
            }
            List<RowData> sorted = Sorted(rows, sortBy, sortType, tieBreakWireName);
            if (sorted.SequenceEqual(rows))
            {
                return;
            }
            bool raise = rows.RaiseListChangedEvents;
            rows.RaiseListChangedEvents = false;
            try
            {
                rows.Clear();
                foreach (RowData row in sorted)
                {
                    rows.Add(row);
                }
            }
            finally
            {
                rows.RaiseListChangedEvents = raise;
            }
            rows.ResetBindings();
            if (refresh && grid != null)
            {
                grid.Invalidate();
            }
        }

        /// <summary>
        /// True when the rows are not in sortType order on sortBy.
        /// </summary>
        public static bool OutOfSortOrder(List<RowData> rows, ColumnInfo sortBy, SortType sortType)
        {
            return !Sorted(rows, sortBy, sortType).SequenceEqual(rows);
        }

        /// <summary>
        /// Adds a row: at its place in the order while sorting, else at the end.
        /// </summary>
        public static void AddRowData(BindingList<RowData> rows, RowData row, bool sorting, ColumnInfo sortBy, SortType sortType)
        {
            if (!sorting || sortBy == null || sortType == SortType.None)
            {
                rows.Add(row);
                return;
            }
            List<RowData> withRow = rows.ToList();
            withRow.Add(row);
            int index = Sorted(withRow, sortBy, sortType).IndexOf(row);
            rows.Insert(Math.Min(index, rows.Count), row);
        }

        #endregion

        #region Thermographs

        /// <summary>
        /// The profit of a trade minute by minute as a thermograph: history is the profit of one
        /// share at each minute, a list of numbers separated by spaces (a Tcl list) or commas,
        /// times shares. The colours run from red at the largest loss to green at the largest
        /// gain, black at zero. Null when history holds no number.
        /// </summary>
        public static Thermograph GetThermograph(string history, int shares)
        {
            List<double> values = new List<double>();
            foreach (string token in (history ?? "").Split(new[] { ' ', '\t', '\r', '\n', ',', '{', '}' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double value;
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    values.Add(value * shares);
                }
            }
            if (values.Count == 0)
            {
                return null;
            }
            double extent = Math.Max(values.Max(value => Math.Abs(value)), 0.01);
            return new Thermograph { Values = values, Max = extent, Mid = 0, Min = -extent, LastValueApplied = DateTime.Now };
        }

        #endregion

        #region Visible columns

        /// <summary>
        /// The columns of a grid that are shown.
        /// </summary>
        public static List<ColumnInfo> GetVisibleColumns(this Dictionary<ColumnInfo, DataGridViewColumn> gridColumns)
        {
            return gridColumns.Where(pair => pair.Value.Visible).Select(pair => pair.Key).ToList();
        }

        /// <summary>
        /// All the columns of a grid.
        /// </summary>
        public static List<ColumnInfo> GetAllColumns(this Dictionary<ColumnInfo, DataGridViewColumn> gridColumns)
        {
            return gridColumns.Keys.ToList();
        }

        /// <summary>
        /// Shows the columns in visible and hides the others, except that the columns whose
        /// description is in alwaysVisible stay shown. A visible column is matched by its
        /// internal code.
        /// </summary>
        public static void ApplyVisibleColumns(string[] alwaysVisible, List<ColumnInfo> columns, IEnumerable<ColumnInfo> visible, Dictionary<ColumnInfo, DataGridViewColumn> gridColumns)
        {
            HashSet<string> shown = new HashSet<string>((visible ?? Enumerable.Empty<ColumnInfo>()).Where(c => c != null).Select(c => c.InternalCode));
            foreach (ColumnInfo column in columns)
            {
                DataGridViewColumn gridColumn;
                if (!gridColumns.TryGetValue(column, out gridColumn))
                {
                    continue;
                }
                gridColumn.Visible = shown.Contains(column.InternalCode)
                    || (alwaysVisible != null && alwaysVisible.Contains(column.Description));
            }
        }

        /// <summary>
        /// The ColumnInfo of a grid column, null when the grid does not hold it.
        /// </summary>
        public static ColumnInfo GetKeyFromValue(Dictionary<ColumnInfo, DataGridViewColumn> gridColumns, DataGridViewColumn column)
        {
            return gridColumns.FirstOrDefault(pair => pair.Value == column).Key;
        }

        #endregion
    }
}
