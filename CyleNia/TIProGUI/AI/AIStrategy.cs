using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using LumenWorks.Framework.IO.Csv;

namespace CyleNia.TIProGUI.AI
{
    /// <summary>
    /// One strategy of an AI segment (AiUtils.GetStrategiesFromResponse) with today's trades, as
    /// the AI feed reports them. The properties marked ColumnInfo are the columns of the AI
    /// strategy window ("AI_FORM"); the figures are worked out from StrategyTrades each time the
    /// feed updates a trade.
    /// </summary>
    public class AIStrategy : IDisposable
    {
        [ColumnInfo(DisplayName = "Strategy", SizeHint = "XXXXXXXXXXXXXXXXXXXXXXXX")]
        public string Strategy { get; set; } = "";

        [ColumnInfo(DisplayName = "L/S", SizeHint = "Short", Format = "longshort")]
        public bool IsLong { get; set; }

        [ColumnInfo(DisplayName = "Trades Today", SizeHint = "XXXX", Format = "0")]
        public int TradesToday
        {
            get { return StrategyTrades.Count; }
        }

        /// <summary>
        /// The sum of the trades' profits to their exit signals (or the last price while open).
        /// </summary>
        [ColumnInfo(DisplayName = "Profit", SizeHint = "-XXXXX.XX", Format = "2")]
        public double Profit
        {
            get { return StrategyTrades.ToList().Sum(t => t.Profit); }
        }

        /// <summary>
        /// The sum of the trades' full-risk profits (those not yet reported count as 0).
        /// </summary>
        [ColumnInfo(DisplayName = "Full Risk Profit", SizeHint = "-XXXXX.XX", Format = "2")]
        public double FullRiskProfit
        {
            get { return StrategyTrades.ToList().Sum(t => t.FullRiskProfit ?? 0); }
        }

        [ColumnInfo(DisplayName = "Open Profit", SizeHint = "-XXXXX.XX", Format = "2", DefaultVisible = false)]
        public double OpenProfit
        {
            get { return StrategyTrades.ToList().Where(t => t.ExitTime == null).Sum(t => t.Profit); }
        }

        [ColumnInfo(DisplayName = "Closed Profit", SizeHint = "-XXXXX.XX", Format = "2", DefaultVisible = false)]
        public double ClosedProfit
        {
            get { return StrategyTrades.ToList().Where(t => t.ExitTime != null).Sum(t => t.Profit); }
        }

        /// <summary>
        /// The full-risk profit minute by minute since the strategy's first entry today
        /// (ComputeTodayPerformance).
        /// </summary>
        [ColumnInfo(DisplayName = "Today's Performance", SizeHint = "XXXXXXXXXXXXXXX", Format = "thermograph")]
        public Thermograph TodayPerformanceFullRisk { get; private set; }

        [ColumnInfo(DisplayName = "Last Symbol", SizeHint = "GOOGLXX")]
        public string LastSymbol
        {
            get { return LastTrade?.Symbol ?? ""; }
        }

        [ColumnInfo(DisplayName = "Last Signal Time", SizeHint = "XX:XX:XX XX", Format = "t")]
        public DateTime? LastSignalTime
        {
            get { return LastTrade?.EntryTime; }
        }

