using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>One strategy as a row - <see cref="Strategy"/> is the strategy itself, which holds its own stops, targets, alerts and last signal; the rest is the row's text, refreshed with <see cref="RaiseAll"/>.</summary>
    internal class StrategyRowViewModel : INotifyPropertyChanged
    {
        public TradingStrategy Strategy { get; }

        /// <summary>
        /// The record starts empty, not null, so the record texts can be read before SetRecord is
        /// ever called.
        /// </summary>
        StrategyHistory.Record _record = new StrategyHistory.Record();

        public StrategyRowViewModel(TradingStrategy strategy)
        {
            Strategy = strategy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raise for every property - the names stay the same while their text doesn't.</summary>
        public void RaiseAll()
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

        public bool IsLong => Strategy.Long;
        public string Side => Strategy.Long ? "Long" : "Short";

        /// <summary>Set from the view while the window is narrow - a narrow value is "L"/"S".</summary>
        public bool CompactSide { get; set; }
        public string SideText => CompactSide ? (Strategy.Long ? "L" : "S") : Side;

        /// <summary>The entry order's type, with "Stop Limit" spelled out</summary>
        public string EntryType => Strategy.TradeEntryType == TradeEntryType.StopLimit ? "Stop Limit" : Strategy.TradeEntryType.ToString();

        public string Name => Strategy.Name;

        public string LastSymbol => Strategy.LastSymbol;

        /// <summary>"-" until a signal instead of an empty cell</summary>
        public string LastSymbolText => string.IsNullOrEmpty(Strategy.LastSymbol) ? "-" : Strategy.LastSymbol;
        public string LastSignalPrice => string.IsNullOrEmpty(Strategy.LastSymbol) ? "" : Strategy.LastSignalPrice.ToString("N2");

        /// <summary>"30s ago" style - how long since the last signal</summary>
        public string LastSignalTime => RelativeTime(Strategy.LastSignalTime);

        public bool IsOn => Strategy.TradingEnabled;

        /// <summary>"On"/"Off" - also the words the toggle button's tooltip starts with</summary>
        public string Status => Strategy.TradingEnabled ? "On" : "Off";

        public string StartTime => Strategy.StartTime.ToShortTimeString();   // in the user's own time format
        public string EndTime => Strategy.EndTime.ToShortTimeString();

        /// <summary>How many orders a trading day this strategy is allowed - "-" when it isn't limited</summary>
        public string MaxDailyTrades => Strategy.UseOrderThrottle ? Strategy.MaxDailyOrders.ToString("N0") : "-";

        /// <summary>How many orders it has already sent today</summary>
        public string TradesToday => Strategy.TradesSoFarToday.ToString("N0");
        public string StopTarget => Strategy.ProfitTargetStopLoss;
        public string TimeStop
        {
            get
            {
                switch (Strategy.TimeStopType)
                {
                    case TradeTimeStopType.TimeAfterSignal: return Strategy.TimeStopDuration + " min after entry";
                    // The time is counted from the 9:30 open. For example, 385 minutes gives 3:55
                    // PM, which is shown in the user's time format.
                    case TradeTimeStopType.TimeOfDay: return "At " + DateTime.Today.AddMinutes(Strategy.TimeStopMinutesAfterOpen).AddHours(9.5).ToShortTimeString() + " ET";
                    case TradeTimeStopType.AtOpenDays: return "Open +" + Strategy.TimeStopDays + "d";
                    case TradeTimeStopType.AtCloseDays: return "Close +" + Strategy.TimeStopDays + "d";
                    default: return "";
                }
            }
        }

        /// <summary>Which account the strategy trades - a profile's name when it uses allocation profiles</summary>
        public string Account => Strategy.UsingProfiles ? Strategy.AllocationProfile : Strategy.AccountName;

        /// <summary>"MSFT  412.34" - or "-" (not an empty cell) when it hasn't signalled yet</summary>
        public string LastSignal => string.IsNullOrEmpty(Strategy.LastSymbol) ? "-" : Strategy.LastSymbol + "  " + Strategy.LastSignalPrice.ToString("N2");

        /// <summary>Orders so far today, with the daily limit after a "/" when there is one</summary>
        public string Today => Strategy.TradesSoFarToday.ToString("N0") + (Strategy.UseOrderThrottle ? "/" + Strategy.MaxDailyOrders.ToString("N0") : "");

        /// <summary>What the turn on/off button does - its tooltip says what it is now and what pressing it does</summary>
        public string ToggleTip => Strategy.TradingEnabled ? "On - click to switch off" : "Off - click to switch on";

        // ---- profit, set from the view - setting the same values again raises nothing ----

        decimal _openProfit, _closedProfit;
        bool _hasPnl;

        public void SetProfit(decimal open, decimal closed, bool any)
        {
            // The view can call this repeatedly with the same figures; skipping the refresh then
            // avoids redrawing every cell of the row.
            if (_openProfit == open && _closedProfit == closed && _hasPnl == any)
                return;
            _openProfit = open;
            _closedProfit = closed;
            _hasPnl = any;
            RaiseAll();
        }

        decimal TotalProfit => _openProfit + _closedProfit;

        /// <summary>"-" until there's any profit or loss to show</summary>
        public string TotalPnlText => _hasPnl ? Money(TotalProfit) : "-";

        /// <summary>The open and closed parts - blank with nothing to show</summary>
        public string OpenPnlText => _hasPnl ? Money(_openProfit) + " open" : "";
        public string ClosedPnlText => _hasPnl ? Money(_closedProfit) + " closed" : "";

        /// <summary>
        /// Zero counts as up, so a row with no profit or loss yet gets the same colour as a profit.
        /// </summary>
        public bool IsPnlUp => TotalProfit >= 0;

        /// <summary>The details - the total, and the two parts it's made of, when there are any</summary>
        public string PnlTip => _hasPnl
            ? "Total " + Money(TotalProfit) + " · open " + Money(_openProfit) + " · closed " + Money(_closedProfit)
            : "No trades from this strategy today";

        /// <summary>
        /// Values are rounded to whole dollars, with the sign written before the "$": -12.6 gives
        /// "-$13" and 0 gives "+$0".
        /// </summary>
        static string Money(decimal value) => (value < 0 ? "-$" : "+$") + Math.Abs(value).ToString("N0");

        // ---- what this strategy's finished trades have averaged out to ----

        public void SetRecord(StrategyHistory.Record record)
        {
            // A null record resets the row to "no trades" rather than leaving the previous
            // strategy's figures.
            _record = record ?? new StrategyHistory.Record();
            RaiseAll();
        }

        /// <summary>The Wins and Losses columns' numbers - "-" or a blank (not a 0 win rate) until there's a trade to count</summary>
        public string RecordTradesText => _record.Trades == 0 ? "-" : _record.Trades + (_record.Trades == 1 ? " trade" : " trades") + (_record.Wins + _record.Losses > 0 ? " · " + _record.WinRate.ToString("P0") : "");
        public string RecordWinText => _record.Wins == 0 ? "" : "win " + Money(_record.AverageWin);
        public string RecordLossText => _record.Losses == 0 ? "" : "loss " + Money(_record.AverageLoss);

        /// <summary>Both averages, the trade count and the total</summary>
        public string RecordTip => _record.Trades == 0
            ? "No finished trades yet - a trade is recorded when one of this strategy's positions goes flat"
            : _record.Trades + (_record.Trades == 1 ? " trade" : " trades") + " since " + _record.FirstTrade.ToString("M/d") + ": " + _record.Wins + " won, " + _record.Losses + " lost · average win " + Money(_record.AverageWin) + ", average loss " + Money(_record.AverageLoss) + " · total " + Money(_record.Profit);

        /// <summary>One line about a strategy, for the details box</summary>
        public string Summary
        {
            get
            {
                List<string> parts = new List<string>
                {
                    Size,
                    Entry,
                    StartTime + "–" + EndTime
                };
                string exits = string.Join(" / ",
                    new[]
                    {
                        Exit("stop", Strategy.StopLossType, Strategy.StopLossOffset, Strategy.StopLossFilter),
                        Exit("tgt", Strategy.TargetType, Strategy.TargetOffset, Strategy.TargetFilter),
                        Exit("trail", Strategy.TrailingStopType, Strategy.TrailingStopOffset, Strategy.TrailingStopFilter)
                    }.WhereNotEmpty());
                if (exits.Length > 0)
                    parts.Add(exits);
                // TimeStop is empty for a None time stop type, so no "exit" part is added then.
                if (TimeStop.Length > 0)
                    parts.Add("exit " + TimeStop);
                if (!string.IsNullOrEmpty(Account))
                    parts.Add(Account);
                return string.Join(" · ", parts);
            }
        }

        /// <summary>Everything about a strategy, spelled out - what the details box shows when one is selected</summary>
        public string Details
        {
            get
            {
                List<string> lines = new List<string>
                {
                    Name,
                    Side + " · " + Size + " · " + Entry + (Strategy.TradeEntryType == TradeEntryType.Market ? "" : " · " + Strategy.TimeInForce),
                    "Entries " + StartTime + " to " + EndTime +
                        (Strategy.UseOrderThrottle ? " · at most " + Strategy.MaxDailyOrders + " a day" : "") +
                        (Strategy.OneDailyChancePerSymbol ? " · one per symbol" : "") +
                        (Strategy.AllowDuplicateOrders ? " · even when holding" : "")
                };
                string exits = Exit("Stop", Strategy.StopLossType, Strategy.StopLossOffset, Strategy.StopLossFilter);
                string target = Exit("Target", Strategy.TargetType, Strategy.TargetOffset, Strategy.TargetFilter);
                string trail = Exit("Trailing stop", Strategy.TrailingStopType, Strategy.TrailingStopOffset, Strategy.TrailingStopFilter);
                string stops = string.Join(" · ", new[] { exits, target, trail }.WhereNotEmpty());
                lines.Add(stops.Length > 0 ? stops : "No stop or target");
                lines.Add(TimeStop.Length > 0 ? "Exit " + TimeStop : "No time exit");
                lines.Add("Account: " + (string.IsNullOrEmpty(Account) ? "none" : Account));
                if (!string.IsNullOrEmpty(Strategy.LastSymbol))
                    lines.Add("Last signal: " + Strategy.LastSymbol + " at " + Strategy.LastSignalPrice.ToString("N2") + (Strategy.LastSignalTime.HasValue ? ", " + Strategy.LastSignalTime.Value.ToShortTimeString() : ""));
                // Even "On" is described as a dry run here.
                lines.Add(Strategy.TradingEnabled ? "On (dry run - logs the trades it would make)" : "Off");
                return string.Join("\n", lines);
            }
        }

        string Size
        {
            get
            {
                switch (Strategy.PositionSizing)
                {
                    case TradePositionSizing.FixedShares: return Strategy.PositionSizeValue.ToString("N0") + " sh";
                    case TradePositionSizing.BasedOnStopLoss: return "risk $" + Strategy.PositionSizeValue.ToString("N0");
                    default: return "$" + Strategy.PositionSizeValue.ToString("N0");
                }
            }
        }

        string Entry
        {
            get
            {
                string type = EntryType;
                if (Strategy.TradeEntryType != TradeEntryType.Limit && Strategy.TradeEntryType != TradeEntryType.StopLimit)
                    return type;   // no price to give
                if (Strategy.TradeEntryLimitReference == TradeEntryLimitReference.Filter)
                    return type + " @ " + (string.IsNullOrEmpty(Strategy.LimitOrderFilter) ? "filter" : Strategy.LimitOrderFilter);
                decimal offset = Strategy.LimitOrderOffset;
                string distance = Strategy.LimitOffsetType == TradeEntryLimitOffsetType.Percent ? Math.Abs(offset).ToString("0.##") + "%" : Math.Abs(offset).ToString("0.00");
                // The sign comes from the offset and the size from its absolute value. For
                // example, -0.5 as a percentage gives "Limit last −0.5%", and 0 gives "@ last".
                return offset == 0 ? type + " @ last" : type + " last " + (offset > 0 ? "+" : "−") + distance;
            }
        }

        static string Exit(string label, TradeStopLossType type, decimal offset, string filter)
        {
            switch (type)
            {
                case TradeStopLossType.Percent: return label + " " + offset.ToString("0.##") + "%";
                case TradeStopLossType.Price: return label + " $" + offset.ToString("0.00");
                case TradeStopLossType.TriggerFilter: return label + " @ " + (string.IsNullOrEmpty(filter) ? "filter" : filter);
                // A None type gives an empty string, which WhereNotEmpty then drops from the
                // joined text.
                default: return "";
            }
        }

        static string RelativeTime(DateTime? time)
        {
            if (time == null) return "";
            // A time later than now gives a negative span and shows as "just now". Each unit is
            // cut down, not rounded: 90 minutes shows as "1h ago".
            TimeSpan span = DateTime.Now - time.Value;
            if (span.TotalSeconds < 60) return "just now";
            if (span.TotalMinutes < 60) return (int)span.TotalMinutes + "m ago";
            if (span.TotalHours < 24) return (int)span.TotalHours + "h ago";
            return (int)span.TotalDays + "d ago";
        }
    }

    internal static class StrategyTextExtensions
    {
        public static IEnumerable<string> WhereNotEmpty(this IEnumerable<string> items)
        {
            foreach (string item in items)
                if (!string.IsNullOrEmpty(item))
                    yield return item;
        }
    }
}
