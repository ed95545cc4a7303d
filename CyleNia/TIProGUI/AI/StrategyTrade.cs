using System;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace CyleNia.TIProGUI.AI
{
    /// <summary>
    /// One trade of an AI strategy, as the AI feed reports it: the entry, the stop, the last price
    /// and, once closed, the exit. The properties marked ColumnInfo are the columns of the strategy
    /// trades window (RowDataHelper.GetColumnInfoFromClass), keyed by property name. Profits are in
    /// dollars for Shares shares.
    /// </summary>
    public class StrategyTrade
    {
        [ColumnInfo(DisplayName = "Entry Time", SizeHint = "XX:XX:XX XX", Format = "t")]
        public DateTime EntryTime { get; set; }

        [ColumnInfo(DisplayName = "Strategy", SizeHint = "XXXXXXXXXXXXXXXXXXXX")]
        public string StrategyName { get; set; } = "";

        [ColumnInfo(DisplayName = "L/S", SizeHint = "Short", Format = "longshort")]
        public bool IsLong { get; set; }

        [ColumnInfo(DisplayName = "Symbol", SizeHint = "GOOGLXX")]
        public string Symbol { get; set; } = "";

        [ColumnInfo(DisplayName = "Shares", SizeHint = "XXXXXX", Format = "0")]
        public int Shares { get; set; }

        [ColumnInfo(DisplayName = "Entry Price", SizeHint = "XXXXX.XX", Format = "p")]
        public double EntryPrice { get; set; }

        [ColumnInfo(DisplayName = "Stop Price", SizeHint = "XXXXX.XX", Format = "p")]
        public double StopPrice { get; set; }

        [ColumnInfo(DisplayName = "Smart Stop", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? SmartStop { get; set; }

        [ColumnInfo(DisplayName = "Time Stop", SizeHint = "XX:XX:XX XX", Format = "t")]
        public DateTime? TimeStop { get; set; }

        [ColumnInfo(DisplayName = "Last Price", SizeHint = "XXXXX.XX", Format = "p")]
        public double LastPrice { get; set; }

        /// <summary>
        /// How far the price has moved in the trade's favour since the entry, per share.
        /// </summary>
        [ColumnInfo(DisplayName = "Change from Entry", SizeHint = "-XXX.XX", Format = "2")]
        public double ChangeFromEntry
        {
            get { return (LastPrice - EntryPrice) * (IsLong ? 1 : -1); }
        }

        [ColumnInfo(DisplayName = "Change from the Close", SizeHint = "-XXX.XX", Format = "2", DefaultVisible = false)]
        public double? ChangeFromTheClose { get; set; }

        [ColumnInfo(DisplayName = "Change from the Close %", SizeHint = "-XXX.XX", Format = "2", DefaultVisible = false)]
        public double? ChangeFromTheClosePercent { get; set; }

        /// <summary>
        /// The trade's profit from its entry to its exit, or to the last price while it is open.
        /// </summary>
        [ColumnInfo(DisplayName = "Profit", SizeHint = "-XXXXX.XX", Format = "2")]
        public double Profit
        {
            get { return ((ExitPrice ?? LastPrice) - EntryPrice) * (IsLong ? 1 : -1) * Shares; }
        }

        /// <summary>
        /// The profit when the trade is held to its stop or time stop rather than to an exit
        /// signal, as the feed reports it; null until the feed has.
        /// </summary>
        [ColumnInfo(DisplayName = "Full Risk Profit", SizeHint = "-XXXXX.XX", Format = "2")]
        public double? FullRiskProfit { get; set; }

        /// <summary>
        /// FullRiskProfit as a percentage of the money the entry took.
        /// </summary>
        [ColumnInfo(DisplayName = "Full Risk Profit %", SizeHint = "-XXX.XX", Format = "2")]
        public double? FullRiskProfitPercent
        {
            get
            {
                if (!FullRiskProfit.HasValue || EntryPrice <= 0 || Shares <= 0)
                    return null;
                return FullRiskProfit.Value / (EntryPrice * Shares) * 100;
            }
        }

        [ColumnInfo(DisplayName = "Max Profit", SizeHint = "-XXXXX.XX", Format = "2", DefaultVisible = false)]
        public double MaxProfit { get; set; }

        [ColumnInfo(DisplayName = "Max Profit Time", SizeHint = "XX:XX:XX XX", Format = "t", DefaultVisible = false)]
        public DateTime? MaxProfitTime { get; set; }

        [ColumnInfo(DisplayName = "Min Profit", SizeHint = "-XXXXX.XX", Format = "2", DefaultVisible = false)]
        public double MinProfit { get; set; }

        [ColumnInfo(DisplayName = "Min Profit Time", SizeHint = "XX:XX:XX XX", Format = "t", DefaultVisible = false)]
        public DateTime? MinProfitTime { get; set; }

        [ColumnInfo(DisplayName = "Profit Change 5 Minutes", SizeHint = "-XXXXX.XX", Format = "2", DefaultVisible = false)]
        public double? ProfitChange5 { get; set; }

        [ColumnInfo(DisplayName = "Profit Change 15 Minutes", SizeHint = "-XXXXX.XX", Format = "2", DefaultVisible = false)]
        public double? ProfitChange15 { get; set; }

        /// <summary>
        /// The full-risk profit minute by minute since the entry.
        /// </summary>
        [ColumnInfo(DisplayName = "Today's Performance", SizeHint = "XXXXXXXXXXXXXXX", Format = "thermograph", DefaultVisible = false)]
        public Thermograph TodayPerformanceFullRisk { get; set; }

        /// <summary>
        /// When the trade closed; null while it is open.
        /// </summary>
        [ColumnInfo(DisplayName = "Exit Time", SizeHint = "XX:XX:XX XX", Format = "t")]
        public DateTime? ExitTime { get; set; }

        [ColumnInfo(DisplayName = "Exit Price", SizeHint = "XXXXX.XX", Format = "p")]
        public double? ExitPrice { get; set; }

        [ColumnInfo(DisplayName = "Exit Reason", SizeHint = "XXXXXXXXXXXX")]
        public string ExitReason { get; set; } = "";

        [ColumnInfo(DisplayName = "Segment", SizeHint = "XXXXXXXX", DefaultVisible = false)]
        public string SegmentName { get; set; } = "";

        [ColumnInfo(DisplayName = "ID", SizeHint = "XXXXXXXXXX", DefaultVisible = false)]
        public string ID { get; set; } = "";

        /// <summary>
        /// The code of the segment whose strategy made the trade.
        /// </summary>
        public string SegmentCode { get; set; } = "";

        /// <summary>
        /// True while the feed marks the trade as just entered.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// True while the feed marks the trade as entered again after an earlier exit.
        /// </summary>
        public bool IsNewReenter { get; set; }

        /// <summary>
        /// The strategy that made the trade.
        /// </summary>
        public AIStrategy Strategy { get; set; }

        /// <summary>
        /// The trade as a grid row: its columns by property name, and the trade under "object".
        /// </summary>
        public RowData ToRowData()
        {
            return RowDataHelper.GetRowDataFromObject(this);
        }
    }
}
