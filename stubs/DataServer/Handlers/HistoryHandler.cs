using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "alert_history" (collaborate, columns, start_time, end_time, max_count): the past alerts of a
    /// config. The stand-in keeps no past, so they are the alerts that fire on the current data
    /// (see AlertsHandler), timed at end_time (time_t; now when empty), at most max_count. One reply,
    /// API type="alert_history" COMPLETE="1" with a DATA row for each.
    /// </summary>
    public class HistoryHandler : ICommandHandler
    {
        private readonly MarketData _market;

        public HistoryHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "alert_history"; }
        }

        public void Handle(Request request)
        {
            ConfigString config = new ConfigString(request.Get("collaborate"));
            List<string> columns = config.ShownColumns()
                .Concat(request.Get("columns").Split(',').Where(c => c != "")).Distinct().ToList();
            int maxCount;
            if (!int.TryParse(request.Get("max_count"), out maxCount))
                maxCount = 100;
            string time = request.Get("end_time", TopListHandler.Now());
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "alert_history");
            document.DocumentElement.SetAttribute("COMPLETE", "1");
            XmlElement data = document.CreateElement("DATA");
            document.DocumentElement.AppendChild(data);
            foreach (KeyValuePair<Dictionary<string, string>, MarketData.AlertType> alert in _market.Firing(config).Take(maxCount))
                data.AppendChild(MarketData.AlertRow(document, alert.Key, alert.Value, columns, time));
            request.Reply(document);
        }
    }
}
