/*
 * Keeps each user's price alerts in memory only, under one lock, keyed by the session's user name,
 * with ids from a single counter shared by all users. add, delete and list change or read that
 * list and reply with a copy of it, which Answer turns into XML. listen starts a background thread
 * that runs until the request is cancelled or a check throws. Each pass checks the user's waiting
 * alerts against MarketData prices for the current time. It marks the crossed ones triggered and
 * replies with only those. delete compares ids as invariant-culture text, so an id that matches
 * nothing still gets the unchanged list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "limit_alert_command": the users' price alerts, kept while the stand-in runs. Subcommands:
    /// "add" (symbol, price, long "1" or "0", strategy), "delete" (id) and "list", each answered
    /// with the user's alerts (subtype "list"); "listen" (streaming): every STREAMING_INTERVAL_MS
    /// the waiting alerts are checked against MarketData.PriceAt, and those whose price was
    /// crossed (a long alert: the price rose to it or above; a short one: fell to it or below) are
    /// marked TRIGGERED with the time and price and sent (subtype "alert"). Replies are
    /// API type="limit_alert" with a LIMIT_ALERT element an alert (id, symbol, price, long,
    /// status, triggered as time_t, current_price, strategy). A symbol the market file does not
    /// hold gets an error reply.
    /// </summary>
    public class LimitAlertsHandler : ICommandHandler
    {
        private class Alert
        {
            public int Id;
            public string Symbol;
            public double Price;
            public bool IsLong;
            public string Strategy;
            public bool Triggered;
            public long TriggeredAt;
            public double CurrentPrice;
        }

        private readonly MarketData _market;
        private readonly object _lock = new object();
        private readonly Dictionary<string, List<Alert>> _alerts = new Dictionary<string, List<Alert>>();
        private int _nextId = 1;

        public LimitAlertsHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "limit_alert_command"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName ?? "";
            switch (request.Get("subcommand"))
            {
                case "add":
                    string symbol = request.Get("symbol").Trim().ToUpperInvariant();
                    double price;
                    if (_market.Find(symbol) == null)
                    {
                        request.ReplyError("unknown symbol: " + symbol);
                        return;
                    }
                    if (!double.TryParse(request.Get("price"), NumberStyles.Float, CultureInfo.InvariantCulture, out price))
                    {
                        request.ReplyError("bad price");
                        return;
                    }
                    lock (_lock)
                    {
                        UserAlerts(user).Add(new Alert
                        {
                            Id = _nextId++,
                            Symbol = symbol,
                            Price = price,
                            IsLong = request.Get("long", "1") == "1",
                            Strategy = request.Get("strategy"),
                        });
                    }
                    request.Reply(Answer("list", UserAlertsCopy(user)));
                    break;
                case "delete":
                    lock (_lock)
                    {
                        UserAlerts(user).RemoveAll(alert => alert.Id.ToString(CultureInfo.InvariantCulture) == request.Get("id"));
                    }
                    request.Reply(Answer("list", UserAlertsCopy(user)));
                    break;
                case "list":
                    request.Reply(Answer("list", UserAlertsCopy(user)));
                    break;
                case "listen":
                    Listen(request, user);
                    break;
                default:
                    request.ReplyError("unknown subcommand");
                    break;
            }
        }

        private void Listen(Request request, string user)
        {
            Thread stream = new Thread(() =>
            {
                while (!request.IsCancelled)
                {
                    try
                    {
                        List<Alert> fired = new List<Alert>();
                        DateTime now = DateTime.UtcNow;
                        lock (_lock)
                        {
                            foreach (Alert alert in UserAlerts(user).Where(a => !a.Triggered))
                            {
                                double? price = _market.PriceAt(alert.Symbol, now);
                                if (price == null || (alert.IsLong ? price < alert.Price : price > alert.Price))
                                    continue;
                                alert.Triggered = true;
                                alert.TriggeredAt = long.Parse(TopListHandler.Now(), CultureInfo.InvariantCulture);
                                alert.CurrentPrice = price.Value;
                                fired.Add(alert);
                            }
                        }
                        if (fired.Count > 0)
                            request.Reply(Answer("alert", fired));
                        Thread.Sleep(TopListHandler.STREAMING_INTERVAL_MS);
                    }
                    catch (Exception ex)
                    {
                        // The data folder went away (the server is stopping): the stream ends.
                        Console.Error.WriteLine("DataServer: limit alerts stopped: " + ex.Message);
                        break;
                    }
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        private List<Alert> UserAlerts(string user)
        {
            List<Alert> alerts;
            if (!_alerts.TryGetValue(user, out alerts))
            {
                alerts = new List<Alert>();
                _alerts[user] = alerts;
            }
            return alerts;
        }

        private List<Alert> UserAlertsCopy(string user)
        {
            lock (_lock)
            {
                return new List<Alert>(UserAlerts(user));
            }
        }

        private XmlDocument Answer(string subtype, IEnumerable<Alert> alerts)
        {
            XmlDocument answer = Request.NewApi();
            answer.DocumentElement.SetAttribute("type", "limit_alert");
            answer.DocumentElement.SetAttribute("subtype", subtype);
            lock (_lock)
            {
                foreach (Alert alert in alerts)
                {
                    XmlElement row = answer.CreateElement("LIMIT_ALERT");
                    row.SetAttribute("id", alert.Id.ToString(CultureInfo.InvariantCulture));
                    row.SetAttribute("symbol", alert.Symbol);
                    row.SetAttribute("price", alert.Price.ToString(CultureInfo.InvariantCulture));
                    row.SetAttribute("long", alert.IsLong ? "1" : "0");
                    row.SetAttribute("status", alert.Triggered ? "TRIGGERED" : "WORKING");
                    row.SetAttribute("strategy", alert.Strategy ?? "");
                    if (alert.Triggered)
                    {
                        row.SetAttribute("triggered", alert.TriggeredAt.ToString(CultureInfo.InvariantCulture));
                        row.SetAttribute("current_price", alert.CurrentPrice.ToString(CultureInfo.InvariantCulture));
                    }
                    answer.DocumentElement.AppendChild(row);
                }
            }
            return answer;
        }
    }
}
