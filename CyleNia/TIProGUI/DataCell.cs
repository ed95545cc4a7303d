using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A cell of a Column: it shows the value that its row's RowData holds under the column's
    /// WireName, formatted by the column's Format ("2" two decimals, "p" a price, "profit" money
    /// coloured by sign, "tod" a time of day, "onoff" a flag ...), followed by its Units.
    /// </summary>
    public class DataCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// How the symbol column shows a company: with its logo beside or above the symbol, the
        /// logo alone, or plain text. The other names of each choice are the names that the
        /// windows use for it.
        /// </summary>
        public enum SymbolPlusLayoutType
        {
            NoSymbolPlus = 0,
            /// <summary>Logo beside the symbol.</summary>
            Normal = 1,
            /// <summary>Logo above the symbol: rows of two lines.</summary>
            OnTwoPhysicalRows = 2,
            /// <summary>The logo without the symbol.</summary>
            LogoOnly = 3,
            /// <summary>The symbol without the logo.</summary>
            NoLogo = 4,
            /// <summary>The cell's font follows the column (its SizeHint sets the width).</summary>
            FontDefinedByColumnInfo = 5,
            /// <summary>The company name beside the symbol.</summary>
            Name = 6,
            Off = NoSymbolPlus,
            NoLayout = NoSymbolPlus,
            NormalLayout = Normal,
            SymbolLogo = Normal
        }

        private const int CELL_PADDING = 10;
        private static readonly Color PROFIT_COLOR = Color.Green;
        private static readonly Color LOSS_COLOR = Color.Red;

        /// <summary>
        /// A column for a ColumnInfo, as wide as its SizeHint (the description when it has none)
        /// measured in font, or its PreferredWidth; a column with a text header and no
        /// PreferredWidth is as wide as its values.
        /// </summary>
        /// <param name="columnInfo">What the column shows.</param>
        /// <param name="connectionMaster">The connection of the window (for the columns that ask the server).</param>
        /// <param name="owner">The control that holds the grid; its font is used when font is null.</param>
        /// <param name="tag">Kept as the column's Tag.</param>
        /// <param name="frozen">The column does not scroll.</param>
        /// <param name="graphics">Measures the width; null to measure without one.</param>
        /// <param name="font">The font of the cells.</param>
        /// <param name="symbolPlusLayout">How a symbol column shows companies.</param>
        public static Column GetColumn(ColumnInfo columnInfo, IConnectionMaster connectionMaster, Control owner, object tag, bool frozen = false, Graphics graphics = null, Font font = null, SymbolPlusLayoutType symbolPlusLayout = SymbolPlusLayoutType.NoSymbolPlus)
        {
            Column column = new Column
            {
                ColumnInfo = columnInfo,
                SymbolPlusLayout = symbolPlusLayout,
                Name = columnInfo.InternalCode,
                HeaderText = columnInfo.Description,
                Visible = columnInfo.DefaultVisible,
                Tag = tag,
                Frozen = frozen,
                SortMode = DataGridViewColumnSortMode.NotSortable,
                ReadOnly = true
            };
            Font cellFont = font ?? (owner == null ? Control.DefaultFont : owner.Font);
            string hint = string.IsNullOrEmpty(columnInfo.SizeHint) ? columnInfo.Description : columnInfo.SizeHint;
            int width = graphics == null
                ? TextRenderer.MeasureText(hint ?? "", cellFont).Width
                : (int)Math.Ceiling(graphics.MeasureString(hint ?? "", cellFont).Width);
            if (columnInfo.PreferredWidth > 0)
            {
                width = columnInfo.PreferredWidth;
            }
            column.MinimumWidth = Math.Max(5, width / 2);
            column.Width = Math.Max(column.MinimumWidth, width + CELL_PADDING);
            if (columnInfo.TextHeader && columnInfo.PreferredWidth <= 0)
            {
                // A header of text wraps to its column, which is as wide as its values.
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            }
            column.DefaultCellStyle.Alignment = Alignment(columnInfo);
            return column;
        }

        private static DataGridViewContentAlignment Alignment(ColumnInfo columnInfo)
        {
            switch (columnInfo.Format)
            {
                case "textalignright":
                    return DataGridViewContentAlignment.MiddleRight;
                case "textaligncenter":
                case "onoff":
                case "truefalse":
                    return DataGridViewContentAlignment.MiddleCenter;
                case "":
                case "t":
                case "tod":
                case "shortdate":
                case "relativetime":
                case "longshort":
                case "buysell":
                case "strategyname":
                case "nonexitstopped":
                    return DataGridViewContentAlignment.MiddleLeft;
                default:
                    return columnInfo.TextField ? DataGridViewContentAlignment.MiddleLeft : DataGridViewContentAlignment.MiddleRight;
            }
        }

        private ColumnInfo ColumnInfo
        {
            get
            {
                Column column = OwningColumn as Column;
                return column == null ? null : column.ColumnInfo;
            }
        }

        /// <summary>
        /// The value of the row's RowData under the column's WireName.
        /// </summary>
        protected override object GetValue(int rowIndex)
        {
            ColumnInfo columnInfo = ColumnInfo;
            if (DataGridView == null || columnInfo == null || rowIndex < 0 || rowIndex >= DataGridView.Rows.Count)
            {
                return base.GetValue(rowIndex);
            }
            RowData rowData = DataGridView.Rows.SharedRow(rowIndex).DataBoundItem as RowData;
            if (rowData == null)
            {
                return base.GetValue(rowIndex);
            }
            return rowData.GetAsObject(columnInfo.WireName);
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            ColumnInfo columnInfo = ColumnInfo;
            if (columnInfo == null)
            {
                return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
            }
            if (IsProfitFormat(columnInfo.Format))
            {
                double number;
                if (TryNumber(value, out number) && number != 0)
                {
                    cellStyle.ForeColor = number > 0 ? PROFIT_COLOR : LOSS_COLOR;
                }
            }
            if (columnInfo.CustomBackgroundColor != null)
            {
                Color background = columnInfo.CustomBackgroundColor(value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture));
                if (!background.IsEmpty)
                {
                    cellStyle.BackColor = background;
                }
            }
            return Format(columnInfo, value);
        }

        /// <summary>
        /// A "thermograph" column draws its value (a Thermograph) as a strip across the cell.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            Thermograph thermograph = value as Thermograph;
            if (thermograph != null && ColumnInfo != null && ColumnInfo.Format == "thermograph")
            {
                thermograph.DrawRectangle(Rectangle.Inflate(cellBounds, -2, -2), graphics, true);
            }
        }

        private static bool IsProfitFormat(string format)
        {
            return format == "profit" || format == "prof" || format == "profitpercent";
        }

        /// <summary>
        /// The text of value in a column: formatted by its Format, followed by its Units.
        /// Missing values are empty.
        /// </summary>
        public static string Format(ColumnInfo columnInfo, object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            string format = columnInfo.Format ?? "";
            string text = FormatValue(format, value);
            double ignored;
            if (text != "" && !string.IsNullOrEmpty(columnInfo.Units) && columnInfo.Units != "$" && TryNumber(value, out ignored))
            {
                text += " " + columnInfo.Units;
            }
            return text;
        }

        private static string FormatValue(string format, object value)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            double number;
            DateTime? time = value as DateTime?;
            bool flag;
            // Rows read from the server's text hold a flag as "true" or "false" and a time as
            // seconds since 1970 (e.g. the long-term trades' L/S, Signal Time and Entry Date).
            if (value is string && IsFlagFormat(format) && bool.TryParse((string)value, out flag))
            {
                value = flag;
            }
            if (value is string && IsTimeFormat(format) && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                time = ServerFormats.FromTimeT((long)number);
            }
            switch (format)
            {
                case "onoff":
                    return value is bool ? ((bool)value ? "On" : "Off") : value.ToString();
                case "truefalse":
                    return value is bool ? ((bool)value ? "True" : "False") : value.ToString();
                case "longshort":
                    return value is bool ? ((bool)value ? "Long" : "Short") : value.ToString();
                case "buysell":
                    return value is bool ? ((bool)value ? "Buy" : "Sell") : value.ToString();
                case "t":
                    return time.HasValue ? time.Value.ToString(GuiEnvironment.AlertDateTimeShortFormat, culture) : value.ToString();
                case "tod":
                    return time.HasValue ? time.Value.ToShortTimeString() : value.ToString();
                case "shortdate":
                    return time.HasValue ? time.Value.ToShortDateString() : value.ToString();
                case "relativetime":
                    return time.HasValue ? RelativeTime(time.Value, DateTime.Now) : value.ToString();
                case "thermograph":
                    return "";
            }
            if (time.HasValue)
            {
                return format.Length > 1 && !format.StartsWith("{") ? time.Value.ToString(format, culture) : time.Value.ToString(culture);
            }
            if (!TryNumber(value, out number))
            {
                return value.ToString();
            }
            if (format.StartsWith("{"))
            {
                return string.Format(culture, format, number);
            }
            switch (format)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                    return number.ToString("N" + format, culture);
                case "N":
                case "N0":
                case "N1":
                case "N2":
                case "0.00":
                    return number.ToString(format, culture);
                case "p":
                    return number.ToString(Math.Abs(number) < 1 && number != 0 ? "N4" : "N2", culture);
                case "profit":
                case "prof":
                    return number.ToString("C2", culture);
                case "profitpercent":
                case "percent":
                    return number.ToString("N2", culture) + "%";
                default:
                    return value.ToString();
            }
        }

        private static bool IsFlagFormat(string format)
        {
            return format == "onoff" || format == "truefalse" || format == "longshort" || format == "buysell";
        }

        private static bool IsTimeFormat(string format)
        {
            return format == "t" || format == "tod" || format == "shortdate" || format == "relativetime";
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value is string)
            {
                // Server rows carry their values as text.
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
            if (value == null || value is bool || value is DateTime || value is Enum)
            {
                return false;
            }
            try
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return !double.IsNaN(number);
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// "5 seconds ago", "3 minutes from now", "2 hours ago", "4 days ago".
        /// </summary>
        public static string RelativeTime(DateTime time, DateTime now)
        {
            TimeSpan span = now - time;
            string direction = span < TimeSpan.Zero ? " from now" : " ago";
            span = span.Duration();
            if (span.TotalMinutes < 1)
            {
                return Count((int)span.TotalSeconds, "second") + direction;
            }
            if (span.TotalHours < 1)
            {
                return Count((int)span.TotalMinutes, "minute") + direction;
            }
            if (span.TotalDays < 1)
            {
                return Count((int)span.TotalHours, "hour") + direction;
            }
            return Count((int)span.TotalDays, "day") + direction;
        }

        private static string Count(int count, string unit)
        {
            return count + " " + unit + (count == 1 ? "" : "s");
        }
    }
}
