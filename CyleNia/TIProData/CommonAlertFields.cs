using System;
using CyleNia.MiscSupport;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The fields that every alert and top list row carries, read the same way everywhere. The server sends
    /// a row's symbol as SYMBOL, its time as TIME (seconds since 1970, UTC), its price as the top list column
    /// Price ("c_Price"), its exchange as EXCHANGE, and for an alert its type (TYPE) and whether it is a
    /// replayed past alert (HISTORICAL). Symbol, price and company name are read as RowData reads them.
    /// </summary>
    public static class CommonAlertFields
    {
        /// <summary>
        /// The key of a row's own price, which comes before a price column; the code sets it on rows that
        /// have none.
        /// </summary>
        public const string PRICE = "PRICE";

        /// <summary>
        /// The key of a row's time.
        /// </summary>
        private const string TIME = "TIME";

        /// <summary>
        /// The key of an alert's type.
        /// </summary>
        private const string TYPE = "TYPE";

        /// <summary>
        /// The key of the exchange a symbol trades on.
        /// </summary>
        private const string EXCHANGE = "EXCHANGE";

        /// <summary>
        /// The key of the flag that marks an alert as replayed from history rather than live.
        /// </summary>
        public const string HISTORICAL = "HISTORICAL";

        /// <summary>
        /// The row's symbol (RowData.GetSymbol), or defaultValue.
        /// </summary>
        public static string GetSymbol(RowData row, string defaultValue = "")
        {
            return null == row ? defaultValue : row.GetSymbol(defaultValue);
        }

        /// <summary>
        /// The row's price (RowData.GetPrice), or defaultValue when it has none.
        /// </summary>
        public static double GetPrice(RowData row, double defaultValue = 0.0)
        {
            return null == row ? defaultValue : row.GetPrice(defaultValue);
        }

        /// <summary>
        /// The row's time in local time, or null when it has none.
        /// </summary>
        public static DateTime? GetTime(RowData row)
        {
            if (null == row)
                return null;
            double timeT = row.GetAsDouble(TIME, double.NaN);
            if (double.IsNaN(timeT))
                return null;
            return ServerFormats.FromTimeT((long)timeT);
        }

        /// <summary>
        /// The alert's type, e.g. "NHP" for a new high.
        /// </summary>
        public static string GetAlertType(RowData row, string defaultValue = "")
        {
            return null == row ? defaultValue : row.GetAsString(TYPE, defaultValue);
        }

        /// <summary>
        /// The exchange the row's symbol trades on.
        /// </summary>
        public static string GetExchange(RowData row, string defaultValue = "")
        {
            return null == row ? defaultValue : row.GetAsString(EXCHANGE, defaultValue);
        }

        /// <summary>
        /// The company name of the row's symbol (RowData.GetCompanyName).
        /// </summary>
        public static string GetCompanyName(RowData row, string defaultValue = "")
        {
            return null == row ? defaultValue : row.GetCompanyName(defaultValue);
        }
    }
}
