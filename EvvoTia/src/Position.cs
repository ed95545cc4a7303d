/*
 * Tracks one trading position, meaning an instrument in an account, and exposes its share count,
 * profit figures, stop, target and time-stop orders, and quote values as grid columns through
 * ColumnInfo attributes. Today's profit is worked out by a chain of methods: first from the fills
 * alone, then from broker-supplied baselines, then from a blended average price measured against
 * yesterday's close. Execution totals are cached and rebuilt when the execution count changes or
 * ExecutionsRepriced is called. Profit values are written into one-minute profit bars, which feed
 * the min/max tracking and the thermograph. Save and Restore carry the symbol, account, strategy
 * and bars through XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using System.Diagnostics;

namespace EvvoTia
{
    [DebuggerDisplay("Position: {Symbol} {SecurityType} {Shares} {Account}")]
    public class Position :IRowDataCapable, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by most setters and by MarkChanged. The RealizedProfit and UnrealizedProfit
        /// setters raise it only when the stored value changes; the others raise it on every
        /// assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #region Position update

        /// <summary>
        /// Read directly by PositionPlusMinus, Exposure, AbsExposure, IsLong, Downside and Upside.
        /// Writing the field instead of the Shares property skips CloseDate, MostRecentShares and
        /// the change event.
        /// </summary>
        decimal _shares;  // right now this is signed value; positive is long, negative is short

        /// <summary>
        /// Returns an empty string when there is no Instrument. GetHashCode relies on this value.
        /// </summary>
        [ColumnInfo(SizeHint = "XXXXX")]
        public string Symbol
        {
            get
            {
                if (Instrument == null)
                    return "";
                return Instrument.Symbol;
            }
        }

        /// <summary>
        /// A private auto-property serves as the backing store for EntryMethod.
        /// </summary>
        private string _entryMethod { get; set; }

        [ColumnInfo(DisplayName = "Entry Method", SizeHint = "XXXXXXXXXXX", DefaultVisible = false)]
        public string EntryMethod
        {
            get { return _entryMethod; }
            // Raises the change event on every assignment, even when the value is the same.
            set
            {
                _entryMethod = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(EntryMethod)));
                }
            }
        }

        [ColumnInfo(SizeHint = "Position", Format = "N1", DisplayName = "Position (shares)")]
        public decimal Shares
        {
            get { return _shares; }
            // Beyond storing the value, the setter keeps two pieces of history: a close timestamp
            // and the last non-zero size.
            set
            {
                var lastShares = _shares;
                _shares = value;

                // CloseDate is stamped only on a move from non-zero to zero. Setting zero again
                // while already flat keeps the first timestamp.
                if (lastShares != _shares && _shares == 0)
                {
                    CloseDate = ServerFormats.Now;
                }

                // MostRecentShares is not touched on zero. For example, going from 100 to 0 leaves
                // it at 100, so MostRecentIsLong still reports long after the close.
                if (_shares != 0)
                {
                    MostRecentShares = _shares;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(Shares)));
                }
            }
        }

#region Set Profits

        decimal _realizedProfit;
        decimal _unrealizedProfit;
        decimal _previousDayUnrealizedProfit;
        decimal _todayRealizedProfit;
        /// <summary>
        /// Null means no cost-basis figure has been assigned, and CostBasisProfit falls back to
        /// TotalProfit.
        /// </summary>
        decimal? _costBasisProfit;

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "profit", DisplayName = "Realized P&L")]
        public decimal RealizedProfit
        {
            get { return _realizedProfit; }
            // The value is stored before the bar update, so the TodayProfit written into the bars
            // already includes it.
            set
            {
                var lastRealizedProfit = _realizedProfit;
                _realizedProfit = value;

                if(PropertyChanged!=null && _realizedProfit != lastRealizedProfit)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(RealizedProfit)));
                }

                // A bar is written whenever yesterday's close is known, even if the value did not
                // change. What gets recorded is TodayProfit, not the realized figure.
                if ( (Instrument != null) && (Instrument.YesterdayClose>0) )
                {
                    AddProfitToBars(TodayProfit);
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "profit", DisplayName = "Unrealized P&L")]
        public decimal? UnrealizedProfit
        {
            // Reads as null whenever the position is flat, even though the stored field keeps its
            // last value for when shares return.
            get {
                if (Shares == 0)
                    return null;
                else
                    return _unrealizedProfit;
            }
            set
            {
                // The old value is captured so the change event fires only on a real change. A
                // null assignment therefore never raises it.
                var lastUnrealizedProfitValue = _unrealizedProfit;
                if (value == null)
                {
                    //do nothing, hold last close value
                }
                else
                {
                    _unrealizedProfit = value.Value;
                }

                // The bar is written before the change event, so listeners see the bar already
                // updated.
                if ((Instrument != null) && (Instrument.YesterdayClose > 0))
                {
                    AddProfitToBars(TodayProfit);
                }

                if (PropertyChanged != null && _unrealizedProfit != lastUnrealizedProfitValue)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(UnrealizedProfit)));
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "profit", DisplayName = "Previous Day Unrealized P&L", DefaultVisible = false)]
        public decimal PreviousDayUnrealizedProfit
        {
            get
            {
                return _previousDayUnrealizedProfit;
            }
            // Always raises the event. This value is the baseline that TodayProfit subtracts in
            // its broker-supplied path.
            set
            {
                _previousDayUnrealizedProfit = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PreviousDayUnrealizedProfit)));
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "profit", DisplayName = "Today Realized P&L", DefaultVisible = false)]
        public decimal TodayRealizedProfit
        {
            get
            {
                return _todayRealizedProfit;
            }
            // Always raises the event. Used only by the broker-supplied path of TodayProfit and by
            // the bar snapshots.
            set
            {
                _todayRealizedProfit = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TodayRealizedProfit)));
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "profit", DisplayName = "Cost Basis P&L", DefaultVisible = false)]
        [Browsable(false)]
        public decimal CostBasisProfit
        {
            // The setter takes a plain decimal, so once a value has been assigned the getter never
            // falls back to TotalProfit again. The setter raises no change event.
            get
            {
                if (_costBasisProfit == null)
                    return TotalProfit;
                else
                    return _costBasisProfit.GetValueOrDefault();
            }
            set
            {
                _costBasisProfit = value;
            }
        }

        /// <summary>
        /// Created on demand by UpdateThermographValues when it is still null.
        /// </summary>
        [ColumnInfo(SizeHint = "XXXXXXXXXXXXXXXXX", Format = "thermograph", DisplayName = "Performance" )]
        public Thermograph ProfitThermoGraph { get; set; }

        [ColumnInfo(DisplayName = "Total P&L", SizeHint = "XXXXX.XX", Format = "profit", DefaultVisible = false)]
        public decimal TotalProfit
        {
            get
            {
                // While a position is open the realized value is added to the unrealized value, so a
                // partial close's profit stays in the total; when flat the realized value alone is
                // returned.
                var realized = RealizedProfit; // is some cashflow that may not be included in unrealized profit
                var unrealized = UnrealizedProfit;

                // Example: realized 50 with 100 shares and unrealized -20 gives 30. Realized 50
                // while flat makes UnrealizedProfit null, so the result is 50.
                if (unrealized == null)
                {
                    return 0 + realized;
                }
                else
                {
                    return realized + unrealized.GetValueOrDefault();
                }
            }
        }

        [ColumnInfo(DisplayName = "Total % Profit", SizeHint = "XXXXX.XX", Format = "profitpercent")]
        public double TotalProfitPercent
        {
            // Measures profit against the account value less that profit, which is the value
            // before the profit. Example: account value 10,100 and profit 100 give 100 / 10,000 =
            // 1%. Returns 0 without an account or when the divisor is zero.
            get
            {
                if (Account == null)
                    return 0;
                var totalValue = (decimal)Account.AccountValue;
                var profit = TotalProfit;
                double retv = 0;
                if (totalValue - profit != 0)
                    retv = 100 * (double)(profit / (totalValue - profit));
                return retv;
            }
        }

        /// <summary>
        /// True when the broker provides previous-day unrealized P&L but
        /// that value is zero on a position with non-zero shares and
        /// non-zero unrealized P&L, and the executions do not show that
        /// the position was built today.
        /// </summary>
        [Browsable(false)]
        public bool PreviousDayBaselineMissing
        {
            get
            {
                // Each early return means the baseline is not flagged. Any exception from the
                // broker query counts as not missing.
                if (Broker == null) return false;
                try
                {
                    if (!Broker.ProvidesPreviousDayUnrealizedProfit()) return false;
                }
                catch (Exception) { return false; }
                if (Shares == 0) return false;
                // Reads the fields directly. The getter of UnrealizedProfit would turn null on
                // flat positions, but the Shares check above already rules those out.
                if (_previousDayUnrealizedProfit != 0) return false;
                if (_unrealizedProfit == 0) return false;

                if (Executions.Count == 0)
                {
                    // No executions to show that the zero baseline is correct.
                    return true;
                }
                // The net comes from every listed execution, not only today's. Example: 100 shares
                // held with no net fills gives 0, so the baseline counts as missing. A net 100
                // bought gives a non-zero result, so the zero baseline is kept.
                try
                {
                    // No net shares traded today: the shares were carried over,
                    // so a zero baseline is missing.
                    return GetNetSharesTradedToday() == 0;
                }
                catch (Exception) { return false; }
            }
        }

        [ColumnInfo(DisplayName = "Today P&L", SizeHint = "XXXXX.XX", Format = "profit")]
        public decimal TodayProfit
        {
            // Three methods are tried in order: fills alone, the broker baseline, then the
            // average-price fallback. The first one that applies returns.
            get
            {
                decimal fillProfit;
                // Preferred whenever the fills fully explain the current shares and are all from
                // today.
                if (TryTodayProfitFromFills(out fillProfit))
                    return fillProfit;

                if (Broker == null)
                    return 0;

                try
                {
                    // Example: today realized 40, unrealized 150 and previous-day unrealized 100
                    // give 40 + 150 - 100 = 90. Unrealized counts as 0 when flat.
                    if (Broker.ProvidesPreviousDayUnrealizedProfit()
                        && !PreviousDayBaselineMissing)
                    {
                        return TodayRealizedProfit + (UnrealizedProfit ?? 0) - PreviousDayUnrealizedProfit;
                    }
                }
                catch (Exception ex)
                {
                    // A failing broker query is logged, and the average-price fallback below is
                    // then used.
                    CyleNia.Logging.TILogger.Error(ex.Message, ex, "Position", "", null);
                }

                if ((Instrument==null) || (Instrument.YesterdayClose == 0))
                {
                    //no profit if yesterdayClose data is not available
                    return 0;
                }
                else
                {
                    // The divisor of that average works out to Shares. Carried shares are valued
                    // at yesterday's close, so the average is 0 when flat.
                    decimal avgPrice = (decimal)GetTodayAveragePrice(); // this avg price only covers shares traded today
                    decimal profit = 0;
                    if (avgPrice > 0)
                    {
                        // Last is used when positive. Only when it is zero does yesterday's close
                        // take its place.
                        decimal last = Instrument.Last;
                        if ((Shares > 0) && (Instrument.Last > 0))
                        {
                            last = Instrument.Last;
                        }
                        else if ((Shares < 0) && (Instrument.Last > 0))
                        {
                            last = Instrument.Last;
                        }
                        else if ((last == 0) && (Instrument.YesterdayClose > 0))
                        {
                            last = Instrument.YesterdayClose;
                        }
                        // Example: average 10, last 10.50, 100 shares and commissions 2 give 0.50
                        // × 100 - 2 = 48.
                        profit = (last - avgPrice) * Shares - (decimal)GetCommissions();
                    }
                    else if (Shares == 0)
                    {
                        var netSharesTraded = GetNetSharesTradedToday();
                        if (netSharesTraded != 0)
                        {
                            // Example: flat after selling 100 carried shares at 11 with
                            // yesterday's close at 10. Net shares are -100 and net money is
                            // -1,100, so 10 × -100 + 1,100 = 100, less commissions.
                            profit = Instrument.YesterdayClose * netSharesTraded
                            - (decimal)GetNetMoneyTradedToday() - (decimal)GetCommissions();
                        }
                        else
                        {
                            // Example: bought 100 at 10 and sold 100 at 10.50. Net money is 1,000
                            // - 1,050 = -50, so profit is 50 less commissions.
                            profit = (decimal)(-GetNetMoneyTradedToday()) - (decimal)GetCommissions();
                        }
                    }

                    return profit;
                }
            }
        }

        // Computes today's profit directly from the executions:
        //   TodayProfit = Last * Shares - NetMoneyTradedToday - Commissions
        // Returns false (profit stays 0) when there is no instrument or no
        // execution, when the executions don't add up to the current shares,
        // when any fill has no price or is not from today, or when there is
        // an open position without a last price.
        internal bool TryTodayProfitFromFills(out decimal profit)
        {
            profit = 0;
            try
            {
                if (Instrument == null || Executions.Count == 0)
                    return false;

                // Requires that the listed executions sum exactly to the current shares and that
                // each fill is dated today with a positive price. The flag is read straight from
                // the cache, which GetNetSharesTradedToday has just refreshed.
                if (GetNetSharesTradedToday() != Shares || !_cachedFillsAllToday)
                    return false;

                // A flat position passes even without a last price, because Last × 0 is 0.
                if (Shares != 0 && Instrument.Last <= 0)
                    return false;

                // Example: buy 100 at 10, sell 40 at 11, 60 shares left, last 10.50, commissions
                // 2. That gives 630 - (1,000 - 440) - 2 = 68, which equals 40 realized plus 30
                // unrealized less 2.
                profit = Instrument.Last * Shares
                    - (decimal)GetNetMoneyTradedToday()
                    - (decimal)GetCommissions();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [ColumnInfo(DisplayName = "Today % Profit", SizeHint = "XXXXX.XX", Format = "profitpercent")]
        public double TodayProfitPercent
        {
            get
            {
                // Uses the same base as TotalProfitPercent: today's profit over the account value
                // without it.
                if (Account == null)
                    return 0;
                var totalValue = (decimal)Account.AccountValue;
                var profit = TodayProfit;
                double retv = 0;
                if (totalValue - profit != 0)
                    retv = 100 * (double)(profit / (totalValue - profit));
                return retv;
            }
        }

        [ColumnInfo(DisplayName = "Today P&L", SizeHint = "XXXXX.XX", Format = "profit")]
        [Browsable(false)]
        public decimal TodayProfitUsingLast
        {
            get
            {
                // Follows the average-price fallback of TodayProfit, but without commissions,
                // without the fills or broker paths, and without putting yesterday's close in
                // place of a zero last.
                if ((Instrument == null) || (Instrument.YesterdayClose == 0))
                {
                    //no profit if yesterdayClose data is not available
                    return 0;
                }
                else
                {
                    decimal avgPrice = (decimal)GetTodayAveragePrice(); // this avg price only include shares been traded today
                    decimal profit = 0;
                    if (avgPrice > 0)
                    {
                        // Example: average 20, last 19 and -100 shares give (19 - 20) × -100 =
                        // 100.
                        profit = (Instrument.Last - avgPrice) * Shares;
                    }
                    else if (Shares == 0)
                    {
                        var netSharesTraded = GetNetSharesTradedToday();
                        if (netSharesTraded != 0)
                        {
                            profit = Instrument.YesterdayClose * netSharesTraded - (decimal)GetNetMoneyTradedToday();
                        }
                        else
                        {
                            // Example: net money of -50 from a round trip gives a profit of 50.
                            profit = (decimal)(-GetNetMoneyTradedToday());
                        }
                    }
                    return profit;
                }
            }
        }

        [ColumnInfo(DisplayName = "Today Avg Price", SizeHint = "XXXXX.XX", Format = "p")]
        [Browsable(false)]
        public double TodayAvgPrice
        {
            get
            {
                return GetTodayAveragePrice();
            }
        }

        [ColumnInfo(DisplayName = "Shares Traded", SizeHint = "XXXXXXX", Format = "N2")]
        public decimal SharesTraded { get; set; }

        [ColumnInfo(DisplayName = "Net Money Traded Today", SizeHint = "XXXXX.XX", Format = "2")]
        [Browsable(false)]
        public double NetMoneyTradedToday
        {
            get
            {
                return GetNetMoneyTradedToday();
            }
        }

        [ColumnInfo(DisplayName = "Today Shares Traded", SizeHint = "XXXXX.XX", Format = "0")]
        [Browsable(false)]
        public decimal TodaySharesTraded
        {
            get { return GetNetSharesTradedToday(); }
        }

        [ColumnInfo(SizeHint = "XX.XX",DisplayName = "+/- Pos", Format = "profit")]
        public decimal PositionPlusMinus
        {
            get
            {
                // Per-share gain in the direction of the position. Example: short with entry 20
                // and last 19 gives +1; long with entry 20 and last 19 gives -1. Returns 0 when
                // flat or when there is no price.
                if (_shares < 0 && Instrument != null && Instrument.Last > 0)
                {
                    return AverageCost - Instrument.Last;
                }
                else if (_shares > 0 && Instrument != null && Instrument.Last > 0)
                {
                    return Instrument.Last - AverageCost;
                }
                else
                {
                    return 0;
                }
            }

        }

        [ColumnInfo(SizeHint = "XXXX.XX%", DisplayName = "+/- Pos %", Format = "percent")]
        public double PositionPlusMinusPercent
        {
            get {
                // Example: a move of +1 on an entry of 20 gives 5 (percent). Returns 0 when there
                // is no positive entry price.
                if(AverageCost <= 0)
                {
                    return 0;
                }
                else
                {
                    return 100 * (double) (PositionPlusMinus / AverageCost);
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "Max P&L", Format = "profit", DefaultVisible = false)]
        public decimal MaxProfit { get; set; }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "Max P&L Time", Format = "t", DefaultVisible = false)]
        public DateTime? MaxProfitTime { get; set; }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "Min P&L", Format = "profit", DefaultVisible = false)]
        public decimal MinProfit { get; set; }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "Min P&L Time", Format = "t", DefaultVisible = false)]
        public DateTime? MinProfitTime { get; set; }

        /// <summary>
        /// Scans every profit bar's close and widens MaxProfit and MinProfit, recording the date of
        /// the bar that set each one. It never narrows them, so the values hold for as long as the
        /// object lives.
        /// </summary>
        private void UpdatePandLMinMax()
        {
            try
            {
                List<Bar> ProfitBarsCopy;

                // Only code that locks the same list is held off while the copy is taken.
                lock (ProfitBars)
                {
                    ProfitBarsCopy = new List<Bar>(ProfitBars.ToList());
                }

                // Nothing is scanned until the instrument has a positive last price and at least
                // one bar exists.
                if ((Instrument != null) && (Instrument.Last > 0)) // if instrument data is available
                {
                    if (ProfitBarsCopy.Count > 0) //if there is any ProfitBar recorded
                    {
                        foreach (var bar in ProfitBars.ToList())
                        {
                            if (bar != null)
                            {
                                decimal curP = (decimal)bar.Close;

                                if (curP > MaxProfit)
                                {
                                    MaxProfit = curP;
                                    MaxProfitTime = bar.Date;
                                }

                                if (curP < MinProfit)
                                {
                                    MinProfit = curP;
                                    MinProfitTime = bar.Date;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is swallowed, so the extremes may just not be updated on a failed
                // pass.
                string s = e.StackTrace;
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "$ Off Max P&L", Format = "profit", DefaultVisible = false)]
        public decimal DollarsOffPandLPeak
        {
            get
            {
                // Refreshes the extremes first so the peak includes every recorded bar.
                UpdatePandLMinMax();
                // Zero or negative. Example: peak 300 and today 250 give -50; today 350 gives 0.
                return Math.Min(TodayProfit - MaxProfit, 0);
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "$ Off Min P&L", Format = "profit", DefaultVisible = false)]
        public decimal DollarsOffPandLTrough
        {
            get
            {
                UpdatePandLMinMax();
                // Zero or positive. Example: trough -100 and today 20 give 120.
                return Math.Max(TodayProfit - MinProfit, 0);
            }

        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "nonexitstopped")]
        public decimal Last
        {
            get
            {
                // Last, Bid, Ask, YesterdayClose and Spread all report 0 when there is no
                // Instrument.
                if (Instrument == null)
                {
                    return 0;
                }
                else
                {
                    return Instrument.Last;
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public decimal Bid
        {
            get
            {
                if (Instrument == null)
                {
                    return 0;
                }
                else
                {
                    return Instrument.Bid;
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public decimal Ask
        {
            get
            {
                if (Instrument == null)
                {
                    return 0;
                }
                else
                {
                    return Instrument.Ask;
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "2", DefaultVisible = false, DisplayName = "Last Daily Close")]
        public decimal YesterdayClose
        {
            get
            {
                if (Instrument == null)
                {
                    return 0;
                }
                else
                {
                    return Instrument.YesterdayClose;
                }
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "2")]
        [Browsable(false)]

        public decimal Spread
        {
            get 
            {
                if (Instrument == null)
                {
                    return 0;
                }
                else
                {
                    return Instrument.Ask - Instrument.Bid;
                }
            }
        }
        #endregion

        #region Computational value only
        /// <summary>
        /// A value assigned here overrides the one read from the live stop-loss order until it is
        /// set back to null.
        /// </summary>
        decimal? _stopLossPrice;

        [ColumnInfo(DisplayName = "Stop Price", Format = "2", SizeHint = "XXXXX.XX")]
        public decimal? StopLossPrice
        {
            get
            {
                // The override wins whenever it is set. In that case MostRecentStopLossPrice is
                // not refreshed.
                if (_stopLossPrice != null)
                {
                    return _stopLossPrice;
                }

                // no stoploss order submitted
                if (StopLossOrder.Count == 0)
                {
                    return null;
                }

                // all previous stoploss order ended
                if (StopLossOrder.All(x => !x.IsLive))
                {
                    return null;
                }

                // continue to eval against current live stoploss order
                var live = StopLossOrder.ToList()
                    .Where(x => x.IsLive)
                    .First();

                decimal? price = live.StopPrice;

                // A side effect of reading the price. MostRecentStopLossPrice keeps the last live
                // stop after the orders end, and TradeZone relies on it.
                MostRecentStopLossPrice = price;
                return price;
            }

            set
            {
                _stopLossPrice = value;
            }
        }

        [Browsable(false)]
        public decimal? MostRecentStopLossPrice { get; set; }

        /// <summary>
        /// When set, this overrides the distance computed from the stop order.
        /// </summary>
        decimal? _stopLossDistance;


        [ColumnInfo(DisplayName = "Smart Stop", Format = "2", SizeHint = "XXXXX.XX")]
        public double? SmartStop
        { 
            get {
                if (Instrument == null)
                    return null;
                else
                    return Instrument.SmartStop; 
            } 
        }

        [ColumnInfo(DisplayName = "Stop Price Distance", Format = "2", SizeHint = "XXXXX.XX", DefaultVisible = false)]
        public decimal? StopLossDistance
        {
            get
            {
                if (_stopLossDistance != null)
                {
                    return _stopLossDistance;
                }

                // The computed distance needs at least one live stop-loss order, even if
                // StopLossPrice has been overridden. Without one the result is null.
                if (StopLossOrder.ToList().Where(x => x.IsLive).ToList().Count == 0)
                {
                    return null;
                }

                decimal? stop = StopLossPrice;
                decimal last;

                // A positive result means room before the stop. Short with stop 52 and last 50
                // gives 2; long with last 50 and stop 48 also gives 2. Flat gives null.
                if (Shares < 0) //short position
                {
                    last = Instrument.Last;
                    return stop == null ? (decimal?) null : stop - last;
                }
                else if(Shares > 0) //long position
                {
                    last = Instrument.Last;
                    return stop == null ? (decimal?)null : last - stop;
                }
                return null;
            }
            set
            {
                _stopLossDistance = value;
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "Downside", Format = "profit", DefaultVisible = false)]
        public decimal? Downside
        {
            get
            {
                // Dollar loss at the stop, given as a negative number. Example: 100 shares and a
                // distance of 2 give -200.
                return StopLossDistance != null ?
                    (-Math.Abs(_shares) * StopLossDistance) : (decimal?)null;
            }
        }

        [ColumnInfo(SizeHint = "XXXXX.XX", DisplayName = "Upside", Format = "profit", DefaultVisible = false)]
        public decimal? Upside
        {
            get
            {
                // Dollar gain at the target. Example: long 100 with target 55 and last 50 gives 5
                // × 100 = 500.
                return TargetPriceDistance != null ?
                    (Math.Abs(_shares) * TargetPriceDistance) : (decimal?)null;
            }
        }

        #endregion

        #endregion

        #region Selected from CyleNia Position
        /// <summary>
        /// The cache is keyed on Executions.Count, and -1 forces a rebuild. Edits that keep the
        /// count unchanged go unnoticed, which is why ExecutionsRepriced exists.
        /// </summary>
        private int _executionCacheVersion = -1;

        /// <summary>
        /// Invalidates the cached execution aggregates (net shares, net money,
        /// commissions). The next read of GetNetSharesTradedToday /
        /// GetNetMoneyTradedToday / GetCommissions will recompute. Callers
        /// that modify an existing TradeExecution's Shares or Price in place
        /// (rather than appending to the list) must invoke this so the cache
        /// stays coherent.
        /// </summary>
        public void ExecutionsRepriced()
        {
            _executionCacheVersion = -1;
        }

        /// <summary>
        /// Rebuilds every cached aggregate in one pass over all executions, whatever their dates.
        /// Buys add shares and money, sells subtract, and commissions are summed. Example: buy 100
        /// at 10 and sell 40 at 11 give net shares 60 and net money 1,000 - 440 = 560.
        /// </summary>
        private void EnsureExecutionCacheValid()
        {
            int version = Executions.Count;
            if (_executionCacheVersion == version)
                return;

            PositionsGrid.PosGridPerfLog.Log(this, "Performance Fix 6");
            PositionsGrid.PosGridPerfLog.Log(this, "EnsureExecutionCacheValid rebuilding for " + Symbol);

            // Buy and sell totals are kept apart and netted at the end. Money and commissions are
            // accumulated as doubles.
            decimal shares = 0;
            decimal sharesSold = 0;
            double money = 0;
            double moneySold = 0;
            double comm = 0;
            bool allFillsToday = true;
            // Iterate over a copy of the list.
            var snapshot = Executions.ToList();
            foreach (var execution in snapshot)
            {
                decimal executionShares = execution.Shares;
                double executionPrice = execution.Price;
                if (execution.IsBuy)
                {
                    shares += executionShares;
                    money += executionPrice * (double)executionShares;
                }
                else
                {
                    sharesSold += executionShares;
                    moneySold += executionPrice * (double)executionShares;
                }
                comm += execution.Commission;

                // All fills count as today's only if every execution has a
                // positive price and was filled today.
                if (executionPrice <= 0 || execution.FillTime.Date != DateTime.Today)
                    allFillsToday = false;
            }

            _cachedFillsAllToday = allFillsToday;
            _cachedNetSharesTraded = shares - sharesSold;
            _cachedNetMoneyTraded = money - moneySold;
            _cachedCommissions = comm;
            // The version is stored last, so an exception during the loop leaves the cache marked
            // invalid.
            _executionCacheVersion = version;
        }

        /// <summary>
        /// Rebuilds profit bars from price bars by walking backward in time. For each bar it
        /// computes profit from the working shares and average price, then undoes that minute's
        /// executions so that earlier bars see the state before those fills. Exceptions are
        /// swallowed.
        /// </summary>
        internal void AddHistoricalBars(List<Bar> bars)
        {
            try
            {
                var localBars = bars.ToList();

                decimal netSharesTradedToday = GetNetSharesTradedToday();
                double netMoneyTradedToday = GetNetMoneyTradedToday();
                // Shares the executions do not account for are treated as carried over and valued
                // at yesterday's close. Example: 150 held with a net of 50 from executions leaves
                // 100 carried.
                decimal nonTodaysShares = Shares - netSharesTradedToday;
                decimal nonTodaysShare_Money = nonTodaysShares * Instrument.YesterdayClose;

                // Reversing the list lets the loop go from the last bar to the first, which is the
                // order in which executions are undone below.
                localBars.Reverse();

                double commission = GetCommissions();
                decimal todayAvgPrice = (decimal)GetTodayAveragePrice();
                decimal workingShares = Shares;
                // Used as the carry-forward value. A flat bar with no average price takes the
                // profit of the bar processed just before it.
                decimal todaysProfit = TodayProfit;
                decimal previousProfit = 0;

                var executionsByTime = GetExecutionsByTime();

                //process bar close and therefore update profit calcluation
                foreach (var inBar in localBars)
                {
                    string timeString = inBar.Date.ToString(FILL_TIME_FORMAT);

                    //WORK ON PROFIT
                    if (Instrument == null || Instrument.YesterdayClose == 0)
                    {
                        previousProfit = 0;
                    }
                    else
                    {
                        if (todayAvgPrice > 0)
                        {
                            decimal last = (decimal)inBar.Close;
                            // A zero close falls back to yesterday's close.
                            if (last == 0)
                                last = YesterdayClose;
                            previousProfit = (last - todayAvgPrice) * workingShares - (decimal)commission;
                        }
                        else if (workingShares == 0)
                        {
                            previousProfit = todaysProfit;
                        }

                        // With the working shares flat, the first branch leaves only -commission.
                        // Adding it back records zero for that bar.
                        if (todayAvgPrice > 0 && workingShares == 0)
                            previousProfit += (decimal)commission;
                    }

                    todaysProfit = previousProfit;

                    //pull out the bar if exists
                    var batchBars = ProfitBars.ToList().Where(x => x.Date.ToString(FILL_TIME_FORMAT) == timeString).ToList();
                    Bar outBar;
                    if (batchBars.Count > 0)
                        outBar = batchBars[0];
                    else
                    {
                        // A new bar starts with all four prices equal. Inserting at the front
                        // while walking backward leaves the list in ascending time order.
                        outBar = new Bar(inBar.Date, (double)previousProfit, (double)previousProfit, (double)previousProfit, (double)previousProfit, 0);
                        ProfitBars.Insert(0, outBar);
                    }

                    // For an existing bar only the close is overwritten. Its high and low stay as
                    // they were.
                    outBar.Close = (double)previousProfit;

                    //apply executions
                    if (executionsByTime.ContainsKey(timeString))
                    {
                        foreach (TradeExecution exe in executionsByTime[timeString])
                        {
                            double tmone = (double)exe.Shares * exe.Price;
                            if (exe.IsBuy)
                            {
                                // Reverses what the cache did. Example: a buy of 100 at 10 in this
                                // minute takes 100 off the working shares and 1,000 off net money.
                                workingShares -= (decimal)exe.Shares;
                                netMoneyTradedToday -= tmone;
                                netSharesTradedToday -= exe.Shares;
                            }
                            else
                            {
                                workingShares += (decimal)exe.Shares;
                                netMoneyTradedToday += tmone;
                                netSharesTradedToday += exe.Shares;
                            }

                            // The denominator tracks the working shares, so the average becomes 0
                            // once the undone fills bring the position to flat.
                            if (netSharesTradedToday + nonTodaysShares == 0)
                                todayAvgPrice = 0;
                            else
                                todayAvgPrice = ((decimal)netMoneyTradedToday + nonTodaysShare_Money) / (netSharesTradedToday + nonTodaysShares);

                            // Removes the undone fills' commission so earlier bars do not carry
                            // it.
                            commission -= exe.Commission;
                        }
                    }

                    // Runs a full scan of the bars on every iteration, so the extremes include
                    // each newly written close.
                    UpdatePandLMinMax();
                }
            }
            catch (Exception e)
            {
                string s = e.StackTrace;
            }

        }

        /// <summary>
        /// Groups executions by fill minute. Inserting at index 0 reverses their order within each
        /// minute compared with the Executions list.
        /// </summary>
        Dictionary<string, List<TradeExecution>> GetExecutionsByTime()
        {
            Dictionary<string, List<TradeExecution>> retv = new Dictionary<string, List<TradeExecution>>();
            foreach (TradeExecution exe in Executions.ToList())
            {
                string timestring = exe.FillTime.ToString(FILL_TIME_FORMAT);
                if (!retv.ContainsKey(timestring))
                    retv.Add(timestring, new List<TradeExecution>());
                retv[timestring].Insert(0, exe);
            }
            return retv;
        }
        #endregion

        #region CyleNia Position

        /// <summary>
        /// Minute resolution shared by execution grouping and historical bar matching.
        /// AddProfitToBars uses the same pattern written out as a literal.
        /// </summary>
        private static readonly string FILL_TIME_FORMAT = "yyyy-MM-dd HH:mm";

        TradingStrategy _strategy;
        [Browsable(false)]
        public TradingStrategy Strategy
        {
            get { return _strategy; }
            // A null strategy leaves StrategyId unchanged. The event fires only for a non-null
            // strategy that does not equal the previous one.
            set
            {
                TradingStrategy oldStrategy = _strategy;
                _strategy = value;
                if (_strategy != null)
                    StrategyId = _strategy.Id;
                if (_strategy != null && PropertyChanged != null && !_strategy.Equals(oldStrategy))
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(Strategy)));
            }
        }

        [ColumnInfo(DisplayName = "Strategy Name", SizeHint = "Strategy NameXX")]
        public string StrategyName
        {
            get
            {
                // Rows flagged IS_AI_TRADE = "1" show the strategy and segment names from RowData.
                // Other rows use the attached strategy's name, or an empty string.
                if ((RowData != null) && (RowData.GetAsString("IS_AI_TRADE", "") == "1"))
                {
                    return RowData.GetAsString("StrategyName", "") + " - " + RowData.GetAsString("SegmentName", "");
                }
                else
                {
                    if(_strategy!=null)
                    {
                        return _strategy.Name;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        [ColumnInfo(DisplayName = "Signal Price", SizeHint = "Signal PriceXX", Format = "2")]
        public decimal? SignalPrice
        {
            get
            {
                // The default of -1 makes a missing or non-positive entry come back as null.
                if ((RowData != null) && (RowData.GetAsDouble("SignalPrice", -1) > 0))
                {
                    return (decimal)RowData.GetAsDouble("SignalPrice", -1);
                }
                else
                {
                    return null;
                }
            }
        }

        [Browsable(false)]
        public string StrategyId { get; set; } = "";

        [Browsable(false)]
        public RowData RowData { get; set; }

        [Browsable(false)]
        public Instrument Instrument { get; set; }

        [ColumnInfo(DisplayName = "Sec Type", SizeHint = "STK")]
        public string SecurityType
        {
            get
            {
                // Defaults to "STK" when there is no Instrument.
                string retv = "STK";
                if (Instrument != null)
                {
                    retv = Instrument.SecType;
                }
                return retv;
            }
        }

        public int ExitParentId { get; set; } = -1;

        [ColumnInfo(SizeHint = "XXXXX.XX", Format = "2")]
        [Browsable(false)]
        public decimal MarketValue { get; set; }

        [ColumnInfo(DisplayName = "Shares Bought", SizeHint = "XXXXXXX", Format = "N2", DefaultVisible = false)]
        public decimal SharesBought { get; set; }

        [ColumnInfo(DisplayName = "Shares Sold", SizeHint = "XXXXXXX", Format = "N2", DefaultVisible = false)]
        public decimal SharesSold { get; set; }


        [ColumnInfo(DisplayName = "Account", SizeHint = "AccountXX", DefaultVisible = false)]
        public Account Account { get; set; }

        [Browsable(false)]
        public IBroker Broker { get; set; }

        [Browsable(false)]
        public TradeOrder EntryOrder { get; set; }

        List<TradeOrder> _stopLossOrder = new List<TradeOrder>();
        [Browsable(false)]
        public List<TradeOrder> StopLossOrder
        {
            get
            {
                // Changing the list in place, as UpdateExitOrders does, raises no change event.
                // Only replacing the list does.
                return _stopLossOrder;
            }
            set
            {
                _stopLossOrder = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(StopLossOrder)));
            }
        }

        List<TradeOrder> _trailingStopOrder = new List<TradeOrder>();
        [Browsable(false)]
        public List<TradeOrder> TrailingStopOrder
        {
            get
            {
                return _trailingStopOrder;
            }
            set
            {
                _trailingStopOrder = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TrailingStopOrder)));
            }
        }

        [ColumnInfo(DisplayName = "Trailing Stop Price", SizeHint = "XXXXX.XX", Format = "2", DefaultVisible = false)]
        public decimal? TrailingStopPrice
        {
            get
            {
                // Takes the first order whether it is live or not. UpdateExitOrders does not prune
                // this list.
                return _trailingStopOrder.Count == 0 ? (decimal?)null : _trailingStopOrder.First().StopPrice;
            }
        }


        [Browsable(false)]
        public int TradeZone
        {
            // Returns 1 when price has moved past entry in the position's favor, -1 when it has
            // moved beyond the stop, and 0 otherwise. Example: long, entry 50, stop 48: last 51
            // gives 1, 47 gives -1, 49 gives 0. It uses the most recent side and stop, so it still
            // answers after the position closes.
            get
            {
                int retv = 0;
                if ((Instrument != null) && (Instrument.Last > 0))
                {
                    if (MostRecentStopLossPrice != null)
                    {
                        if (MostRecentStopLossPrice > 0)
                        {
                            if (MostRecentIsLong != null)
                            {
                                if (MostRecentIsLong == true)
                                {
                                    if (Instrument.Last > AverageCost)
                                    {
                                        retv = 1;
                                    }
                                    else if (Instrument.Last < MostRecentStopLossPrice)
                                    {
                                        retv = -1;
                                    }
                                    else
                                    {
                                        retv = 0;
                                    }
                                }
                                else
                                {
                                    if (Instrument.Last < AverageCost)
                                    {
                                        retv = 1;
                                    }
                                    else if (Instrument.Last > MostRecentStopLossPrice)
                                    {
                                        retv = -1;
                                    }
                                    else
                                    {
                                        retv = 0;
                                    }
                                }
                            }
                        }
                    }
                }

                return retv;
            }

        }

        List<TradeOrder> _targetOrder = new List<TradeOrder>();

        [Browsable(false)]
        public List<TradeOrder> TargetOrder
        {
            get { return _targetOrder; }
            set {
                _targetOrder = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TargetOrder)));
            }
        }

        [ColumnInfo(DisplayName = "Target Price", SizeHint = "XXXXX.XX", Format = "2", DefaultVisible = false)]
        public decimal? TargetPrice
        {
            get
            {
                // Takes the limit price of the first target order in the list.
                return _targetOrder.Count == 0 ? (decimal?)null : _targetOrder.First().LimitPrice;
            }
        }

        [ColumnInfo(DisplayName = "Target Price Distance", SizeHint = "XXXXX.XX", Format = "2", DefaultVisible = false)]
        public decimal? TargetPriceDistance
        {
            get
            {
                if (_targetOrder.Count == 0) {
                    return (decimal?)null;
                } else
                {
                    decimal last;

                    // A positive result means the target lies in the profitable direction.
                    // Example: short at last 50 with target 45 gives 5. Flat gives null.
                    if (Shares < 0) //short position
                    {
                        last = Instrument.Last;
                        return TargetPrice == null ? (decimal?)null : last - TargetPrice;
                    }
                    else if (Shares > 0) //long position
                    {
                        last = Instrument.Last;
                        return TargetPrice == null ? (decimal?)null : TargetPrice - last;
                    }
                    return null;
                }
            }
        }

        List<TradeOrder> _timeStopOrder = new List<TradeOrder>();

        [Browsable(false)]
        public List<TradeOrder> TimeStopOrder
        {
            get { return _timeStopOrder; }
            set
            {
                _timeStopOrder = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TimeStopOrder)));
            }
        }

        [ColumnInfo(Format = "relativetime", SizeHint = "xx seconds from now", DisplayName = "Time Stop")]
        public DateTime? TimeStop
        {
            // Takes the GoodAfterTime of the first time-stop order in the list.
            get { return _timeStopOrder.Count == 0? (DateTime?)null: _timeStopOrder.First().GoodAfterTime; }
        }


        [ColumnInfo(Format = "t", SizeHint = "XX:XX XX", DefaultVisible = false, DisplayName = "Entry Time")]
        public DateTime Created { get; set; } = ServerFormats.Now;

        double? _changeFromTheClose;
        [ColumnInfo(DisplayName = "Change from the Close $", Units = "$", Format = "2", SizeHint = "XXXXX.XX", MaxForColor = 1f, MinForColor = -1, MidForColor = 0)]
        public double? ChangeFromTheClose
        {
            // A plain stored value. The ColumnInfo limits set the color range only.
            get { return _changeFromTheClose; }
            set { _changeFromTheClose = value; }
        }

        double? _changeFromTheClosePercent;
        [ColumnInfo(DisplayName = "Change from the Close %", Units = "%", Format = "2", SizeHint = "XXXXX.XX", MaxForColor = 4, MinForColor = -4, MidForColor = 0)]
        public double? ChangeFromTheClosePercent
        {
            get { return _changeFromTheClosePercent; }
            set { _changeFromTheClosePercent = value; }
        }

        List<Bar> _profitBars = new List<Bar>();

        [Browsable(false)]
        public List<Bar> ProfitBars
        {
            get { return _profitBars; }
            // Replacing the list refreshes the extremes and the thermograph. Adding to the list,
            // as AddProfitToBars and Restore do, refreshes neither here.
            set
            {
                _profitBars = value;
                UpdatePandLMinMax();
                UpdateThermographValues();
            }
        }

        [Browsable(false)]
        public BindingList<TradeExecution> Executions { get; set; } = new BindingList<TradeExecution>();

        void UpdateThermographValues()
        {
            if (ProfitThermoGraph == null)
            {
                ProfitThermoGraph = new Thermograph();
            }

            // On an empty list, Max throws. The exception is caught, and the thermograph keeps its
            // previous values.
            try
            {
                var l = ProfitBars.ToList();

                double max = l.Max(x => x.Close);
                double min = l.Min(x => x.Close);

                // The range always spans at least -1 to 1, so small profits still draw around the
                // zero midpoint.
                ProfitThermoGraph.Max = Math.Max(max, 1);
                ProfitThermoGraph.Min = Math.Min(min, -1);

                ProfitThermoGraph.Mid = 0;
                ProfitThermoGraph.MidColor = Color.Black;

                ProfitThermoGraph.Values = l.Select(x => x.Close).ToList();
            }
            catch (Exception e)
            {
                string s = e.StackTrace;
            }
        }
        
        /// <summary>
        /// Blends the net executions with the carried shares valued at yesterday's close. Example:
        /// 150 shares, a net of 50 bought for 525, close 10: (525 + 1,000) / 150 ≈ 10.17. Returns 0
        /// when flat.
        /// </summary>
        public double GetTodayAveragePrice()
        {
            decimal netSharesTradedToday = GetNetSharesTradedToday();
            double netMoneyTradedToday = GetNetMoneyTradedToday();
            decimal nonTodaysShares = Shares - netSharesTradedToday;
            double nonTodaysShare_Money = (double)(nonTodaysShares * Instrument.YesterdayClose);
            if (netSharesTradedToday + nonTodaysShares == 0)
                return 0;
            return (netMoneyTradedToday + nonTodaysShare_Money) / (double)(netSharesTradedToday + nonTodaysShares);
        }

        public double GetCommissions()
        {
            // Each of these three getters returns 0 without an Instrument. Otherwise it refreshes
            // the cache when needed and returns the cached figure.
            if (Instrument == null)
                return 0;
            EnsureExecutionCacheValid();
            return _cachedCommissions;
        }

        public double GetNetMoneyTradedToday()
        {
            if (Instrument == null)
                return 0;
            EnsureExecutionCacheValid();
            return _cachedNetMoneyTraded;
        }

        public decimal GetNetSharesTradedToday()
        {
            if (Instrument == null)
                return 0;
            EnsureExecutionCacheValid();
            return _cachedNetSharesTraded;
        }

        /// <summary>
        /// These hold only while _executionCacheVersion matches the current execution count.
        /// </summary>
        decimal _cachedNetSharesTraded;
        double _cachedNetMoneyTraded;
        double _cachedCommissions;
        bool _cachedFillsAllToday;

        public void MarkChanged(string changeType)
        {
            // Any change type other than "LAST" first prunes ended exit orders. The event is
            // raised in every case, with changeType as the property name.
            if (changeType != "LAST")
            {
                PositionsGrid.PosGridPerfLog.Log(this, "Performance Fix 1");
                UpdateExitOrders();
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(changeType));
        }

        /// <summary>
        /// Removes non-live orders from the time-stop, stop-loss and target lists, iterating over
        /// copies so removal is allowed during the loop.
        /// </summary>
        private void UpdateExitOrders()
        {
            foreach (TradeOrder order in _timeStopOrder.ToList())
            {
                if (!order.IsLive)
                    _timeStopOrder.Remove(order);
            }

            foreach (TradeOrder order in _stopLossOrder.ToList())
            {
                if (!order.IsLive)
                    _stopLossOrder.Remove(order);
            }

            foreach (TradeOrder order in _targetOrder.ToList())
            {
                if (!order.IsLive)
                    _targetOrder.Remove(order);
            }
        }

        [ColumnInfo(SizeHint = "Exposure", Format = "0", DisplayName = "Exposure")]
        public decimal Exposure
        {
            get
            {
                // Signed by position side. Example: -100 shares at 20 give -2,000; AbsExposure
                // gives 2,000.
                return _shares * AverageCost;
            }
        }

        [ColumnInfo(SizeHint = "Exposure", Format = "0", DisplayName = "Abs Exposure")]
        public decimal AbsExposure
        {
            get
            {
                return Math.Abs(_shares) * AverageCost;
            }
        }

        [Browsable(false)]
        public bool? IsLong
        {
            get
            {
                // Null when flat. MostRecentIsLong keeps the last known side instead.
                if (_shares > 0)
                {
                    return true;
                }
                else if (_shares < 0)
                {
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        [Browsable(false)]
        public decimal MostRecentShares { get; set; }

        /// <summary>
        /// MostRecentIsLong:
        /// the last known sign of the position, kept after the position becomes 0
        /// </summary>

        [ColumnInfo(DisplayName = "L/S", SizeHint = "LONGXX", Format = "longshort")]
        public bool? MostRecentIsLong
        {
            // Derived from MostRecentShares, which the Shares setter keeps through a close.
            get
            {
                if (MostRecentShares > 0)
                {
                    return true;
                }
                else if (MostRecentShares < 0)
                {
                    return false;
                }
                else
                {
                    return null;
                }
            }
        }

        [Browsable(false)]
        public DateTime? CloseDate { get; set; }

        internal void CloseNow(Robot robot, TradeOrderSource source)
        {
            // Nothing is submitted without a broker.
            if (Broker != null)
            {
                // If any stop-loss order is live, one market order is sent for each order in the
                // stop-loss list, not only the live ones. Each copies that order's side, size and
                // OCA group.
                if (_stopLossOrder.ToList().Where(x => x.IsLive).ToList().Count > 0)
                {
                    foreach (TradeOrder stopOrder in _stopLossOrder.ToList())
                    {
                        OcaGroup ocaGroup = stopOrder.OcaGroup;
                        robot.AddMessage(Broker, "Position.CloseNow for " + Symbol + " submitting order to close due to stop loss order " + stopOrder.OrderId + ": " + stopOrder?.ToString(), "N/A");
                        Broker.SubmitOrder(Account, Symbol, stopOrder.Buy, TradeType.Market, stopOrder.Shares, null, null, null, null, null, ocaGroup, null, null, source, "STK", "GTC");
                    }
                }
                else
                {
                    robot.AddMessage(Broker, "Position.CloseNow for " + Symbol + " submitting order to close without stop orders, shares " + Shares.ToString(), "N/A");
                    // Buys when short and sells when long, for the absolute share count, as a GTC
                    // market order.
                    Broker.SubmitOrder(Account, Symbol, Shares < 0, TradeType.Market, Math.Abs(Shares), null, null, null, null, null, null, null, null, source, "STK", "GTC");
                }
            }
        }

        [ColumnInfo(DisplayName = "Entry Price", SizeHint = "XXXXX.XX", Format = "p")]
        public decimal AverageCost { get; set; }

        [ColumnInfo(DisplayName = "Exit Price", SizeHint = "XXXXX.XX", Format = "p")]
        public decimal? LastExitPrice { get; set; }

        [ColumnInfo(DisplayName = "Distance from Exit Price", SizeHint = "XXXXX.XX", Format = "2")]
        public decimal? DistanceFromExitPrice
        {
            get
            {
                // Returns null without a positive last price or a recorded exit price. Example:
                // last 52 with exit 50 gives 2.
                if ( (Last > 0) && (LastExitPrice != null) )
                {
                    return Last - LastExitPrice;
                }
                else
                {
                    return null;
                }
            }
        }
        [ColumnInfo(DisplayName = "Exit Time", SizeHint = "xx seconds from now", Format = "relativetime")]
        public DateTime? LastExitTime { get; set; }

        public CyleNia.MiscSupport.RowData ToRowData()
        {
            // Values are read in the order listed, and some getters have side effects.
            // MostRecentStopLossPrice is read before StopLossPrice may refresh it, and MaxProfit
            // and MinProfit are read before DollarsOffPandLPeak updates them.
            RowData rd = new RowData()
            {
                Data =
                {
                    { "object", this },
                    { "Symbol", Symbol },
                    { "Shares", Shares },
                    { "MostRecentIsLong", MostRecentIsLong },
                    { "IsLong", IsLong },
                    { "CloseDate", CloseDate },
                    { "MostRecentShares", MostRecentShares },
                    { "AverageCost", AverageCost },
                    { "SignalPrice", SignalPrice },

                    { "LastExitPrice", LastExitPrice },
                    { "DistanceFromExitPrice", DistanceFromExitPrice },
                    { "LastExitTime", LastExitTime },

                    { "RealizedProfit", RealizedProfit },
                    { "UnrealizedProfit", UnrealizedProfit },
                    { "PreviousDayUnrealizedProfit", PreviousDayUnrealizedProfit },
                    { "TodayRealizedProfit", TodayRealizedProfit },

                    { "CostBasisProfit", CostBasisProfit },

                    { "TotalProfit", TotalProfit },
                    { "TotalProfitPercent", TotalProfitPercent },
                    { "TodayProfit", TodayProfit },
                    { "TodayProfitPercent", TodayProfitPercent },
                    { "TodayProfitUsingLast", TodayProfitUsingLast },
                    { "TodayAvgPrice", TodayAvgPrice },
                    { "SharesTraded", SharesTraded },
                    { "NetMoneyTradedToday", NetMoneyTradedToday },
                    { "TodaySharesTraded", TodaySharesTraded },
                    { "Upside", Upside },
                    { "Downside", Downside },
                    { "PositionPlusMinus", PositionPlusMinus },
                    { "PositionPlusMinusPercent", PositionPlusMinusPercent },
                    { "MaxProfit", MaxProfit },
                    { "MaxProfitTime", MaxProfitTime },
                    { "MinProfit", MinProfit },
                    { "MinProfitTime", MinProfitTime },
                    { "DollarsOffPandLPeak", DollarsOffPandLPeak },
                    { "DollarsOffPandLTrough", DollarsOffPandLTrough },
                    { "Last", Last },
                    { "Bid", Bid },
                    { "Ask", Ask },
                    { "YesterdayClose", YesterdayClose },
                    { "Spread", Spread },
                    { "SmartStop", SmartStop },

                    { "MostRecentStopLossPrice", MostRecentStopLossPrice },
                    { "Strategy", Strategy },
                    { "StrategyName", StrategyName },
                    { "Instrument", Instrument },
                    { "StrategyId", StrategyId },
                    { "MarketValue", MarketValue },

                    { "SharesBought", SharesBought },
                    { "SharesSold", SharesSold },

                    { "Account", Account?.DisplayName},
                    { "EntryOrder", EntryOrder },
                    { "StopLossOrder", StopLossOrder },
                    { "StopLossPrice", StopLossPrice },
                    { "StopLossDistance", StopLossDistance },
                    { "TrailingStopOrder", TrailingStopOrder },
                    { "TradeZone", TradeZone },
                    { "TargetPrice", TargetPrice },
                    { "TargetPriceDistance", TargetPriceDistance },
                    { "TargetOrder", TargetOrder },
                    { "TimeStopOrder", TimeStopOrder },
                    { "TimeStop", TimeStop },

                    { "ProfitThermoGraph", ProfitThermoGraph },
                    { "Created", Created },
                    { "ProfitBars", ProfitBars },
                    { "Executions", Executions },
                    { "Exposure", Exposure },
                    { "AbsExposure", AbsExposure },
                    { "SecurityType", SecurityType },
                    { "four_digits", AverageCost<1?"1":"0"},
                    { "TrailingStopPrice", TrailingStopPrice },
                    { "ChangeFromTheClose", ChangeFromTheClose },
                    { "ChangeFromTheClosePercent", ChangeFromTheClosePercent },
                    { "EntryMethod", EntryMethod }
                }
            };

            return rd;
        }

        /// <summary>
        /// Matches on Instrument and Account with the == operator. Unlike the typed overload below,
        /// two positions that both have null Instrument and null Account compare equal here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Position objAsPosition = obj as Position;
            if (objAsPosition == null)
                return false;
            else
                return Instrument == objAsPosition.Instrument && Account == objAsPosition.Account;
        }

        public bool Equals(Position c)
        {
            if (c == null)
                return false;
            // Uses Equals on Instrument and Account, and returns false whenever this position's
            // Instrument or Account is null.
            if (Instrument?.Equals(c.Instrument) ?? false)
            {
                return Account?.Equals(c.Account) ?? false;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Keyed on Symbol, which is an empty string when there is no Instrument.
            return Symbol.GetHashCode();
        }

        public void Restore(XmlNode description)
        {
            // Rebuilds the instrument from the symbol with type "STK". The BROKER property written
            // by Save is not read here.
            Instrument = new Instrument(XmlHelper.Property(description, "SYMBOL", ""),
                            "STK");

            StrategyId = XmlHelper.Property(description, "STRATEGYID", "");

            string account = XmlHelper.Property(description, "ACCOUNT", "");
            // An account is created only when a name is stored, and it carries only that name.
            if (account != "")
            {
                Account = new Account();
                Account.Name = account;
            }
            // Bars are appended to any already present. This goes through Add, so the extremes and
            // the thermograph are not refreshed.
            foreach (XmlNode bar in XmlHelper.Node(description, "PROFITBARS").ChildNodes)
            {
                Bar bBar = new Bar(bar);
                ProfitBars.Add(bBar);
            }
        }

        public void Save(XmlNode parent)
        {
            // Expects Instrument, Account and Broker to be set. The strategy id is written only
            // when a strategy is attached.
            XmlHelper.SetProperty(parent, "SYMBOL", Instrument.Symbol);
            XmlHelper.SetProperty(parent, "ACCOUNT", Account.Name);
            XmlHelper.SetProperty(parent, "BROKER", Broker.Name());
            if (Strategy != null)
            {
                XmlHelper.SetProperty(parent, "STRATEGYID", Strategy.Id);
            }
            XmlNode pbars = XmlHelper.NewNode(parent, "PROFITBARS");
            foreach (Bar bar in ProfitBars.ToList())
            {
                XmlNode xb = XmlHelper.NewNode(pbars, "PROFITBAR");
                bar.Save(xb);
            }
        }
        internal void UpdateProfitFromLast()
        {
            // Records the current TodayProfit even when yesterday's close is unknown, unlike the
            // profit setters.
            AddProfitToBars(TodayProfit);
        }

        #endregion

        /// <summary>
        /// Profit jump detector. Invoked when a new profit value lies more
        /// than 500 AND more than 20% (relative to the previous bar's close)
        /// away from the previous bar's close. Arguments are the position,
        /// the previous close, the new value and whether this is the last
        /// call allowed in the current minute.
        ///
        /// Limited to JumpsLoggedPerMinute calls per position per minute;
        /// after that the position stays quiet until the minute rolls over.
        ///
        /// Null when no one is listening, so the jump check is skipped.
        /// </summary>
        internal static Action<Position, double, double, bool> ProfitJumped;
        /// <summary>
        /// The fifth call in a minute passes true as its last argument. Later jumps in that minute
        /// are counted but not reported.
        /// </summary>
        private const int JumpsLoggedPerMinute = 5;
        private DateTime _jumpMinute = DateTime.MinValue;
        private int _jumpsThisMinute = 0;

        // Optional gate; when set and it returns false, profit updates are
        // not recorded into the profit bars.
        private Func<Position, bool> _profitBarGate = null;

        /// <summary>
        /// Installs the gate that decides whether profit updates are recorded
        /// into the profit bars. A position without a gate always records.
        /// </summary>
        public void SetProfitBarGate(Func<Position, bool> gate)
        {
            // Passing null removes the gate, so recording resumes.
            _profitBarGate = gate;
        }

        /// <summary>
        /// Safe evaluator that wraps the gate with try/catch so a failing
        /// gate never escapes into the profit-recording path.
        /// Missing gate or exception = true (record as before).
        /// </summary>
        private bool MayRecordProfit()
        {
            // Copying the delegate first means a concurrent change cannot turn it null between the
            // check and the call.
            var gate = _profitBarGate;
            if (gate == null)
                return true;
            try
            {
                return gate(this);
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Writes the profit into the bar for the current server minute, creating that bar if
        /// needed. Before that it reports large jumps against the previous bar's close.
        /// </summary>
        private void AddProfitToBars(decimal profit)
        {
            // Skip recording when the gate says so.
            if (!MayRecordProfit())
                return;

            double newPnl = (double)profit;

            if (ProfitJumped != null && ProfitBars.Count > 0)
            {
                var prevClose = ProfitBars.Last().Close;
                var diff = Math.Abs(newPnl - prevClose);
                // Both limits must be crossed. Example: previous 1,000 and new 1,600 give a
                // difference of 600, which is above 500 and above 200, so it counts as a jump.
                // Previous 5,000 and new 5,600 give 600, which is not above 1,000, so it does not.
                if (diff > 500 && diff > Math.Abs(prevClose) * 0.20)
                {
                    DateTime now = ServerFormats.Now;
                    DateTime currentMinute = new DateTime(now.Year, now.Month, now.Day,
                        now.Hour, now.Minute, 0);
                    // A new minute resets the count. The comparison is against the last bar's
                    // close even when that bar is from an earlier minute.
                    if (currentMinute != _jumpMinute)
                    {
                        _jumpMinute = currentMinute;
                        _jumpsThisMinute = 0;
                    }
                    _jumpsThisMinute++;
                    if (_jumpsThisMinute <= JumpsLoggedPerMinute)
                        ProfitJumped(this, prevClose, newPnl,
                            _jumpsThisMinute == JumpsLoggedPerMinute);
                }
            }

            // A new bar starts when the list is empty or the last bar belongs to a different
            // minute. Only then is the thermograph refreshed.
            if (ProfitBars.Count == 0 || ProfitBars.Last().Date.ToString("yyyy-MM-dd HH:mm") != ServerFormats.Now.ToString("yyyy-MM-dd HH:mm"))
            {

                ProfitBars.Add(new Bar(ServerFormats.Now, newPnl, newPnl, newPnl, newPnl, 0));
                UpdateThermographValues();
            }
            else
            {
                var bar = ProfitBars.Last();

                // A new high or low also records the inputs behind it. A newly created bar gets
                // none of these snapshot fields.
                if (bar.High < newPnl)
                {
                    bar.High = newPnl;
                    bar.UnrealizedPnL = UnrealizedProfit;
                    bar.TodayRealizedPnL = TodayRealizedProfit;
                    bar.PreviousDayUnrealizedPnL = PreviousDayUnrealizedProfit;
                    bar.AverageCost = AverageCost;
                    bar.Shares = Shares;
                    bar.Last = Instrument.Last;
                    bar.Bid = Instrument.Bid;
                    bar.Ask = Instrument.Ask;
                }

                if (bar.Low > newPnl)
                {
                    bar.Low = newPnl;
                    bar.UnrealizedPnL = UnrealizedProfit;
                    bar.TodayRealizedPnL = TodayRealizedProfit;
                    bar.PreviousDayUnrealizedPnL = PreviousDayUnrealizedProfit;
                    bar.AverageCost = AverageCost;
                    bar.Shares = Shares;
                    bar.Last = Instrument.Last;
                    bar.Bid = Instrument.Bid;
                    bar.Ask = Instrument.Ask;
                }

                // The close always takes the latest value, whether or not it set a new high or
                // low.
                bar.Close = newPnl;
            }

        }

    }
}