        [ColumnInfo(DisplayName = "Last Signal Price", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? LastSignalPrice
        {
            get { return LastTrade?.EntryPrice; }
        }

        [ColumnInfo(DisplayName = "Last Stop Price", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? LastStopPrice
        {
            get { return LastTrade?.StopPrice; }
        }

        /// <summary>
        /// The price the last trade aims at: as far beyond the entry as the stop is before it.
        /// </summary>
        [ColumnInfo(DisplayName = "Last Target Price", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? LastTargetPrice
        {
            get
            {
                StrategyTrade last = LastTrade;
                if (null == last || last.StopPrice <= 0)
                    return null;
                return last.EntryPrice + (last.EntryPrice - last.StopPrice);
            }
        }

        [ColumnInfo(DisplayName = "Time Stop", SizeHint = "XX:XX:XX XX", Format = "t")]
        public DateTime? TimeStop
        {
            get { return LastTrade?.TimeStop; }
        }

        [ColumnInfo(DisplayName = "Trading Enabled", SizeHint = "XXX", DefaultVisible = false)]
        public bool TradingEnabled { get; set; }

        /// <summary>
        /// The alert configuration the strategy trades on.
        /// </summary>
        public string Config { get; set; } = "";

        /// <summary>
        /// The code of the strategy's segment.
        /// </summary>
        public string SegmentCode { get; set; } = "";

        /// <summary>
        /// Today's trades, oldest entry first.
        /// </summary>
        public List<StrategyTrade> StrategyTrades { get; } = new List<StrategyTrade>();

        /// <summary>
        /// When the feed last updated the strategy.
        /// </summary>
        public DateTime DataLastUpdated { get; set; }

        /// <summary>
        /// True once the strategy's configuration is known; the server sends it with the strategy.
        /// </summary>
        public bool CloudLinkLoaded { get; set; } = true;

        /// <summary>
        /// True once today's earlier trades are in; the feed's first update carries all of them.
        /// </summary>
        public bool HistoryComplete { get; set; } = true;

        /// <summary>
        /// A trade that the feed reported for the first time.
        /// </summary>
        public event Action<StrategyTrade, AIStrategy> onNewStrategyTradeReceived;

        /// <summary>
        /// Raised when HistoryComplete turns true.
        /// </summary>
        public event Action<AIStrategy> HistoryCompleted;

        /// <summary>
        /// Raised when CloudLinkLoaded turns true.
        /// </summary>
        public event Action<AIStrategy> onCloudLinkLoaded;

        private StrategyTrade LastTrade
        {
            get { return StrategyTrades.ToList().OrderBy(t => t.EntryTime).LastOrDefault(); }
        }

        /// <summary>
        /// Applies the feed's latest values for the trade (its CSV record as rowData) and adds the
        /// trade to StrategyTrades if it is not there yet, raising onNewStrategyTradeReceived.
        /// </summary>
        public void RefreshStrategyTrade(StrategyTrade trade, RowData rowData, CsvReader csvReader)
        {
            AiUtils.ApplyLiveValues(trade, rowData, csvReader);
            bool added = false;
            lock (StrategyTrades)
            {
                if (!StrategyTrades.Contains(trade))
                {
                    StrategyTrades.Add(trade);
                    added = true;
                }
            }
            DataLastUpdated = ServerFormats.Now;
            if (added)
                onNewStrategyTradeReceived?.Invoke(trade, this);
        }

        /// <summary>
        /// Sums the trades' minute-by-minute full-risk profits into TodayPerformanceFullRisk,
        /// minute 0 being the strategy's first entry. A trade adds nothing before its entry and
        /// holds its last value after its record ends.
        /// </summary>
        public void ComputeTodayPerformance()
        {
            List<StrategyTrade> trades = StrategyTrades.ToList().Where(t => t.TodayPerformanceFullRisk != null
                && t.TodayPerformanceFullRisk.Values.Count > 0).ToList();
            if (trades.Count == 0)
            {
                TodayPerformanceFullRisk = null;
                return;
            }
            DateTime first = StrategyTrades.ToList().Min(t => t.EntryTime);
            int length = trades.Max(t => (int)(t.EntryTime - first).TotalMinutes + t.TodayPerformanceFullRisk.Values.Count);
            Thermograph sum = new Thermograph();
            for (int minute = 0; minute < length; minute++)
            {
                double total = 0;
                foreach (StrategyTrade trade in trades)
                {
                    int index = minute - (int)(trade.EntryTime - first).TotalMinutes;
                    List<double> values = trade.TodayPerformanceFullRisk.Values;
                    if (index >= 0)
                        total += values[Math.Min(index, values.Count - 1)];
                }
                sum.Values.Add(total);
            }
            sum.Max = Math.Max(sum.Values.Max(), 1);
            sum.Min = Math.Min(sum.Values.Min(), -1);
            sum.LastValueApplied = ServerFormats.Now;
            TodayPerformanceFullRisk = sum;
        }

        /// <summary>
        /// The strategy as a row of the AI strategy window, with the strategy under "object".
        /// </summary>
        public RowData ToRowData()
        {
            return RowDataHelper.GetRowDataFromObject(this);
        }

        /// <summary>
        /// Drops the trades and the listeners.
        /// </summary>
        public void Dispose()
        {
            lock (StrategyTrades)
                StrategyTrades.Clear();
            onNewStrategyTradeReceived = null;
            HistoryCompleted = null;
            onCloudLinkLoaded = null;
        }

        public override string ToString()
        {
            return Strategy;
        }
    }
}
