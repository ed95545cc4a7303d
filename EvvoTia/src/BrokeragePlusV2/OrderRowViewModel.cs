using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace EvvoTia.BrokeragePlusV2 {
    /// <summary>
    /// The per-row presentation layer over a <see cref="TradeOrder"/>: it forwards the
    /// model's property changes and exposes pre-formatted display strings and brushes so the
    /// row templates can bind directly.
    /// </summary>
    public class OrderRowViewModel : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public TradeOrder Model { get; }

        private bool _isSelected;
        private bool _isDetailExpanded;

        public OrderRowViewModel(TradeOrder model) {
            Model = model;
            Model.PropertyChanged += Model_PropertyChanged;
        }

        public void Detach() {
            Model.PropertyChanged -= Model_PropertyChanged;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Any model change may have moved a display-only derived value (Status drives the
            // pill; FilledShares/OriginalShares drive the fill-progress ratio and bar widths;
            // FilledPrice drives the Avg Fill cell; and so on) — raise an empty-name
            // PropertyChanged so every binding recomputes, not just those whose names match a
            // raw model field.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// The privacy blur for this order's account, evaluated against the current privacy
        /// state at read time.
        /// </summary>
        public Effect PrivacyEffect => Privacy.EffectFor(Model.Account);

        /// <summary>
        /// The account's display name as the current privacy state allows it to be shown.
        /// </summary>
        public string ShownAccountName => Privacy.ShownName(Model.Account);

        /// <summary>
        /// Called whenever the privacy state changes, so the privacy-dependent properties
        /// re-evaluate against the new state.
        /// </summary>
        public void RaisePrivacyChanged() {
            // These three are the only members that read the privacy state; MetaText is included
            // because it embeds ShownAccountName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrivacyEffect)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShownAccountName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MetaText)));
        }

        public string Symbol => Model.Symbol;

        public string Side => Model.Buy ? "Buy" : "Sell";
        public bool IsBuy => Model.Buy;
        public decimal Shares => Model.Shares;
        public TradeOrderStatus Status => Model.Status;
        public string AccountName => Model.Account == null ? "" : Model.Account.Name;
        public string StrategyName => Model.TradingStrategy == null ? "" : Model.TradingStrategy.Name;

        /// <summary>
        /// Whether the order is still live — only live rows are selectable.
        /// </summary>
        public bool IsLive => Model.IsLive;

        public bool IsSelectable => IsLive;

        /// <summary>
        /// Only a live row ever reads as selected: the stored flag is masked by
        /// <see cref="IsSelectable"/>.
        /// </summary>
        public bool IsSelected {
            // The stored flag survives a row going non-live, so if the order stops being live it
            // simply stops reading as selected without clearing _isSelected.
            get => _isSelected && IsSelectable;
            set {
                // Compares the raw flag, not the masked getter, so setting true on a non-live row
                // still stores it and raises once.
                if (_isSelected == value) {
                    return;
                }
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// Whether this row's inline detail strip is expanded.
        /// </summary>
        public bool IsDetailExpanded {
            get => _isDetailExpanded;
            set {
                if (_isDetailExpanded == value) {
                    return;
                }
                _isDetailExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDetailExpanded)));
                // DetailVisibility and DetailRingBackground derive only from the expanded flag, so
                // they must be raised here as the model forwarder never covers this view-model
                // state.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailVisibility)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailRingBackground)));
            }
        }

        /// <summary>
        /// The fill-progress bar is shown only for a partially filled order.
        /// </summary>
        public bool ShowFillProgress => Model.Status == TradeOrderStatus.PartiallyFilled;

        /// <summary>Star-sized column width: the filled portion's share of the bar.</summary>
        public GridLength FilledStarWidth => new GridLength(FillFraction, GridUnitType.Star);

        /// <summary>Star-sized column width: the unfilled portion.</summary>
        public GridLength UnfilledStarWidth => new GridLength(1 - FillFraction, GridUnitType.Star);

        private double FillFraction {
            get {
                // A zero or negative original quantity yields an empty bar rather than a division
                // by zero or a negative star width.
                if (Model.OriginalShares <= 0) {
                    return 0;
                }
                // Example: 250 filled of 1,000 gives 0.25, so the filled column takes 0.25* and
                // the unfilled 0.75*; overfills clamp to 1 and negative fills to 0.
                double fraction = (double)Model.FilledShares / (double)Model.OriginalShares;
                if (fraction < 0) {
                    return 0;
                }
                return fraction > 1 ? 1 : fraction;
            }
        }

        /// <summary>Friendly status pill text — "Cancel Pending" reads as just "Canceled".</summary>
        public string FriendlyStatus {
            get {
                switch (Model.Status) {
                    case TradeOrderStatus.Filled:
                        return "Filled";
                    case TradeOrderStatus.PartiallyFilled:
                        return "Partial";
                    case TradeOrderStatus.PendingCancel:
                    case TradeOrderStatus.Canceled:
                        return "Canceled";
                    case TradeOrderStatus.Rejected:
                        return "Rejected";
                    // Any status not listed, including new or working states, falls through to
                    // "Working".
                    default:
                        return "Working";
                }
            }
        }

        /// <summary>"Market" / "Limit" / "Stop" / "Stop Limit" / "Trailing Stop", else "Unknown".</summary>
        public string TypeLabel {
            get {
                TradeType type = Model.TradeType;
                if (type == TradeType.Market) {
                    return "Market";
                }
                if (type == TradeType.Limit) {
                    return "Limit";
                }
                if (type == TradeType.Stop) {
                    return "Stop";
                }
                if (type == TradeType.StopLimit) {
                    return "Stop Limit";
                }
                if (type == TradeType.TrailingStop) {
                    return "Trailing Stop";
                }
                return "Unknown";
            }
        }

        /// <summary>The order's time in force, with "+" appended when the strategy's
        /// <see cref="TradingStrategy.OutsideRth"/> is on.</summary>
        public string TimeInForceText {
            get {
                string tif = Model.TimeInForce;
                // A null strategy counts as regular hours, so no "+" is appended.
                bool extended = Model.TradingStrategy?.OutsideRth == true;
                return tif + (extended ? "+" : "");
            }
        }

        /// <summary>"Type · TIF · Account".</summary>
        public string MetaText => TypeLabel + " · " + TimeInForceText + " · " + ShownAccountName;

        /// <summary>
        /// "Type · TIF · " — everything in MetaText EXCEPT the account name — so the row's own
        /// template can lay the account name out separately.
        /// </summary>
        public string MetaPrefixText => TypeLabel + " · " + TimeInForceText + " · ";

        /// <summary>"h:mm:ss tt" of the order's last update.</summary>
        public string UpdatedText => Model.Updated.ToString("h:mm:ss tt");

        public string OpenedText => Model.Created.ToString("h:mm:ss tt");

        /// <summary>
        /// True when the order carries an error reason.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(Model.ErrorReason);
        public string ErrorText => Model.ErrorReason;

        /// <summary>
        /// &mdash; until the order is Canceled or Cancel Pending; then the Updated time,
        /// which stands in as the cancel timestamp.
        /// </summary>
        public string CanceledText =>
            Model.Status == TradeOrderStatus.Canceled || Model.Status == TradeOrderStatus.PendingCancel
                ? Model.Updated.ToString("h:mm:ss tt")
                : "—";

        /// <summary>
        /// The time in force text, noting when a GTD order has no expiration time.
        /// </summary>
        public string TimeInForceDetailText => Model.TimeInForce == "GTD" && !Model.GoodUntilTime.HasValue
            ? TimeInForceText + " · Expiration not supplied"
            : TimeInForceText;

        /// <summary>Remaining shares (Qty minus FilledShares) — the detail strip's "Remaining" cell.</summary>
        public string RemainingText =>
            (Model.OriginalShares - Model.FilledShares).ToString("N0") + " shares"
            + (IsLive ? "" : " · Order closed");

        /// <summary>
        /// The collapsed row's detail segments — Filled / Avg Fill always; Limit and Stop only
        /// when the order carries those prices.
        /// </summary>
        public List<OrderDetailSegment> DetailSegments {
            get {
                // A fresh list is built on every read, so each empty-name refresh hands the
                // template a new collection.
                var list = new List<OrderDetailSegment> {
                    new OrderDetailSegment("Filled", Model.FilledShares.ToString("N0") + " / " + Model.OriginalShares.ToString("N0")),
                    new OrderDetailSegment("Avg fill", Model.FilledShares > 0 ? "$" + Model.FilledPrice.ToString("N4") : "—"),
                };
                if (Model.LimitPrice.HasValue) {
                    list.Add(new OrderDetailSegment("Limit", "$" + Model.LimitPrice.Value.ToString("N4")));
                }
                if (Model.StopPrice.HasValue) {
                    list.Add(new OrderDetailSegment("Stop", "$" + Model.StopPrice.Value.ToString("N4")));
                }
                return list;
            }
        }

        /// <summary>Side pill brushes.</summary>
        public Brush SideBadgeBackground =>
            (Brush)new OrderSideBadgeBgConverter().Convert(IsBuy, null, null, CultureInfo.CurrentCulture);
        public Brush SideBadgeForeground =>
            (Brush)new OrderSideBadgeFgConverter().Convert(IsBuy, null, null, CultureInfo.CurrentCulture);

        /// <summary>Status pill brushes.</summary>
        public Brush StatusBadgeBackground =>
            (Brush)new OrderStatusBadgeBrushConverter().Convert(Status, null, null, CultureInfo.CurrentCulture);
        public Brush StatusForeground =>
            (Brush)new OrderStatusBrushConverter().Convert(Status, null, null, CultureInfo.CurrentCulture);

        public string FilledQtyText => Model.FilledShares.ToString("N0") + " / " + Model.OriginalShares.ToString("N0");
        public string AvgFillText => Model.FilledShares > 0 ? "$" + Model.FilledPrice.ToString("N4") : "—";
        public string LimitText => Model.LimitPrice.HasValue ? "$" + Model.LimitPrice.Value.ToString("N4") : "—";
        public string StopPriceText => Model.StopPrice.HasValue ? "$" + Model.StopPrice.Value.ToString("N4") : "—";

        /// <summary>
        /// Whether this row's detail is showing — driven entirely by <see cref="IsDetailExpanded"/>.
        /// </summary>
        public System.Windows.Visibility DetailVisibility => IsDetailExpanded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        /// <summary>
        /// The expanded row's highlight: the theme's AccentBrushSelect, else transparent.
        /// </summary>
        public Brush DetailRingBackground => IsDetailExpanded ? ThemePalette.Current["AccentBrushSelect"] : Brushes.Transparent;

        /// <summary>
        /// Expanded detail's cells: Opened / Last updated / Canceled / Time in force / Remaining.
        /// </summary>
        public List<OrderDetailSegment> ExpandedDetail =>
            new List<OrderDetailSegment> {
                new OrderDetailSegment("Opened", OpenedText),
                new OrderDetailSegment("Last updated", UpdatedText),
                new OrderDetailSegment("Canceled", CanceledText),
                new OrderDetailSegment("Time in force", TimeInForceDetailText),
                new OrderDetailSegment("Remaining", RemainingText),
            };
    }
}
