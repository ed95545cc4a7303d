using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "traditional_alerts" (category, streaming): the alerts of a fixed category such as
    /// "tipro-RBI5" or "tipro-preview_GBI15", a paid service: a user not granted "rbi_gbi" gets an
    /// error reply. For a granted user the category's code (the part after "tipro-" and "preview_")
    /// names an alert type of MarketData.xml; while subscribed, every STREAMING_INTERVAL_MS, the
    /// symbols that started to meet that type's condition are sent as rows (see Row). Replies are
    /// API type="traditional_alerts".
    /// </summary>
    public class TraditionalAlertsHandler : ICommandHandler
    {
        private readonly ServerData _data;
        private readonly MarketData _market;

        public TraditionalAlertsHandler(ServerData data)
        {
            _data = data;
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "traditional_alerts"; }
        }

        public void Handle(Request request)
        {
            if (!_data.IsGranted(request.Session.UserName, "rbi_gbi"))
            {
                request.ReplyError("not authorized: rbi_gbi");
                return;
            }
            string code = request.Get("category");
            code = code.Substring(code.IndexOf('-') + 1);
            if (code.StartsWith("preview_"))
                code = code.Substring("preview_".Length);
            HashSet<string> firing = new HashSet<string>();
            Thread stream = new Thread(() =>
            {
                while (!request.IsCancelled)
                {
                    try
                    {
                        XmlDocument answer = Request.NewApi();
                        answer.DocumentElement.SetAttribute("type", "traditional_alerts");
                        HashSet<string> now = new HashSet<string>();
                        foreach (MarketData.AlertType type in _market.Alerts.Where(a => a.Type == code))
                        {
                            foreach (Dictionary<string, string> symbol in _market.Symbols)
                            {
                                double? value = MarketData.Number(symbol, type.Code);
                                if (value == null || (type.Min != null && value < type.Min) || (type.Max != null && value > type.Max))
                                    continue;
                                now.Add(symbol["D_Symbol"]);
                                if (firing.Contains(symbol["D_Symbol"]))
                                    continue;
                                answer.DocumentElement.AppendChild(Row(answer, symbol, code));
                            }
                        }
                        firing = now;
                        if (answer.DocumentElement.HasChildNodes)
                            request.Reply(answer);
                        Thread.Sleep(TopListHandler.STREAMING_INTERVAL_MS);
                    }
                    catch (System.Exception ex)
                    {
                        // The data folder went away (the server is stopping): the stream ends.
                        System.Console.Error.WriteLine("DataServer: traditional_alerts stopped: " + ex.Message);
                        break;
                    }
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        /// <summary>
        /// One alert of the type code for the symbol: the fields that the window works with
        /// (symbol, time, price, entry, high, low, tvol, advol) and the ones that its columns show
        /// (D_Symbol, D_Time, Entry, Stop, prev_close, rel_vol). The window works out the position
        /// in range from price, high and low itself, so the row carries no RD: the day's range is
        /// the span of the open, the previous close and the price, placed so that the price sits at
        /// the symbol's RD in it. The price (and entry) is the market's when the alert fires
        /// (MarketData.PriceAt); the open and the previous close are the file's.
        /// </summary>
        private static XmlElement Row(XmlDocument answer, Dictionary<string, string> symbol, string code)
        {
            XmlElement row = answer.CreateElement("ROW");
            row.SetAttribute("symbol", symbol["D_Symbol"]);
            row.SetAttribute("D_Symbol", symbol["D_Symbol"]);
            row.SetAttribute("time", TopListHandler.Now());
            // The time shown is on the market's clock (New York), as the program shows its alerts' times.
            row.SetAttribute("D_Time", PaperBook.MarketTime(DateTime.UtcNow).ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, string> field in new[] { "tvol:TV", "advol:Vol", "rel_vol:RV" }
                .Select(f => f.Split(':')).Select(f => new KeyValuePair<string, string>(f[0], f[1])))
            {
                string text;
                if (symbol.TryGetValue(field.Value, out text))
                    row.SetAttribute(field.Key, text);
            }
            double? filePrice = MarketData.Number(symbol, "Price");
            double? price = MarketData.PriceAt(symbol, DateTime.UtcNow);
            if (price == null)
                return row;
            foreach (string field in new[] { "price", "entry", "Entry" })
                row.SetAttribute(field, price.Value.ToString("0.00", CultureInfo.InvariantCulture));
            double close = filePrice.Value - (MarketData.Number(symbol, "FCD") ?? 0);
            double open = filePrice.Value / (1 + (MarketData.Number(symbol, "FOP") ?? 0) / 100);
            double span = Math.Max(price.Value, Math.Max(open, close)) - Math.Min(price.Value, Math.Min(open, close));
            if (span <= 0)
                span = price.Value / 100;
            double low = price.Value - span * (MarketData.Number(symbol, "RD") ?? 50) / 100;
            row.SetAttribute("high", Text(low + span));
            row.SetAttribute("low", Text(low));
            row.SetAttribute("prev_close", Text(close));
            // RBI alerts are the buys (the window shows them green), stopped below the entry; GBI
            // alerts are the sells, stopped above.
            double stop = MarketData.Number(symbol, "SmartStopD") ?? 0;
            row.SetAttribute("Stop", Text(code.StartsWith("GBI") ? price.Value + stop : price.Value - stop));
            return row;
        }

        private static string Text(double value)
        {
            return Math.Round(value, 4).ToString(CultureInfo.InvariantCulture);
        }
    }
}
