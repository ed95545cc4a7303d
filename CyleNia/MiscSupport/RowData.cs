using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// One row of a grid, a top list, an alert window or a server reply: named values in
    /// <see cref="Data"/>. Rows from the server hold text (column values under "c_" plus the
    /// column code, e.g. "c_Price"); rows built from the program's own objects hold typed values
    /// and the object itself under "object". The GetAs readers convert either kind and fall back
    /// to the caller's default (or null) when a value is missing or does not convert.
    /// </summary>
    public class RowData
    {
        private static readonly string[] SymbolKeys = { "SYMBOL", "Symbol", "symbol", "c_D_Symbol" };
        private static readonly string[] PriceKeys = { "PRICE", "Price", "price", "c_Price" };
        private static readonly string[] CompanyNameKeys = { "c_D_Name", "COMPANY_NAME", "CompanyName", "Company" };

        private int _id;
        private bool _visible = true;

        /// <summary>
        /// The values of the row by name.
        /// </summary>
        public Dictionary<object, object> Data { get; set; } = new Dictionary<object, object>();

        /// <summary>
        /// A text the window that shows the row keeps with it (the stock race keeps the symbol of
        /// each runner here).
        /// </summary>
        public string CustomText { get; set; }

        /// <summary>
        /// A copy with its own dictionary, so that values can be changed on the copy alone. The
        /// values themselves are shared.
        /// </summary>
        public RowData Clone()
        {
            return new RowData
            {
                Data = new Dictionary<object, object>(Data),
                CustomText = CustomText,
                _id = _id,
                _visible = _visible,
            };
        }

        /// <summary>
        /// The value as it is stored, or null.
        /// </summary>
        public object GetAsObject(object key)
        {
            object value;
            if (key == null || Data == null || !Data.TryGetValue(key, out value))
                return null;
            return value;
        }

        /// <summary>
        /// The value as text (numbers in the invariant culture), or null when missing.
        /// </summary>
        public string GetAsString(object key)
        {
            object value = GetAsObject(key);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as text, or <paramref name="defaultValue"/> when missing.
        /// </summary>
        public string GetAsString(object key, string defaultValue)
        {
            return GetAsString(key) ?? defaultValue;
        }

        /// <summary>
        /// The value as a number, or null when it is missing or not a number.
        /// </summary>
        public double? GetAsDouble(object key)
        {
            object value = GetAsObject(key);
            if (value == null || value is bool)
                return null;
            string text = value as string;
            if (text != null)
            {
                double parsed;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    return parsed;
                return null;
            }
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// The value as a number, or <paramref name="defaultValue"/> when it is missing or not a
        /// number.
        /// </summary>
        public double GetAsDouble(object key, double defaultValue)
        {
            return GetAsDouble(key) ?? defaultValue;
        }

        /// <summary>
        /// The value as a whole number (a fraction is rounded), or <paramref name="defaultValue"/>
        /// (null unless given) when it is missing or not a number.
        /// </summary>
        public int? GetAsInt(object key, int? defaultValue = null)
        {
            string text = GetAsObject(key) as string;
            int parsed;
            if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                return parsed;
            double? number = GetAsDouble(key);
            if (!number.HasValue || double.IsNaN(number.Value) || Math.Abs(number.Value) > int.MaxValue)
                return defaultValue;
            return (int)Math.Round(number.Value);
        }

        /// <summary>
        /// The value as a flag: a bool, "true"/"false" in any letter case, or a number (not zero is
        /// true). Null when it is missing or none of these.
        /// </summary>
        public bool? GetAsBool(object key)
        {
            object value = GetAsObject(key);
            if (value is bool)
                return (bool)value;
            bool parsed;
            if (value is string && bool.TryParse(((string)value).Trim(), out parsed))
                return parsed;
            double? number = GetAsDouble(key);
            if (number.HasValue)
                return number.Value != 0;
            return null;
        }

        /// <summary>
        /// The value as a colour: a Color, an HTML colour ("#FF8000") or a colour name. The default
        /// when it is missing or none of these.
        /// </summary>
        public Color GetAsColor(object key, Color defaultValue)
        {
            object value = GetAsObject(key);
            if (value is Color)
                return (Color)value;
            string text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return defaultValue;
            try
            {
                Color color = ColorTranslator.FromHtml(text.Trim());
                return color.IsEmpty ? defaultValue : color;
            }
            catch (Exception)
            {
                // ColorConverter reports a bad name or number with a plain Exception.
                return defaultValue;
            }
        }

        /// <summary>
        /// The symbol of the row, or "" when it has none.
        /// </summary>
        public string GetSymbol()
        {
            return GetSymbol("");
        }

        /// <summary>
        /// The symbol of the row: the SYMBOL value of an alert or a signal, the Symbol of an
        /// object's row or the D_Symbol column of a top list. The default when there is none.
        /// </summary>
        public string GetSymbol(string defaultValue)
        {
            return FirstString(SymbolKeys) ?? defaultValue;
        }

        /// <summary>
        /// The company name of the row, or "" when it has none.
        /// </summary>
        public string GetCompanyName()
        {
            return GetCompanyName("");
        }

        /// <summary>
        /// The company name of the row (the D_Name column of a top list), or the default.
        /// </summary>
        public string GetCompanyName(string defaultValue)
        {
            return FirstString(CompanyNameKeys) ?? defaultValue;
        }

        /// <summary>
        /// The price of the row, or 0 when it has none.
        /// </summary>
        public double GetPrice()
        {
            return GetPrice(0);
        }

        /// <summary>
        /// The price of the row: the PRICE of an alert or a signal, or the Price column of a top
        /// list. The default when there is none that reads as a number.
        /// </summary>
        public double GetPrice(double defaultValue)
        {
            foreach (string key in PriceKeys)
            {
                double? price = GetAsDouble(key);
                if (price.HasValue)
                    return price.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The number the owning grid gave the row.
        /// </summary>
        public int getId()
        {
            return _id;
        }

        public void setId(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Whether the owning grid shows the row; true for a new row.
        /// </summary>
        public bool IsVisible()
        {
            return _visible;
        }

        public void setVisible(bool visible)
        {
            _visible = visible;
        }

        /// <summary>
        /// The values as "name=value" pairs, for the logs.
        /// </summary>
        public override string ToString()
        {
            if (Data == null)
                return "RowData()";
            return "RowData(" + string.Join(", ", Data.Select(pair =>
                Convert.ToString(pair.Key, CultureInfo.InvariantCulture) + "="
                + Convert.ToString(pair.Value, CultureInfo.InvariantCulture))) + ")";
        }

        private string FirstString(string[] keys)
        {
            foreach (string key in keys)
            {
                string value = GetAsString(key);
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return null;
        }
    }
}
