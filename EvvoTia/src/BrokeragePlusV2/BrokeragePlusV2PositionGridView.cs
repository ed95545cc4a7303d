/*
 * Wraps one Position model as a WPF-bindable row for the brokerage position grid and its card
 * view, turning raw shares, prices, profits and stop levels into display text, brushes,
 * visibilities and percentages. The constructor subscribes to the model's change events, and any
 * model change is re-raised as a whole-row refresh; Detach must be called when a row is discarded
 * so the model stops notifying it. Outside callers push narrower refreshes through RaisePrices and
 * RaisePrivacyChanged, and they set the two stop prices directly, because those live only on the
 * row. Story gathers the row's facts and any session plan into a narrative, and OrderDetailSegment
 * is a small immutable label/value pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Window = System.Windows.Window;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Most getters read the model live on each call, so a binding sees new values only after one
    /// of the raise methods names that property or raises an empty name.
    /// </summary>
    public class PositionRowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Position Model { get; }

        /// <summary>
        /// Subscribing makes the model hold a reference to this row, so a row that is dropped
        /// without Detach stays reachable from its model and keeps raising changes.
        /// </summary>
        public PositionRowViewModel(Position model)
        {
            Model = model;
            Model.PropertyChanged += Model_PropertyChanged;
        }

        public void Detach()
        {
            // Must mirror the constructor's subscription exactly; calling it twice is harmless
            // because removing an absent handler does nothing.
            Model.PropertyChanged -= Model_PropertyChanged;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Whatever property changed on the model, the row asks bindings to re-read everything,
            // since almost every row property is derived from the model.
            RaiseAll();
        }

        public void RaiseAll()
        {
            // An empty property name in PropertyChangedEventArgs tells WPF that all properties on
            // this object changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        private bool _isFocus;

        public bool IsFocus
        {
            get => _isFocus;
            // FocusDot is derived from the same field, so it is raised together with IsFocus;
            // otherwise the dot would not appear or hide when focus moves.
            set
            {
                if (_isFocus == value)
                    return;
                _isFocus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFocus)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FocusDot)));
            }
        }

        public Visibility FocusDot
        {
            get => _isFocus ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Lists every property here that depends on Last, Bid or Ask; a new price-dependent
        /// property that is not added to this list refreshes only when RaiseAll runs.
        /// </summary>
        public void RaisePrices()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Last)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Bid)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Ask)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CardPriceText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CardFlashValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GainPercentText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GainArrow)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GainPercentBrush)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GainPillBrush)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MarketValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MarketValueText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MarketValuePercent)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CardValueText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Spread)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangeFromTheClose)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangeFromTheClosePercent)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangeFiveMinutesDollars)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangeFifteenMinutesDollars)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangeFiveMinutesDollarsText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangeFifteenMinutesDollarsText)));
        }

        /// <summary>
        /// Both stop prices are set from outside rather than read from the model; null means no
        /// stop of that kind.
        /// </summary>
        private decimal? _workingStopPrice;
        private decimal? _moneyMachineStopPrice;

        public decimal? WorkingStopPrice
        {
            get => _workingStopPrice;
            set
            {
                // Nullable equality treats null == null as equal, so clearing an already-empty
                // stop raises nothing.
                if (_workingStopPrice == value)
                    return;

                _workingStopPrice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WorkingStopPrice)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StopText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StopTooltip)));
            }
        }

        public decimal? MoneyMachineStopPrice
        {
            get => _moneyMachineStopPrice;
            set
            {
                if (_moneyMachineStopPrice == value)
                    return;

                _moneyMachineStopPrice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MoneyMachineStopPrice)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StopText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StopTooltip)));
            }
        }

        /// <summary>
        /// Formatting follows the current culture, so 0.5 gives "$0.5000" and 1234.5 gives
        /// "$1,234.50" under a US culture.
        /// </summary>
        private static string StopMoney(decimal value)
        {
            // Two decimals, four for sub-dollar prices.
            return "$" + value.ToString(value < 1 ? "N4" : "N2");
        }

        // A working stop is the real order at the broker. A Money Machine stop is its own near-price
        // reference - nothing is resting, it only applies while the session is running.
        public string StopText
        {
            // A working stop takes precedence: with a working stop at 10 and a Money Machine stop
            // at 9.5, the text is "$10.00"; with only the 9.5 stop it is "($9.50)"; with neither
            // it is a dash.
            get
            {
                if (_workingStopPrice is decimal working)
                    return StopMoney(working);

                if (_moneyMachineStopPrice is decimal machine)
                    return "(" + StopMoney(machine) + ")";

                return "—";
            }
        }

        public string StopTooltip
        {
            // Uses the same precedence as StopText; it returns null when there is no stop, which
            // leaves the cell without a tooltip.
            get
            {
                if (_workingStopPrice != null)
                    return "A stop order working at the broker.";

                if (_moneyMachineStopPrice != null)
                    return "The Money Machine's own stop. Nothing is resting at the broker - it only applies while the session is running.";

                return null;
            }
        }

        public System.Windows.Media.Effects.Effect PrivacyEffect
        {
            get => Privacy.EffectFor(Model.Account);
        }

        public string ShownAccountName
        {
            get => Privacy.ShownName(Model.Account);
        }

        /// <summary>
        /// Call this whenever the privacy setting changes; the model raises nothing for it, so only
        /// these two bindings are refreshed.
        /// </summary>
        public void RaisePrivacyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrivacyEffect)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShownAccountName)));
        }

        public string Symbol
        {
            get => Model.Symbol;
        }

        /// <summary>
        /// Returns null on any failure, so callers must treat a null story as nothing to show.
        /// </summary>
        public string Story()
        {
            try
            {
                // With no engine, the session list is empty and the story is told without a plan.
                var sessions = MoneyMachineEngineClass.Existing?.Sessions ?? new List<MoneyMachineSessionClass>();
                var account = AccountName;

                CalrarelStory.Plan plan = null;
                // Sorting on a bool in descending order puts running sessions first, so a plan
                // from a running session for this account wins over one from a stopped session.
                foreach (var session in sessions.OrderByDescending(x => x != null && x.AutoTradingRunning))
                {
                    if (session == null || session.Account?.Name != account)
                        continue;

                    // The loop takes the first non-null plan among sessions whose account name
                    // matches this row's account name.
                    plan = session.TimoPlanFor(Symbol);
                    if (plan != null)
                        break;
                }

                // An open position only follows a plan while a session for its account is running.
                if (IsOpen && plan != null && !sessions.Any(x => x != null && x.AutoTradingRunning && x.Account?.Name == account))
                    plan = null;

                // An unknown direction (null IsLong) is passed as long, and Profit is the
                // unrealized result while open and today's realized result once flat.
                return CalrarelStory.Tell(new CalrarelStory.Facts
                {
                    Symbol = Symbol,
                    IsLong = IsLong != false,

                    Open = IsOpen,
                    Shares = (double)Quantity,
                    Entry = (double)Entry,
                    Last = (double)Last,

                    EnteredAt = Model.Created,
                    ExitedAt = Model.LastExitTime,
                    ExitPrice = Model.LastExitPrice != null ? (double)Model.LastExitPrice.Value : (double?)null,

                    Profit = IsOpen ? (double)UnrealizedProfit : (double)Model.TodayRealizedProfit,
                    Now = DateTime.Now,

                    // This is the real order at the broker. A Money Machine stop is only the session's
                    // own reference, so it stays out of this - Timo must never talk about an order that
                    // isn't there.
                    BrokerStop = WorkingStopPrice != null ? (double)WorkingStopPrice.Value : (double?)null,

                    Plan = plan,
                });
            }
            catch (Exception ex)
            {
                ex.ToString();
                // The exception is not rethrown, so a failure anywhere above leaves the story
                // empty rather than breaking the caller.
                return null;
            }
        }

        public bool? IsLong
        {
            get => Model.MostRecentIsLong;
        }

        public string SideLabel
        {
            // A missing direction shows "-" rather than guessing a side.
            get
            {
                if (IsLong == true)
                    return "L";
                if (IsLong == false)
                    return "S";
                return "-";
            }
        }

        public bool IsOpen
        {
            // Short positions have negative shares, so any non-zero count, either sign, counts as
            // open.
            get => Model.Shares != 0;
        }

        public decimal Quantity
        {
            // A flat row still shows the size of its most recent trade; -200 shares displays as
            // 200.
            get => IsOpen
                ? Math.Abs(Model.Shares)
                : Math.Abs(Model.MostRecentShares);
        }

        public decimal Entry
        {
            get => Model.AverageCost;
        }

        public decimal Last
        {
            get => Model.Last;
        }

        public decimal TodayProfit
        {
            get => BrokeragePlusV2Engine.SessionTodayProfit(Model);
        }

        public decimal UnrealizedProfit
        {
            get => Model.UnrealizedProfit ?? 0m;
        }

        public decimal Exposure
        {
            get => Model.AbsExposure;
        }

        public decimal MarketValue
        {
            // Only a held position has a live market value. A closed one is flat by definition.
            get => IsOpen ? Math.Abs(Model.Shares) * Model.Last : 0m;
        }

        public string MarketValueText
        {
            // Shows a dash when an open position has no last price yet, instead of "$0"; 150
            // shares at 12.34 gives "$1,851" in a US culture.
            get => IsOpen && Model.Last != 0 ? MarketValue.ToString("C0") : "—";
        }

        public double ExposurePercent
        {
            // A zero or missing account value returns 0 rather than dividing by zero.
            get
            {
                var accountValue = Model.Account?.AccountValue ?? 0;
                if (accountValue == 0)
                    return 0;
                // Capped at 100: 5,000 exposure on a 20,000 account gives 25, while 30,000 would
                // give 150 and is shown as 100.
                return Math.Min(100, (double)Model.AbsExposure / accountValue * 100.0);
            }
        }

        // What this position is worth right now, as a share of the account - so leverage is visible.
        public double MarketValuePercent
        {
            get
            {
                // Also 0 for a closed row, and leverage above the account value is clipped at 100
                // by the same cap as ExposurePercent.
                var accountValue = Model.Account?.AccountValue ?? 0;
                if (accountValue == 0 || !IsOpen)
                    return 0;

                return Math.Min(100, (double)MarketValue / accountValue * 100.0);
            }
        }

        public decimal? ExitPrice
        {
            get => Model.LastExitPrice;
        }

        public decimal? DistFromExit
        {
            get => Model.DistanceFromExitPrice;
        }

        // The card's own single number: open shows the unrealized result, closed shows how far price has gone
        // since the position came out - which is where "did we get out too early?" lives.
        public string MetricText
        {
            get
            {
                // Open rows put the sign before the dollar sign, so -12.5 reads "-$12.50" and zero
                // reads "$0.00".
                if (IsOpen)
                {
                    var profit = UnrealizedProfit;
                    var sign = profit > 0 ? "+" : (profit < 0 ? "-" : "");
                    return sign + "$" + Math.Abs(profit).ToString("N2");
                }

                if (DistFromExit == null)
                    return "—";

                // For closed rows, 1.234 reads "+1.23%", a negative value keeps its own minus from
                // ToString, and 0 reads "0.00%".
                return (DistFromExit.Value > 0 ? "+" : "") + DistFromExit.Value.ToString("N2") + "%";
            }
        }

        public Visibility ClosedBadgeVisibility
        {
            // Exactly complementary to OpenOnlyVisibility, so one of the two badge groups is
            // always collapsed.
            get => IsOpen ? Visibility.Collapsed : Visibility.Visible;
        }

        public Visibility OpenOnlyVisibility
        {
            get => IsOpen ? Visibility.Visible : Visibility.Collapsed;
        }

        // What the card shows as "the price".
        public string CardPriceLabel { get => IsOpen ? "LAST" : "EXIT"; }

        public string CardPriceText
        {
            // Open rows reuse LastText, which already shows a dash when there is no price; closed
            // rows show the exit price or a dash.
            get => IsOpen
                ? LastText
                : (ExitPrice == null ? "—" : ExitPrice.Value.ToString("N2"));
        }

        // Open: what the position is worth now. Closed: how far price has travelled since.
        public string CardValueLabel { get => IsOpen ? "VALUE" : "SINCE EXIT"; }

        /// <summary>
        /// For a closed row, MetricText is the distance from exit, matching the "SINCE EXIT" label.
        /// </summary>
        public string CardValueText { get => IsOpen ? MarketValueText : MetricText; }

        /// <summary>
        /// Constant 0 for closed rows, so only open rows produce a changing value here.
        /// </summary>
        public decimal CardFlashValue { get => IsOpen ? Last : 0m; }

        /// <summary>
        /// The numeric counterpart of MetricText, with a missing exit distance read as 0.
        /// </summary>
        public decimal MetricValue { get => IsOpen ? UnrealizedProfit : (DistFromExit ?? 0m); }

        public string AccountName
        {
            // Returns "" rather than null, so Story's name comparison never matches a session
            // whose account is missing.
            get => Model.Account == null ? "" : Model.Account.Name;
        }

        public bool IsSim
        {
            // A row with no broker is treated as simulated, as is a broker whose internal code
            // equals "PAP".
            get => Model.Broker == null || Model.Broker.InternalCode() == "PAP";
        }

        public decimal Bid
        {
            get => Model.Bid;
        }

        public decimal Ask
        {
            get => Model.Ask;
        }

        public decimal? Spread
        {
            get
            {
                var bid = Model.Bid;
                var ask = Model.Ask;
                // Returns null when either side is missing or the quote is crossed; a locked quote
                // gives 0, and bid 10.01 with ask 10.03 gives 0.02.
                if (bid <= 0 || ask <= 0 || ask < bid)
                    return null;
                return ask - bid;
            }
        }

        public double? ChangeFromTheClose
        {
            // Change is measured from yesterday's close, not from entry.
            get
            {
                // When both prices are positive, the row computes the change itself (last 10.50
                // against close 10.00 gives 0.50); otherwise it falls back to the model's own
                // value.
                var last = Model.Last;
                var close = Model.YesterdayClose;
                if (last > 0 && close > 0)
                    return (double)(last - close);
                return Model.ChangeFromTheClose;
            }
        }

        public double? ChangeFromTheClosePercent
        {
            get
            {
                var last = Model.Last;
                var close = Model.YesterdayClose;
                // With the same numbers, (10.50 - 10.00) / 10.00 * 100 gives 5.0; a zero close
                // falls back to the model's value, so nothing is divided by zero.
                if (last > 0 && close > 0)
                    return (double)((last - close) / close) * 100.0;
                return Model.ChangeFromTheClosePercent;
            }
        }

        private static string Money(decimal value)
        {
            // Same converter the column cells use, so the card reads exactly like the grid.
            return (string)new MoneyConverter().Convert(value, null, null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new converter is created on every call; the card's colors therefore match the grid's,
        /// as long as both go through PnLBrushConverter.
        /// </summary>
        private static System.Windows.Media.Brush ColorFor(decimal value)
        {
            return (System.Windows.Media.Brush)new PnLBrushConverter().Convert(value, null, null, CultureInfo.InvariantCulture);
        }

        public string TodayProfitText
        {
            get => Money(TodayProfit);
        }

        public System.Windows.Media.Brush TodayProfitBrush
        {
            get => ColorFor(TodayProfit);
        }

        public string UnrealizedText
        {
            get => Money(UnrealizedProfit);
        }

        public System.Windows.Media.Brush UnrealizedBrush
        {
            get => ColorFor(UnrealizedProfit);
        }

        public string RealizedText
        {
            get => Money(RealizedProfit);
        }

        public System.Windows.Media.Brush RealizedBrush
        {
            get => ColorFor(RealizedProfit);
        }

        public string EntryText
        {
            get => Entry.ToString("N2");
        }

        public string LastText
        {
            // A zero or negative last price shows a dash.
            get => Last > 0 ? Last.ToString("N2") : "—";
        }

        public string QuantityText
        {
            get => Quantity.ToString("N0");
        }

        public string Monogram
        {
            // A null or empty symbol gives an empty monogram; "msft" would give "M".
            get => Model.Symbol?.Length > 0 ? Model.Symbol.Substring(0, 1).ToUpperInvariant() : string.Empty;
        }

        public ImageSource Logo
        {
            // Exactly the converter the symbol column uses, so the card can never show another name's face.
            get => (ImageSource)new SymbolLogoConverter().Convert(Model.Symbol, null, null, CultureInfo.InvariantCulture);
        }

        private decimal GainAgainst
        {
            // The price the trade finished at, once it is flat.
            get => IsOpen ? Last : (ExitPrice ?? 0m);
        }

        // How far the trade has gone, as a percentage of where it opened.
        public decimal GainPercent
        {
            get
            {
                // Returns 0 when either price is missing, so callers must check HasGain to tell a
                // real zero from an absent one.
                if (Entry <= 0 || GainAgainst <= 0)
                    return 0;

                var move = (GainAgainst - Entry) / Entry * 100m;
                // Entry 20 with price 21 gives +5 for a long and -5 for a short; only an explicit
                // false flips the sign, so an unknown direction counts as long.
                return IsLong == false ? -move : move;
            }
        }

        // Only on a row that actually has both a price of its own and a reference to measure against.
        // A missing one must stay absent, not masquerade as a real 0.00.
        private bool HasGain
        {
            get => Entry > 0 && GainAgainst > 0;
        }

        public string GainPercentText
        {
            // A gain of exactly zero reads "+0.00%", because the plus sign is added for values at
            // or above zero.
            get => HasGain ? (GainPercent >= 0 ? "+" : "") + GainPercent.ToString("N2") + "%" : "—";
        }

        // Percentages and dollars are both colored; only this one gets a direction arrow.
        // Without it "+0.41%" and "3.97%" look like the same kind of thing.
        public string GainArrow
        {
            // A zero gain gets the up arrow, matching the "+" in GainPercentText.
            get => HasGain ? (GainPercent >= 0 ? "▲" : "▼") : "";
        }

        public System.Windows.Media.Brush GainPercentBrush
        {
            // Unlike the text, this brush is computed even when HasGain is false, using the
            // fallback 0.
            get => ColorFor(GainPercent);
        }

        // The arrow's box is tinted by what it says, so the whole % cell reads as win or loss at a glance.
        public System.Windows.Media.Brush GainPillBrush
        {
            get => IsOpen ? Pill(GainPercent) : System.Windows.Media.Brushes.Transparent;
        }

        public System.Windows.Media.Brush TodayPillBrush
        {
            get => IsOpen ? Pill(TodayProfit) : System.Windows.Media.Brushes.Transparent;
        }

        private static System.Windows.Media.Brush Pill(decimal value)
        {
            // Zero values, and converter results that are not solid brushes, give no tint.
            if (0 == value || !(ColorFor(value) is System.Windows.Media.SolidColorBrush solid))
                return System.Windows.Media.Brushes.Transparent;

            var color = solid.Color;
            // Keeps the converter's hue but sets alpha to 0x33, which is 51 of 255, about 20%
            // opacity.
            var brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x33, color.R, color.G, color.B));
            // A frozen brush cannot be modified, and WPF can share it across threads.
            brush.Freeze();
            return brush;
        }

        public double? RelativeVolume
        {
            // Reads a per-symbol column value from the engine by symbol and column name; null
            // means the engine has no value.
            get => BrokeragePlusV2Engine.SymbolColumnValue(Model.Symbol, "RV");
        }

        public string RelativeVolumeText
        {
            // 1.847 reads "1.85x".
            get => RelativeVolume is double value ? value.ToString("N2") + "x" : "—";
        }

        public double? ChangeFiveMinutes
        {
            get => BrokeragePlusV2Engine.SymbolColumnValue(Model.Symbol, "PUp5");
        }

        public double? ChangeFifteenMinutes
        {
            get => BrokeragePlusV2Engine.SymbolColumnValue(Model.Symbol, "PUp15");
        }

        // The percentage above applied to the last price: how much a share moved over that window,
        // in dollars.
        public decimal? ChangeFiveMinutesDollars
        {
            get => Money(ChangeFiveMinutes);
        }

        public decimal? ChangeFifteenMinutesDollars
        {
            get => Money(ChangeFifteenMinutes);
        }

        // This row's own last print, never the last price of whatever symbol is in focus.
        private decimal? Money(double? percent)
        {
            var last = Model.Last;

            return percent != null && last > 0
                ? last * (decimal)percent.Value / 100.0m
                : (decimal?)null;
        }

        public string ChangeFiveMinutesText
        {
            get => Percent(ChangeFiveMinutes);
        }

        public string ChangeFifteenMinutesText
        {
            get => Percent(ChangeFifteenMinutes);
        }

        public string ChangeFiveMinutesDollarsText
        {
            get => Dollars(ChangeFiveMinutesDollars);
        }

        public string ChangeFifteenMinutesDollarsText
        {
            get => Dollars(ChangeFifteenMinutesDollars);
        }

        private static string Percent(double? value)
        {
            // The three format sections cover positive, negative and zero: 1.5 reads "+1.50%",
            // -0.25 reads "-0.25%", and 0 reads "0.00%".
            return value == null ? "—" : value.Value.ToString("+0.00;-0.00;0.00") + "%";
        }

        private static string Dollars(decimal? value)
        {
            // Uses the same three-section format without the percent sign, so 1.00 reads "+1.00".
            return value == null ? "—" : value.Value.ToString("+0.00;-0.00;0.00");
        }

        public string StrategyName
        {
            get => Model.StrategyName ?? "";
        }

        public string GroupName
        {
            get => PositionLabels.GroupOf(Model);
        }

        public decimal PositionPlusMinus
        {
            get => Model.PositionPlusMinus;
        }

        public double PositionPlusMinusPercent
        {
            get => Model.PositionPlusMinusPercent;
        }

        public decimal MaxProfit
        {
            get => Model.MaxProfit;
        }

        public decimal MinProfit
        {
            get => Model.MinProfit;
        }

        public decimal RealizedProfit
        {
            get => Model.RealizedProfit;
        }

        public decimal TotalProfit
        {
            // A missing unrealized profit counts as 0, so a flat row's total equals its realized
            // profit.
            get => (Model.UnrealizedProfit ?? 0m) + Model.RealizedProfit;
        }

        public decimal? Downside
        {
            get => Model.Downside;
        }

        public decimal? Upside
        {
            get => Model.Upside;
        }

        public decimal? DistanceFromExitPrice
        {
            get => Model.DistanceFromExitPrice;
        }

        public string EntryMethod
        {
            get => Model.EntryMethod;
        }

        public double? SmartStop
        {
            get => Model.SmartStop;
        }

        public decimal? StopDistance
        {
            get => Model.StopLossDistance;
        }

        public decimal? TargetPrice
        {
            get => Model.TargetPrice;
        }

        public decimal? TargetDistance
        {
            get => Model.TargetPriceDistance;
        }

        public double TodayProfitPercent
        {
            get => Model.TodayProfitPercent;
        }

        public decimal? TrailingStopPrice
        {
            get => Model.TrailingStopPrice;
        }

        public DateTime EntryTime
        {
            get => Model.Created;
        }

        public DateTime? ExitTime
        {
            get => Model.LastExitTime;
        }
    }

    /// <summary>
    /// An immutable label and value pair; both values are fixed in the constructor.
    /// </summary>
    public class OrderDetailSegment
    {
        public string Label { get; }
        public string Value { get; }

        public OrderDetailSegment(string label, string value)
        {
            Label = label;
            Value = value;
        }
    }
}
