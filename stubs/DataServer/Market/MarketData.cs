using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// The market of MarketData.xml in the data folder: its columns, alert types and symbols, read
    /// again whenever the file changes. Top lists, alerts, quotes and symbol details are computed
    /// from it.
    /// </summary>
    public class MarketData
    {
        /// <summary>An alert type: it fires for a symbol while the value of Code lies in [Min, Max].</summary>
        public class AlertType
        {
            public string Type;
            public string Description;
            public string Code;
            public double? Min;
            public double? Max;
        }

        private readonly string _path;
        private readonly object _lock = new object();
        private DateTime _loadedAt = DateTime.MinValue;
        private Dictionary<string, XmlElement> _columns = new Dictionary<string, XmlElement>();
        private List<AlertType> _alerts = new List<AlertType>();
        private List<Dictionary<string, string>> _symbols = new List<Dictionary<string, string>>();

        public MarketData(ServerData data)
            : this(data.FilePath("MarketData.xml"))
        {
        }

        /// <summary>The market of a MarketData.xml file: the DalneVia and IB stand-ins price from it too.</summary>
        public MarketData(string path)
        {
            _path = path;
        }

        /// <summary>Every symbol's values by column code, in the file's order.</summary>
        public List<Dictionary<string, string>> Symbols
        {
            get
            {
                Load();
                lock (_lock)
                    return _symbols;
            }
        }

        /// <summary>The alert types, by type.</summary>
        public List<AlertType> Alerts
        {
            get
            {
                Load();
                lock (_lock)
                    return _alerts;
            }
        }

        /// <summary>The COLUMN elements of the file, in the file's order.</summary>
        public List<XmlElement> Columns
        {
            get
            {
                Load();
                lock (_lock)
                    return _columns.Values.ToList();
            }
        }

        /// <summary>The values of one symbol (any case), or null.</summary>
        public Dictionary<string, string> Find(string symbol)
        {
            return Symbols.FirstOrDefault(s => string.Equals(s["D_Symbol"], symbol, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>True when the code names a column of the file.</summary>
        public bool IsColumn(string code)
        {
            Load();
            lock (_lock)
                return _columns.ContainsKey(code);
        }

        /// <summary>A value as a number, or null when the symbol has none.</summary>
        public static double? Number(Dictionary<string, string> symbol, string code)
        {
            string text;
            double value;
            if (symbol.TryGetValue(code, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return null;
        }

        /// <summary>The length of one swing of PriceAt, trough to trough.</summary>
        public static readonly TimeSpan SWING_PERIOD = TimeSpan.FromMinutes(30);

        /// <summary>
        /// The symbol's last price at a time (UTC), to the cent; null for a symbol the file does
        /// not hold. Prices move plainly over time: each swings around the file's Price in a
        /// wave of SWING_PERIOD, rising or falling by the size of its 15-minute change (PUp15,
        /// percent) in each half swing, and each symbol at its own point of the wave. A symbol
        /// whose 15-minute change is 0 keeps the file's price. Before today (in New York) the
        /// wave swings around the previous close instead: Price less the change from the close
        /// (FCD).
        /// </summary>
        public double? PriceAt(string symbol, DateTime utc)
        {
            return PriceAt(Find(symbol), utc);
        }

        /// <summary>PriceAt for a symbol's values (null for none).</summary>
        public static double? PriceAt(Dictionary<string, string> values, DateTime utc)
        {
            double? price = values == null ? null : Number(values, "Price");
            if (price == null)
                return null;
            if (PaperBook.MarketTime(utc).Date < PaperBook.MarketTime(DateTime.UtcNow).Date)
                price -= Number(values, "FCD") ?? 0;
            double amplitude = Math.Abs(Number(values, "PUp15") ?? 0) / 200;
            int phase = 0;
            foreach (char c in values["D_Symbol"].ToUpperInvariant())
                phase = phase * 31 + c;
            double turn = (utc.Ticks % SWING_PERIOD.Ticks) / (double)SWING_PERIOD.Ticks + (phase & 0xff) / 256.0;
            return Math.Round(price.Value * (1 + amplitude * Math.Sin(2 * Math.PI * turn)), 2);
        }

        /// <summary>
        /// The alerts of a config that fire now: each alert type turned on (Sh_T=on) whose condition
        /// a symbol's data meet, for the symbols that pass the config's filters.
        /// </summary>
        public List<KeyValuePair<Dictionary<string, string>, AlertType>> Firing(ConfigString config)
        {
            List<string> types = config.AlertTypes();
            List<KeyValuePair<Dictionary<string, string>, AlertType>> firing = new List<KeyValuePair<Dictionary<string, string>, AlertType>>();
            foreach (Dictionary<string, string> symbol in Symbols.Where(s => config.Passes(this, s)))
            {
                foreach (AlertType alert in Alerts.Where(a => types.Contains(a.Type)))
                {
                    double? value = Number(symbol, alert.Code);
                    if (value != null && (alert.Min == null || value >= alert.Min) && (alert.Max == null || value <= alert.Max))
                        firing.Add(new KeyValuePair<Dictionary<string, string>, AlertType>(symbol, alert));
                }
            }
            return firing;
        }

        /// <summary>
        /// An alert's ROW: Row plus TYPE, DESCRIPTION and TIME (time_t).
        /// </summary>
        public static XmlElement AlertRow(XmlDocument document, Dictionary<string, string> symbol, AlertType alert, IEnumerable<string> columns, string time)
        {
            XmlElement row = Row(document, symbol, columns);
            row.SetAttribute("TYPE", alert.Type);
            row.SetAttribute("DESCRIPTION", alert.Description);
            row.SetAttribute("TIME", time);
            return row;
        }

        /// <summary>
        /// A ROW element for one symbol: SYMBOL, EXCHANGE and the price (c_Price) always, and
        /// "c_" + code for each column asked for. The price is the market's now (PriceAt), as
        /// the paper broker fills at it; the other columns are the file's.
        /// </summary>
        public static XmlElement Row(XmlDocument document, Dictionary<string, string> symbol, IEnumerable<string> columns)
        {
            XmlElement row = document.CreateElement("ROW");
            row.SetAttribute("SYMBOL", symbol["D_Symbol"]);
            string exchange;
            row.SetAttribute("EXCHANGE", symbol.TryGetValue("D_Exch", out exchange) ? exchange : "");
            foreach (string code in columns)
            {
                string value;
                if (symbol.TryGetValue(code, out value))
                    row.SetAttribute("c_" + code, value);
            }
            double? price = PriceAt(symbol, DateTime.UtcNow);
            if (price != null)
                row.SetAttribute("c_Price", price.Value.ToString("0.00", CultureInfo.InvariantCulture));
            return row;
        }

        /// <summary>
        /// A METADATA element: COLUMNS with one child a known column (CODE, WIRE_NAME "c_" + CODE,
        /// DESCRIPTION, FORMAT, UNITS, TEXT_FIELD, SIZE_HINT), and the window name.
        /// </summary>
        public XmlElement MetaData(XmlDocument document, IEnumerable<string> columns, string windowName)
        {
            Load();
            XmlElement metaData = document.CreateElement("METADATA");
            metaData.SetAttribute("WINDOW_NAME", windowName ?? "");
            XmlElement list = document.CreateElement("COLUMNS");
            metaData.AppendChild(list);
            int i = 0;
            lock (_lock)
            {
                foreach (string code in columns)
                {
                    XmlElement known;
                    if (!_columns.TryGetValue(code, out known))
                        continue;
                    XmlElement column = document.CreateElement("c" + i++);
                    foreach (XmlAttribute attribute in known.Attributes)
                        column.SetAttribute(attribute.Name, attribute.Value);
                    column.SetAttribute("WIRE_NAME", "c_" + code);
                    list.AppendChild(column);
                }
            }
            return metaData;
        }

        private void Load()
        {
            DateTime changed = File.GetLastWriteTimeUtc(_path);
            lock (_lock)
            {
                if (changed == _loadedAt)
                    return;
                XmlDocument document = new XmlDocument();
                document.Load(_path);
                XmlElement root = document.DocumentElement;
                _columns = root.SelectNodes("COLUMNS/COLUMN").Cast<XmlElement>().ToDictionary(c => c.GetAttribute("CODE"));
                _alerts = root.SelectNodes("ALERTS/ALERT").Cast<XmlElement>().Select(a => new AlertType
                {
                    Type = a.GetAttribute("TYPE"),
                    Description = a.GetAttribute("DESCRIPTION"),
                    Code = a.GetAttribute("CODE"),
                    Min = a.HasAttribute("MIN") ? double.Parse(a.GetAttribute("MIN"), CultureInfo.InvariantCulture) : (double?)null,
                    Max = a.HasAttribute("MAX") ? double.Parse(a.GetAttribute("MAX"), CultureInfo.InvariantCulture) : (double?)null,
                }).ToList();
                _symbols = root.SelectNodes("SYMBOLS/SYMBOL").Cast<XmlElement>()
                    .Select(s => s.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value)).ToList();
                _loadedAt = changed;
            }
        }
    }
}
