using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "ai_long_term" (window_id, streaming): the AI's long-term trades, a paid service ("ai"): a
    /// user not granted it gets an error reply. Each symbol of MarketData.xml is held from the
    /// previous close (Price - FCD, entered at today's start), long when it is up on the day and
    /// short when down; every STREAMING_INTERVAL_MS the trades go out as CSV (timet, is_long,
    /// symbol, type, last, entry_timet, entry_price, total_change(_percent), high, low,
    /// previous_high/low(_timet), days_profitable, total_days, mfe, mae) in
    /// &lt;API type="ai_long_term" WINDOW_ID=".."&gt;&lt;CSV&gt;...&lt;/CSV&gt;&lt;/API&gt;.
    /// </summary>
    public class AiLongTermHandler : ICommandHandler
    {
        private const int STREAMING_INTERVAL_MS = 1000;

        private readonly ServerData _data;
        private readonly MarketData _market;

        public AiLongTermHandler(ServerData data)
        {
            _data = data;
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "ai_long_term"; }
        }

        public void Handle(Request request)
        {
            if (!_data.IsGranted(request.Session.UserName, "ai"))
            {
                request.ReplyError("not authorized: ai");
                return;
            }
            string windowId = request.Get("window_id");
            Thread stream = new Thread(() =>
            {
                while (!request.IsCancelled)
                {
                    XmlDocument answer = Request.NewApi();
                    answer.DocumentElement.SetAttribute("type", "ai_long_term");
                    answer.DocumentElement.SetAttribute("WINDOW_ID", windowId);
                    answer.DocumentElement.AppendChild(answer.CreateElement("CSV")).InnerText = Csv();
                    request.Reply(answer);
                    Thread.Sleep(STREAMING_INTERVAL_MS);
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        private string Csv()
        {
            Func<double, string> n = v => v.ToString("0.####", CultureInfo.InvariantCulture);
            string now = TopListHandler.Now();
            string dayStart = ((long)(DateTime.Today.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            StringBuilder csv = new StringBuilder("timet,is_long,symbol,type,last,entry_timet,entry_price,total_change,total_change_percent,high,low,"
                + "previous_high,previous_low,previous_high_timet,previous_low_timet,days_profitable,total_days,mfe,mae\n");
            foreach (Dictionary<string, string> symbol in _market.Symbols)
            {
                double? price = MarketData.Number(symbol, "Price");
                double? change = MarketData.Number(symbol, "FCD");
                if (null == price || null == change || change.Value == 0)
                    continue;
                bool isLong = change.Value > 0;
                double entry = price.Value - change.Value;
                double gain = Math.Abs(change.Value);
                string[] fields =
                {
                    now, isLong ? "1" : "0", symbol["D_Symbol"], isLong ? "Swing Long" : "Swing Short", n(price.Value), dayStart, n(entry),
                    n(gain), n(gain / entry * 100), n(Math.Max(entry, price.Value)), n(Math.Min(entry, price.Value)),
                    n(Math.Max(entry, price.Value)), n(Math.Min(entry, price.Value)), dayStart, dayStart, "1", "1", n(gain), "0"
                };
                csv.Append(string.Join(",", fields)).Append('\n');
            }
            return csv.ToString();
        }
    }
}
