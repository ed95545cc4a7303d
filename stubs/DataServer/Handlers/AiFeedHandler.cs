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
    /// "ai_feed_command": the AI strategies' trades, a paid service ("ai"): a user not granted it
    /// gets an error reply. The strategies are those of AiFeed.xml; a strategy enters a trade at
    /// the symbol's price (MarketData.PriceAt) when the symbol starts to meet its alert type's
    /// condition, with a stop STOP_PERCENT away and a time stop, and leaves at the stop, or at the
    /// last price when the time stop passes. The trades live as long as the server runs.
    /// Subcommands:
    /// ai_segments (API type="ai_segments", SEGMENT CODE NAME);
    /// ai_strategies with segment (API type="ai_strategies", STRATEGY NAME IS_LONG CONFIG, in the
    /// numbering the trade IDs use);
    /// ai_subscribe with segment, streaming: every STREAMING_INTERVAL_MS the segment's trades as
    /// CSV (API type="ai_update" segment epoch window_id historic, historic="1" when a trade closed
    /// since the last answer; NEW=1 marks a trade this subscription has not sent before);
    /// ai_trade_history with from, to (yyyy-MM-dd, to not included), segment ("all" for every
    /// one), min_profit and max_profit (per share, optional): API type="ai_history" count, CSV;
    /// ai_trade_history_oldest: API oldest_trade (yyyy-MM-dd).
    /// </summary>
    public class AiFeedHandler : ICommandHandler
    {
        private const int STREAMING_INTERVAL_MS = 1000;

        private const string CSV_HEADER = "ID2,SYMBOL,TIME,PRICE,IS_LONG,STOP_PRICE,TIME_STOP,LAST,NEW,EXIT_TIME,EXIT_PRICE,EXIT_REASON,"
            + "FULL_RISK_PROFIT,MAX_PROFIT,MAX_PROFIT_TIME,MIN_PROFIT,MIN_PROFIT_TIME,PROFIT_CHANGE_5,PROFIT_CHANGE_15,"
            + "PROFIT_HISTORY_FULLRISK,STRATEGY_NAME,SEGMENT,SEGMENT_NAME";

        private class Strategy
        {
            public string SegmentCode;
            public string SegmentName;
            public int Index;
            public string Name;
            public string Alert;
            public bool IsLong;
            public double StopPercent;
            public int TimeStopMinutes;
            public string Config;
        }

        private class Trade
        {
            public Strategy Strategy;
            public string Id;
            public string Symbol;
            public DateTime EntryTime;
            public double EntryPrice;
            public double StopPrice;
            public DateTime TimeStop;
            public double Last;
            public DateTime? ExitTime;
            public double? ExitPrice;
            public string ExitReason = "";
            public double MaxProfit;
            public DateTime MaxProfitTime;
            public double MinProfit;
            public DateTime MinProfitTime;
            /// <summary>The per-share profit at the end of each minute since the entry.</summary>
            public List<double> History = new List<double>();

            public double Profit
            {
                get { return ((ExitPrice ?? Last) - EntryPrice) * (Strategy.IsLong ? 1 : -1); }
            }
        }

        private readonly ServerData _data;
        private readonly MarketData _market;
        private readonly object _lock = new object();
        private readonly List<Trade> _trades = new List<Trade>();
        private readonly HashSet<string> _meeting = new HashSet<string>();
        private List<Strategy> _strategies;
        private int _serial;
        private DateTime _lastAdvance = DateTime.MinValue;

        public AiFeedHandler(ServerData data)
        {
            _data = data;
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "ai_feed_command"; }
        }

        public void Handle(Request request)
        {
            if (!_data.IsGranted(request.Session.UserName, "ai"))
            {
                request.ReplyError("not authorized: ai");
                return;
            }
            switch (request.Get("subcommand"))
            {
                case "ai_segments":
                    request.Reply(Segments());
                    break;
                case "ai_strategies":
                    request.Reply(Strategies(request.Get("segment"), request.Get("window_id")));
                    break;
                case "ai_subscribe":
                    Subscribe(request);
                    break;
                case "ai_trade_history":
                    request.Reply(History(request));
                    break;
                case "ai_trade_history_oldest":
                    XmlDocument oldest = Request.NewApi();
                    DateTime first;
                    lock (_lock)
                        first = _trades.Count == 0 ? DateTime.Now : _trades.Min(t => t.EntryTime).ToLocalTime();
                    oldest.DocumentElement.SetAttribute("oldest_trade", first.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    request.Reply(oldest);
                    break;
                default:
                    request.ReplyError("unknown subcommand");
                    break;
            }
        }

        private List<Strategy> LoadStrategies()
        {
            if (null == _strategies)
            {
                _strategies = new List<Strategy>();
                XmlDocument document = new XmlDocument();
                document.Load(_data.FilePath("AiFeed.xml"));
                foreach (XmlElement segment in document.DocumentElement.SelectNodes("SEGMENT"))
                {
                    int index = 0;
                    foreach (XmlElement strategy in segment.SelectNodes("STRATEGY"))
                    {
                        _strategies.Add(new Strategy
                        {
                            SegmentCode = segment.GetAttribute("CODE"),
                            SegmentName = segment.GetAttribute("NAME"),
                            Index = index++,
                            Name = strategy.GetAttribute("NAME"),
                            Alert = strategy.GetAttribute("ALERT"),
                            IsLong = strategy.GetAttribute("IS_LONG") != "0",
                            StopPercent = double.Parse(strategy.GetAttribute("STOP_PERCENT"), CultureInfo.InvariantCulture),
                            TimeStopMinutes = int.Parse(strategy.GetAttribute("TIME_STOP_MINUTES"), CultureInfo.InvariantCulture),
                            Config = strategy.GetAttribute("CONFIG"),
                        });
                    }
                }
            }
            return _strategies;
        }

        private XmlDocument Segments()
        {
            XmlDocument answer = Request.NewApi();
            answer.DocumentElement.SetAttribute("type", "ai_segments");
            lock (_lock)
            {
                foreach (Strategy strategy in LoadStrategies().GroupBy(s => s.SegmentCode).Select(g => g.First()))
                {
                    XmlElement segment = answer.CreateElement("SEGMENT");
                    segment.SetAttribute("CODE", strategy.SegmentCode);
                    segment.SetAttribute("NAME", strategy.SegmentName);
                    answer.DocumentElement.AppendChild(segment);
                }
            }
            return answer;
        }

        private XmlDocument Strategies(string segmentCode, string windowId)
        {
            XmlDocument answer = Request.NewApi();
            answer.DocumentElement.SetAttribute("type", "ai_strategies");
            answer.DocumentElement.SetAttribute("segment", segmentCode);
            answer.DocumentElement.SetAttribute("window_id", windowId);
            lock (_lock)
            {
                foreach (Strategy strategy in LoadStrategies().Where(s => s.SegmentCode == segmentCode))
                {
                    XmlElement node = answer.CreateElement("STRATEGY");
                    node.SetAttribute("NAME", strategy.Name);
                    node.SetAttribute("IS_LONG", strategy.IsLong ? "1" : "0");
                    node.SetAttribute("CONFIG", strategy.Config);
                    node.SetAttribute("TRADING_ENABLED", "0");
                    answer.DocumentElement.AppendChild(node);
                }
            }
            return answer;
        }

        private void Subscribe(Request request)
        {
            string segmentCode = request.Get("segment");
            string windowId = request.Get("window_id");
            HashSet<string> sent = new HashSet<string>();
            HashSet<string> closed = new HashSet<string>();
            Thread stream = new Thread(() =>
            {
                while (!request.IsCancelled)
                {
                    try
                    {
                        StringBuilder csv = new StringBuilder(CSV_HEADER).Append('\n');
                        bool historic = false;
                        lock (_lock)
                        {
                            Advance();
                            foreach (Trade trade in _trades.Where(t => t.Strategy.SegmentCode == segmentCode))
                            {
                                bool isNew = sent.Add(trade.Id);
                                if (trade.ExitTime.HasValue && closed.Add(trade.Id) && !isNew)
                                    historic = true;
                                AppendCsv(csv, trade, isNew);
                            }
                        }
                        XmlDocument answer = Request.NewApi();
                        answer.DocumentElement.SetAttribute("type", "ai_update");
                        answer.DocumentElement.SetAttribute("segment", segmentCode);
                        answer.DocumentElement.SetAttribute("epoch", "0");
                        answer.DocumentElement.SetAttribute("window_id", windowId);
                        answer.DocumentElement.SetAttribute("historic", historic ? "1" : "0");
                        answer.DocumentElement.InnerText = csv.ToString();
                        request.Reply(answer);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("ai_subscribe: " + e.Message);
                    }
                    Thread.Sleep(STREAMING_INTERVAL_MS);
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        private XmlDocument History(Request request)
        {
            DateTime from = DateTime.ParseExact(request.Get("from"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact(request.Get("to"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            string segmentCode = request.Get("segment", "all");
            double? minProfit = Number(request.Get("min_profit"));
            double? maxProfit = Number(request.Get("max_profit"));
            StringBuilder csv = new StringBuilder(CSV_HEADER).Append('\n');
            int count = 0;
            lock (_lock)
            {
                Advance();
                foreach (Trade trade in _trades)
                {
                    DateTime day = trade.EntryTime.ToLocalTime().Date;
                    if (day < from || day >= to || (segmentCode != "all" && trade.Strategy.SegmentCode != segmentCode))
                        continue;
                    if ((minProfit.HasValue && trade.Profit < minProfit.Value) || (maxProfit.HasValue && trade.Profit > maxProfit.Value))
                        continue;
                    AppendCsv(csv, trade, false);
                    count++;
                }
            }
            XmlDocument answer = Request.NewApi();
            answer.DocumentElement.SetAttribute("type", "ai_history");
            answer.DocumentElement.SetAttribute("count", count.ToString(CultureInfo.InvariantCulture));
            answer.DocumentElement.InnerText = csv.ToString();
            return answer;
        }

        private static double? Number(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        /// <summary>
        /// Moves the trades on to the market data of now, at most once a second: enters the trades
        /// of symbols that started to meet a strategy's condition, and updates and closes the open
        /// ones. Called under _lock.
        /// </summary>
        private void Advance()
        {
            DateTime now = DateTime.UtcNow;
            if ((now - _lastAdvance).TotalMilliseconds < STREAMING_INTERVAL_MS / 2)
                return;
            _lastAdvance = now;
            List<Dictionary<string, string>> symbols = _market.Symbols;
            List<MarketData.AlertType> alerts = _market.Alerts;
            foreach (Strategy strategy in LoadStrategies())
            {
                foreach (Dictionary<string, string> symbol in symbols)
                {
                    string key = strategy.SegmentCode + "\n" + strategy.Index + "\n" + symbol["D_Symbol"];
                    bool meets = alerts.Where(a => a.Type == strategy.Alert).Any(a =>
                    {
                        double? value = MarketData.Number(symbol, a.Code);
                        return value != null && (a.Min == null || value >= a.Min) && (a.Max == null || value <= a.Max);
                    });
                    double? price = _market.PriceAt(symbol["D_Symbol"], now);
                    if (!meets || null == price)
                    {
                        _meeting.Remove(key);
                        continue;
                    }
                    if (!_meeting.Add(key))
                        continue;
                    if (_trades.Any(t => t.Strategy == strategy && t.Symbol == symbol["D_Symbol"] && !t.ExitTime.HasValue))
                        continue;
                    double stopDistance = price.Value * strategy.StopPercent / 100;
                    _trades.Add(new Trade
                    {
                        Strategy = strategy,
                        Id = strategy.Index + "." + (++_serial),
                        Symbol = symbol["D_Symbol"],
                        EntryTime = now,
                        EntryPrice = price.Value,
                        StopPrice = Math.Round(strategy.IsLong ? price.Value - stopDistance : price.Value + stopDistance, 2),
                        TimeStop = now.AddMinutes(strategy.TimeStopMinutes),
                        Last = price.Value,
                        MaxProfitTime = now,
                        MinProfitTime = now,
                    });
                }
            }
            foreach (Trade trade in _trades.Where(t => !t.ExitTime.HasValue))
            {
                double? price = _market.PriceAt(trade.Symbol, now);
                if (null != price)
                    trade.Last = price.Value;
                bool stopped = trade.Strategy.IsLong ? trade.Last <= trade.StopPrice : trade.Last >= trade.StopPrice;
                if (stopped)
                {
                    trade.ExitTime = now;
                    trade.ExitPrice = trade.StopPrice;
                    trade.ExitReason = "Stop";
                }
                else if (now >= trade.TimeStop)
                {
                    trade.ExitTime = now;
                    trade.ExitPrice = trade.Last;
                    trade.ExitReason = "Time Stop";
                }
                double profit = trade.Profit;
                if (profit > trade.MaxProfit)
                {
                    trade.MaxProfit = profit;
                    trade.MaxProfitTime = now;
                }
                if (profit < trade.MinProfit)
                {
                    trade.MinProfit = profit;
                    trade.MinProfitTime = now;
                }
                int minutes = (int)(now - trade.EntryTime).TotalMinutes + 1;
                while (trade.History.Count < minutes)
                    trade.History.Add(profit);
                trade.History[trade.History.Count - 1] = profit;
            }
        }

        private static void AppendCsv(StringBuilder csv, Trade trade, bool isNew)
        {
            Func<double, string> n = v => v.ToString("0.####", CultureInfo.InvariantCulture);
            Func<DateTime?, string> t = d => d.HasValue ? TimeT(d.Value) : "";
            string[] fields =
            {
                trade.Id, trade.Symbol, TimeT(trade.EntryTime), n(trade.EntryPrice), trade.Strategy.IsLong ? "1" : "0",
                n(trade.StopPrice), TimeT(trade.TimeStop), n(trade.Last), isNew ? "1" : "0", t(trade.ExitTime),
                trade.ExitPrice.HasValue ? n(trade.ExitPrice.Value) : "", trade.ExitReason, n(trade.Profit),
                n(trade.MaxProfit), TimeT(trade.MaxProfitTime), n(trade.MinProfit), TimeT(trade.MinProfitTime),
                n(ChangeOver(trade, 5)), n(ChangeOver(trade, 15)), string.Join(";", trade.History.Select(n)),
                trade.Strategy.Name, trade.Strategy.SegmentCode, trade.Strategy.SegmentName
            };
            csv.Append(string.Join(",", fields.Select(Quote))).Append('\n');
        }

        /// <summary>How much the per-share profit changed over the last minutes.</summary>
        private static double ChangeOver(Trade trade, int minutes)
        {
            if (trade.History.Count == 0)
                return 0;
            int start = Math.Max(0, trade.History.Count - 1 - minutes);
            return trade.History[trade.History.Count - 1] - trade.History[start];
        }

        private static string TimeT(DateTime utc)
        {
            return ((long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }

        private static string Quote(string field)
        {
            return field.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
