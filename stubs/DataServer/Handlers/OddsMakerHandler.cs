using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "oddsmaker" (the fields of an OddsMaker request, streaming): a backtest, for a user granted the
    /// "oddsmaker" service only (anyone else gets an error reply). The stand-in keeps one day of market
    /// data, so the test covers one day, the last weekday before today less skip_days: each symbol whose
    /// data fire an alert of entry_condition (see AlertsHandler) is traded once, entered at the day's
    /// open price (Price less the change from the open, FOP) entry_time_start minutes after the 9:30
    /// open, long when success_direction_up is 1. It is left at the profit target or the stop loss
    /// when the day's move reaches it (dollars, or percent of the entry with success_type_percent; with
    /// use_target_filter or use_stop_filter the symbol's value of that column in dollars), else at the
    /// last price (timeout). It is left at the time the timeout_type gives (minutes after the signal,
    /// minutes before the 16:00 close, or the open or close some days ahead). Exit alerts and trailing
    /// stops are not modelled. Replies, API type="oddsmaker": PROGRESS PERCENT_COMPLETE 0 and 100 (with
    /// xml_mode 1), CSV (with request_csv_file 1; the columns OddsMaker describes), then COMPLETE="1".
    /// </summary>
    public class OddsMakerHandler : ICommandHandler
    {
        private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        private readonly ServerData _data;
        private readonly MarketData _market;

        public OddsMakerHandler(ServerData data)
        {
            _data = data;
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "oddsmaker"; }
        }

        public void Handle(Request request)
        {
            if (!_data.IsGranted(request.Session.UserName, "oddsmaker"))
            {
                request.ReplyError("not authorized: oddsmaker");
                return;
            }
            bool xmlMode = request.Get("xml_mode") == "1";
            if (xmlMode)
                request.Reply(Progress(0));
            string csv = Csv(request);
            if (xmlMode)
                request.Reply(Progress(100));
            if (request.Get("request_csv_file") == "1")
            {
                XmlDocument document = Answer();
                XmlElement node = document.CreateElement("CSV");
                node.InnerText = csv;
                document.DocumentElement.AppendChild(node);
                request.Reply(document);
            }
            XmlDocument complete = Answer();
            complete.DocumentElement.SetAttribute("COMPLETE", "1");
            request.Reply(complete);
        }

        private string Csv(Request request)
        {
            bool up = request.Get("success_direction_up") == "1";
            bool percent = request.Get("success_type_percent") == "1";
            DateTime day = TestDay(Int(request, "skip_days"));
            DateTime open = day.AddHours(9.5);
            DateTime close = day.AddHours(16);
            DateTime entryTime = open.AddMinutes(Int(request, "entry_time_start"));
            DateTime exitTime = ExitTime(request, entryTime, open, close);

            StringBuilder csv = new StringBuilder("Symbol,Entry Time,Entry Price,Exit Time,Exit Price,Exit Reason,Profit $,Profit %\r\n");
            HashSet<string> traded = new HashSet<string>();
            foreach (KeyValuePair<Dictionary<string, string>, MarketData.AlertType> alert in _market.Firing(new ConfigString(request.Get("entry_condition"))))
            {
                Dictionary<string, string> symbol = alert.Key;
                double? last = MarketData.Number(symbol, "Price");
                if (last == null || !traded.Add(symbol["D_Symbol"]))
                    continue;
                double entry = Math.Round(last.Value / (1 + (MarketData.Number(symbol, "FOP") ?? 0) / 100), 2);
                double move = up ? last.Value - entry : entry - last.Value;
                double? target = Distance(request, symbol, "profit_target", "use_target_filter", "target_filter", percent, entry);
                double? stop = Distance(request, symbol, "stop_loss", "use_stop_filter", "stop_filter", percent, entry);
                string reason = "timeout";
                if (target != null && move >= target)
                {
                    move = target.Value;
                    reason = "target";
                }
                else if (stop != null && move <= -stop)
                {
                    move = -stop.Value;
                    reason = "stop";
                }
                double exit = up ? entry + move : entry - move;
                csv.Append(string.Join(",", symbol["D_Symbol"], entryTime.ToString(TIME_FORMAT, CultureInfo.InvariantCulture),
                    Text(entry), exitTime.ToString(TIME_FORMAT, CultureInfo.InvariantCulture), Text(exit), reason,
                    Text(move), Text(entry == 0 ? 0 : move / entry * 100))).Append("\r\n");
            }
            return csv.ToString();
        }

        /// <summary>The target or stop as a move in dollars from the entry, or null for none.</summary>
        private static double? Distance(Request request, Dictionary<string, string> symbol, string valueKey,
            string useFilterKey, string filterKey, bool percent, double entry)
        {
            if (request.Get(useFilterKey) == "1")
                return MarketData.Number(symbol, request.Get(filterKey));
            double value;
            if (!double.TryParse(request.Get(valueKey), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return null;
            return percent ? entry * value / 100 : value;
        }

        private static DateTime ExitTime(Request request, DateTime entryTime, DateTime open, DateTime close)
        {
            switch (request.Get("timeout_type"))
            {
                case "MinutesBeforeClose":
                    return close.AddMinutes(-Int(request, "before_close_minutes"));
                case "MarketOpenOnDayCount":
                    return AddWeekdays(open, Int(request, "at_open_days"));
                case "MarketCloseOnDayCount":
                    return AddWeekdays(close, Int(request, "at_close_days"));
                default:
                    DateTime exit = entryTime.AddMinutes(Int(request, "timeout_minutes"));
                    return exit > close ? close : exit;
            }
        }

        /// <summary>The last weekday before today, less skip weekdays.</summary>
        private static DateTime TestDay(int skip)
        {
            return AddWeekdays(DateTime.Today, -1 - Math.Max(0, skip));
        }

        private static DateTime AddWeekdays(DateTime time, int days)
        {
            int step = days < 0 ? -1 : 1;
            for (int i = 0; i < Math.Abs(days); i++)
            {
                do
                    time = time.AddDays(step);
                while (time.DayOfWeek == DayOfWeek.Saturday || time.DayOfWeek == DayOfWeek.Sunday);
            }
            return time;
        }

        private static int Int(Request request, string key)
        {
            int value;
            return int.TryParse(request.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static string Text(double value)
        {
            return Math.Round(value, 4).ToString(CultureInfo.InvariantCulture);
        }

        private static XmlDocument Answer()
        {
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "oddsmaker");
            return document;
        }

        private static XmlDocument Progress(int percent)
        {
            XmlDocument document = Answer();
            XmlElement progress = document.CreateElement("PROGRESS");
            progress.SetAttribute("PERCENT_COMPLETE", percent.ToString(CultureInfo.InvariantCulture));
            document.DocumentElement.AppendChild(progress);
            return document;
        }
    }
}
