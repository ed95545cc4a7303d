using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "alerts" (collaborate, columns): a subscription to the alerts of a config. An alert type
    /// turned on with Sh_T=on fires for a symbol while the symbol's data meet the type's condition
    /// in MarketData.xml, and the symbol passes the config's filters. The first reply (API
    /// type="alerts") has METADATA (the showN and requested columns) and a DATA row for each alert
    /// firing now; then, every second while subscribed, a reply with the alerts that started firing
    /// since (after an edit of the data file). Each row has SYMBOL, EXCHANGE, TYPE, DESCRIPTION,
    /// TIME (time_t), c_Price and the columns.
    /// </summary>
    public class AlertsHandler : ICommandHandler
    {
        private readonly MarketData _market;

        public AlertsHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "alerts"; }
        }

        public void Handle(Request request)
        {
            ConfigString config = new ConfigString(request.Get("collaborate"));
            List<string> columns = config.ShownColumns()
                .Concat(request.Get("columns").Split(',').Where(c => c != "")).Distinct().ToList();
            HashSet<string> firing = new HashSet<string>();
            XmlDocument first = Answer(config, columns, firing);
            first.DocumentElement.InsertBefore(_market.MetaData(first, columns, config.Get("WN")), first.DocumentElement.FirstChild);
            request.Reply(first);
            Thread stream = new Thread(() =>
            {
                try
                {
                    while (!request.IsCancelled)
                    {
                        Thread.Sleep(TopListHandler.STREAMING_INTERVAL_MS);
                        if (request.IsCancelled)
                            break;
                        XmlDocument next = Answer(config, columns, firing);
                        if (next.DocumentElement.SelectNodes("DATA/ROW").Count > 0)
                            request.Reply(next);
                    }
                }
                catch (Exception ex)
                {
                    // A stream whose data went away ends; the rest of the server goes on.
                    Console.WriteLine("alerts stream ended: " + ex.Message);
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        /// <summary>
        /// The alerts of the config that fire now and were not in firing before; firing becomes the
        /// set firing now, so an alert that stops and starts again is sent again.
        /// </summary>
        private XmlDocument Answer(ConfigString config, List<string> columns, HashSet<string> firing)
        {
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "alerts");
            XmlElement data = document.CreateElement("DATA");
            document.DocumentElement.AppendChild(data);
            string now = TopListHandler.Now();
            HashSet<string> firingNow = new HashSet<string>();
            foreach (KeyValuePair<Dictionary<string, string>, MarketData.AlertType> alert in _market.Firing(config))
            {
                string key = alert.Key["D_Symbol"] + "\n" + alert.Value.Type;
                firingNow.Add(key);
                if (!firing.Contains(key))
                    data.AppendChild(MarketData.AlertRow(document, alert.Key, alert.Value, columns, now));
            }
            firing.Clear();
            firing.UnionWith(firingNow);
            return document;
        }
    }
}
