using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "market_snapshot": the market's breadth, from MarketData.xml. subscribe (subscription_id,
    /// streaming) answers at once and then every PUSH_INTERVAL_MS until cancelled: API
    /// type="market_snapshot" AS_OF (time_t, now) with a WINDOW NAME="session" (the percent of
    /// symbols up and down from the close, FCP; new highs and lows: position in range RD at 100 and
    /// at 0) and a WINDOW NAME="last15m" (the percent up and down in 15 minutes, PUp15). The data
    /// holds nothing for the last 5 minutes, so that window is not sent. heartbeat
    /// (subscription_id) answers API type="market_snapshot_heartbeat" ACTIVE 1 while that
    /// subscription is open, else 0.
    /// </summary>
    public class MarketSnapshotHandler : ICommandHandler
    {
        public const int PUSH_INTERVAL_MS = 5000;

        private readonly MarketData _market;
        private readonly Dictionary<string, Request> _subscriptions = new Dictionary<string, Request>();

        public MarketSnapshotHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "market_snapshot"; }
        }

        public void Handle(Request request)
        {
            string id = request.Get("subscription_id");
            if (request.Get("subcommand") == "heartbeat")
            {
                Request subscription;
                bool active;
                lock (_subscriptions)
                    active = _subscriptions.TryGetValue(id, out subscription) && !subscription.IsCancelled;
                XmlDocument answer = Request.NewApi();
                answer.DocumentElement.SetAttribute("type", "market_snapshot_heartbeat");
                answer.DocumentElement.SetAttribute("ACTIVE", active ? "1" : "0");
                request.Reply(answer);
                return;
            }
            if (request.Get("subcommand") != "subscribe")
            {
                request.ReplyError("unknown subcommand: " + request.Get("subcommand"));
                return;
            }
            lock (_subscriptions)
                _subscriptions[id] = request;
            request.Reply(Snapshot());
            Thread stream = new Thread(() =>
            {
                while (!request.IsCancelled)
                {
                    Thread.Sleep(PUSH_INTERVAL_MS);
                    try
                    {
                        if (!request.IsCancelled)
                            request.Reply(Snapshot());
                    }
                    catch (Exception ex)
                    {
                        // The data folder went away (the server is stopping): the stream ends.
                        Console.Error.WriteLine("DataServer: market_snapshot stopped: " + ex.Message);
                        break;
                    }
                }
                lock (_subscriptions)
                {
                    Request current;
                    if (_subscriptions.TryGetValue(id, out current) && current == request)
                        _subscriptions.Remove(id);
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        private XmlDocument Snapshot()
        {
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "market_snapshot");
            document.DocumentElement.SetAttribute("AS_OF", TopListHandler.Now());
            List<Dictionary<string, string>> symbols = _market.Symbols;
            document.DocumentElement.AppendChild(Window(document, "session", symbols, "FCP", true));
            document.DocumentElement.AppendChild(Window(document, "last15m", symbols, "PUp15", false));
            return document;
        }

        private static XmlElement Window(XmlDocument document, string name, List<Dictionary<string, string>> symbols, string change, bool highsAndLows)
        {
            XmlElement window = document.CreateElement("WINDOW");
            window.SetAttribute("NAME", name);
            List<double> changes = symbols.Select(s => MarketData.Number(s, change)).Where(v => v != null).Select(v => v.Value).ToList();
            double count = Math.Max(1, changes.Count);
            window.SetAttribute("BULLISH_PERCENT", Text(100 * changes.Count(v => v > 0) / count));
            window.SetAttribute("BEARISH_PERCENT", Text(100 * changes.Count(v => v < 0) / count));
            if (highsAndLows)
            {
                window.SetAttribute("NEW_HIGHS", symbols.Count(s => MarketData.Number(s, "RD") >= 100).ToString(CultureInfo.InvariantCulture));
                window.SetAttribute("NEW_LOWS", symbols.Count(s => MarketData.Number(s, "RD") <= 0).ToString(CultureInfo.InvariantCulture));
            }
            return window;
        }

        private static string Text(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
