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
    /// symbols that started to meet that type's condition are sent as rows (symbol, price, entry,
    /// time as time_t, tvol, advol, RD). The market file defines no RBI or GBI type, so those
    /// categories stay quiet until it does. Replies are API type="traditional_alerts".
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
                                XmlElement row = answer.CreateElement("ROW");
                                row.SetAttribute("symbol", symbol["D_Symbol"]);
                                row.SetAttribute("time", TopListHandler.Now());
                                foreach (KeyValuePair<string, string> field in new[] { "price:Price", "entry:Price", "tvol:TV", "advol:Vol", "RD:RD" }
                                    .Select(f => f.Split(':')).Select(f => new KeyValuePair<string, string>(f[0], f[1])))
                                {
                                    string text;
                                    if (symbol.TryGetValue(field.Value, out text))
                                        row.SetAttribute(field.Key, text);
                                }
                                answer.DocumentElement.AppendChild(row);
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
    }
}
