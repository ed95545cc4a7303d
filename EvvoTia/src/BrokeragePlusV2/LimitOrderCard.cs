/*
 * Shows one resting limit order as a WPF card and lets the user nudge its limit, send the change,
 * cancel it with a two-click confirm, or jump to a marketable price with a hold-to-confirm button.
 * The owner pushes snapshots through Update. The card keeps its own edit state (the pending limit,
 * the armed cancel and the status line) across snapshots with the same Key, and drops it when the
 * Key changes. Every edit path ends in Refresh, which rebuilds text, visibility and enabled flags
 * from the snapshot plus that edit state. Broker actions leave through the Func callbacks, and the
 * string each one returns becomes the status line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A plain snapshot filled by the caller. The card only reads its fields and never writes them,
    /// so each Update needs a fresh or refilled instance.
    /// </summary>
    internal sealed class LimitOrderCardData
    {
        /// <summary>
        /// Identity of the order. Update compares it with the previous snapshot's Key to decide
        /// whether pending edits still apply.
        /// </summary>
        public string Key;
        /// <summary>
        /// When set, the card shows a "Was:" head and GhostText in place of the live lines, and
        /// hides the adjust panel entirely.
        /// </summary>
        public bool Ghost;
        public string GhostText;
        public string HeadOverride;     // a tombstone's reason line
        public bool IsBuy;
        public decimal Shares;
        public decimal Limit;
        public string Symbol;
        /// <summary>
        /// Null means there is no live price. Nudge then receives null, and the pending line omits
        /// the percent distance.
        /// </summary>
        public decimal? Last;
        /// <summary>
        /// The order's age is Now minus Placed, and it is shown only when PlacedKnown is true.
        /// </summary>
        public DateTime Placed, Now;
        public DateTime? MarketNow;
        public bool PlacedKnown;        // false when our ledger does not see it
        public string TimeInForce, Strategy;
        public bool OutsideRth, Adjustable;
        public DateTime? GoodUntil;
        /// <summary>
        /// Null hides the fill-now button and makes its confirm a no-op.
        /// </summary>
        public decimal? FillNowPrice;
    }

    internal sealed class LimitOrderCard : Border
    {
        private readonly TextBlock _head, _strategy, _away, _life, _placed, _pending, _status;
        private readonly StackPanel _adjust;
        private readonly Button _further, _closer, _send, _reset, _cancel;
        private readonly HoldToConfirmButton _fillNow;
        /// <summary>
        /// Called with FillNowPrice once a hold completes. A null delegate or a null result leaves
        /// the status line empty.
        /// </summary>
        public Func<decimal, string> FillNowRequested;
        /// <summary>
        /// Cache key of the last header (text, symbol and whether a symbol handler exists), so the
        /// header's inlines are rebuilt only when one of those changes.
        /// </summary>
        private string _headShown;

        /// <summary>
        /// Shared by all cards and parsed once, on the first Pill call.
        /// </summary>
        private static ControlTemplate _pillTemplate;
        private static ControlTemplate _primaryTemplate;

        private LimitOrderCardData _data;
        /// <summary>
        /// Null means no edit. Step keeps it from ever holding the order's current limit, so a
        /// non-null value normally means a real change.
        /// </summary>
        private decimal? _newLimit;
        /// <summary>
        /// The first Cancel click only arms this flag, and the second click sends. A nudge, a
        /// fill-now or a new order disarms it.
        /// </summary>
        private bool _cancelArmed;

        // True while a new limit is pending or a cancel is armed.
        public bool Holding { get { return _newLimit.HasValue || _cancelArmed; } }

        public Func<decimal, string> SendRequested;
        public Func<string> CancelRequested;
        public Action<string> SymbolClicked;

        public LimitOrderCard()
        {
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(8);
            Padding = new Thickness(12, 10, 12, 10);
            Width = 300;
            SetResourceReference(BackgroundProperty, "ChromeBrush");
            SetResourceReference(BorderBrushProperty, "LineBrush");

            _head = Line(13, "TextBrush", FontWeights.SemiBold);
            _strategy = Line(11, "AccentBrush", FontWeights.SemiBold);
            _strategy.Margin = new Thickness(0, 2, 0, 0);
            _away = Line(11.5, "TextBrush");
            _away.Margin = new Thickness(0, 5, 0, 0);
            _life = Line(11, "TextMutedBrush");
            _life.Margin = new Thickness(0, 3, 0, 0);
            _placed = Line(11, "TextDimBrush");
            _placed.Margin = new Thickness(0, 3, 0, 0);

            var adjustHead = Line(9, "TextDimBrush", FontWeights.SemiBold);
            adjustHead.Text = "ADJUST";
            adjustHead.Margin = new Thickness(0, 10, 0, 5);

            _further = Pill("‹ Further", "Move the limit away from the price");
            _closer = Pill("Closer ›", "Move the limit toward the price");
            _further.Click += (s, e) => Step(false);
            _closer.Click += (s, e) => Step(true);
            var step = new StackPanel { Orientation = Orientation.Horizontal };
            step.Children.Add(_further);
            step.Children.Add(_closer);

            _fillNow = new HoldToConfirmButton(strongBrush: "AccentBrush", softBrush: "AccentBrushSoft")
            {
                ToolTip = "Press and hold: the limit moves just past the quote, so it fills now - a marketable limit, never more than 0.5% through"
            };
            _fillNow.Confirmed += () =>
            {
                // The latest snapshot may have dropped the fill-now price after the hold began, so
                // the price is checked again at confirm time.
                if (_data == null || !_data.FillNowPrice.HasValue) return;
                // A fill-now supersedes any nudged limit and any armed cancel, so both are cleared
                // before the callback runs.
                _newLimit = null; _cancelArmed = false;
                _status.Text = FillNowRequested?.Invoke(_data.FillNowPrice.Value) ?? "";
                Refresh();
            };
            step.Children.Add(_fillNow);

            _pending = Line(11.5, "TextBrush", FontWeights.SemiBold);
            _pending.Margin = new Thickness(0, 6, 0, 0);

            _send = Pill("Send", "Send the new limit to the broker", primary: true);
            _reset = Pill("Reset", "Keep the limit as it is");
            _cancel = Pill("Cancel order", "Cancel this order");
            _send.Click += (s, e) => Send();
            // Reset clears only the pending limit; an armed cancel stays armed.
            _reset.Click += (s, e) => { _newLimit = null; _status.Text = ""; Refresh(); };
            // The pill template binds its text colour to Foreground, so this recolours only the
            // cancel label.
            _cancel.Click += (s, e) => Cancel(); _cancel.SetResourceReference(Control.ForegroundProperty, "LossBrush");

            // With LastChildFill off, Cancel is docked to the right edge and Send and Reset stay
            // packed on the left.
            var commit = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 6, 0, 0) };
            DockPanel.SetDock(_cancel, Dock.Right);
            commit.Children.Add(_cancel);
            commit.Children.Add(_send);
            commit.Children.Add(_reset);

            _status = Line(11, "TextMutedBrush");
            _status.Margin = new Thickness(0, 4, 0, 0);

            _adjust = new StackPanel();
            var rule = new Border { Height = 1, Margin = new Thickness(0, 9, 0, 0) };
            rule.SetResourceReference(BackgroundProperty, "LineBrush");
            _adjust.Children.Add(rule);
            _adjust.Children.Add(adjustHead);
            _adjust.Children.Add(step);
            _adjust.Children.Add(_pending);
            _adjust.Children.Add(commit);
            _adjust.Children.Add(_status);

            var panel = new StackPanel();
            panel.Children.Add(_head);
            panel.Children.Add(_strategy);
            panel.Children.Add(_away);
            panel.Children.Add(_life);
            panel.Children.Add(_placed);
            panel.Children.Add(_adjust);
            Child = panel;
        }

        private static TextBlock Line(double size, string brush, FontWeight? weight = null)
        {
            var block = new TextBlock { FontSize = size, TextWrapping = TextWrapping.Wrap };
            if (weight.HasValue) block.FontWeight = weight.Value;
            block.SetResourceReference(TextBlock.ForegroundProperty, brush);
            return block;
        }

        private static Button Pill(string text, string tip, bool primary = false)
        {
            // Both templates are built together on the first call, so the primary one exists
            // whenever the normal one does.
            if (_pillTemplate == null)
            {
                _pillTemplate = (ControlTemplate)XamlReader.Parse(
                    "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
                    "<Border x:Name='b' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' CornerRadius='11' BorderThickness='1' Padding='10,3'" +
                    " Background='{DynamicResource SurfaceBrush}' BorderBrush='{DynamicResource LineBrush}'>" +
                    "<ContentPresenter TextElement.Foreground='{TemplateBinding Foreground}' TextElement.FontSize='11' /></Border>" +
                    "<ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='Opacity' Value='0.85' /></Trigger>" +
                    "<Trigger Property='IsEnabled' Value='False'><Setter TargetName='b' Property='Opacity' Value='0.35' /></Trigger></ControlTemplate.Triggers></ControlTemplate>");

                _primaryTemplate = (ControlTemplate)XamlReader.Parse(
                    "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
                    "<Border x:Name='b' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' CornerRadius='11' BorderThickness='1' Padding='14,3'" +
                    " Background='{DynamicResource AccentBrush}' BorderBrush='{DynamicResource AccentBrush}'>" +
                    "<ContentPresenter TextElement.Foreground='{DynamicResource BgBrush}' TextElement.FontSize='11' TextElement.FontWeight='SemiBold' /></Border>" +
                    "<ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='Opacity' Value='0.85' /></Trigger>" +
                    "<Trigger Property='IsEnabled' Value='False'><Setter TargetName='b' Property='Opacity' Value='0.35' /></Trigger></ControlTemplate.Triggers></ControlTemplate>");
            }

            // Focusable is off, so clicking a pill does not take keyboard focus away from the rest
            // of the window.
            var b = new Button { Content = text, ToolTip = tip, Template = primary ? _primaryTemplate : _pillTemplate,
                Margin = new Thickness(0, 0, 6, 0), Cursor = Cursors.Hand, Focusable = false };
            // The primary template fixes its text colour through BgBrush, so only normal pills get
            // a Foreground resource.
            if (!primary) b.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            return b;
        }

        public void Update(LimitOrderCardData data)
        {
            // A null snapshot is ignored, and the card keeps showing the previous one.
            if (data == null) return;
            bool newOrder = _data == null || _data.Key != data.Key;
            if (newOrder) { _newLimit = null; _cancelArmed = false; _status.Text = ""; }
            _data = data;
            Refresh();
        }

        private void Refresh()
        {
            var d = _data;
            if (d == null) return;

            string spoken = LimitOrderMatrixMath.TooltipHead(d.IsBuy, d.Shares, d.Symbol, d.Limit);
            // HeadOverride wins over everything; otherwise a ghost gets the spoken head prefixed
            // with "Was: ".
            SetHead(!string.IsNullOrEmpty(d.HeadOverride) ? d.HeadOverride : d.Ghost ? "Was: " + spoken : spoken, d.Symbol);

            Set(_strategy, d.Strategy);
            _strategy.Visibility = string.IsNullOrEmpty(_strategy.Text) ? Visibility.Collapsed : Visibility.Visible;

            if (d.Ghost)
            {
                Set(_away, d.GhostText);
                Set(_life, "");
                Set(_placed, "");
            }
            else
            {
                Set(_away, LimitOrderMatrixMath.AwayText(d.IsBuy, d.Limit, d.Last));
                Set(_life, LimitOrderMatrixMath.LifeText(d.TimeInForce, d.OutsideRth, d.GoodUntil, d.Now, d.MarketNow));
                // With PlacedKnown false and 100 shares at a 12.50 limit, this reads "Placed
                // before this connection  ·  " followed by DollarsText of 1250 and " in the
                // order".
                Set(_placed, (d.PlacedKnown ? "Placed " + LimitOrderMatrixMath.AgeText(d.Now - d.Placed) : "Placed before this connection")
                             + "  ·  " + LimitOrderMatrixMath.DollarsText(d.Shares * d.Limit) + " in the order");
            }

            _life.Visibility = string.IsNullOrEmpty(_life.Text) ? Visibility.Collapsed : Visibility.Visible;
            _placed.Visibility = string.IsNullOrEmpty(_placed.Text) ? Visibility.Collapsed : Visibility.Visible;

            _adjust.Visibility = d.Adjustable && !d.Ghost ? Visibility.Visible : Visibility.Collapsed;
            // Nudges step from the pending limit when there is one, so each button is disabled
            // once Nudge can take no further step from where the edit currently stands.
            decimal basis = _newLimit ?? d.Limit;
            _closer.IsEnabled = LimitOrderMatrixMath.Nudge(d.IsBuy, basis, d.Last, closer: true) != null;
            _further.IsEnabled = LimitOrderMatrixMath.Nudge(d.IsBuy, basis, d.Last, closer: false) != null;

            _fillNow.Visibility = d.FillNowPrice.HasValue ? Visibility.Visible : Visibility.Collapsed;
            // A buy's marketable limit is a ceiling and a sell's is a floor, hence ≤ or ≥ before
            // the price.
            if (d.FillNowPrice.HasValue)
                _fillNow.Text = "Fill now  " + (d.IsBuy ? "≤ " : "≥ ") + LimitOrderMatrixMath.PriceText(d.FillNowPrice.Value);

            // A pending limit equal to the order's own limit counts as no change, and Send and
            // Reset are hidden.
            bool pending = _newLimit.HasValue && _newLimit.Value != d.Limit;
            if (pending)
            {
                // The sign decides the wording. A DistancePercent of -0.34 prints as "0.3%
                // through", and 0 or more prints as "away".
                double? away = d.Last.HasValue ? LimitOrderMatrixMath.DistancePercent(d.IsBuy, _newLimit.Value, d.Last.Value) : null;
                Set(_pending, "New limit " + LimitOrderMatrixMath.PriceText(_newLimit.Value)
                    + (away == null ? "" : "  ·  " + Math.Abs(away.Value).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)
                        + (away.Value >= 0 ? "% away" : "% through")));
            }
            _pending.Visibility = pending ? Visibility.Visible : Visibility.Collapsed;
            _send.IsEnabled = pending;
            _send.Visibility = pending ? Visibility.Visible : Visibility.Collapsed;
            _reset.Visibility = pending ? Visibility.Visible : Visibility.Collapsed;
            _cancel.Content = _cancelArmed ? "Yes, cancel it" : "Cancel order";

            // Runs last, because every path that changes the status text calls Refresh afterwards.
            _status.Visibility = string.IsNullOrEmpty(_status.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Null is treated as empty, and the text is assigned only when it differs, which avoids
        /// redundant text changes on every Refresh.
        /// </summary>
        private static void Set(TextBlock block, string text)
        {
            if (block.Text != (text ?? "")) block.Text = text ?? "";
        }

        // Inlines, so the ticker can be a button while the rest stays a header.
        private void SetHead(string text, string symbol)
        {
            text = text ?? "";
            // Whether a symbol handler exists is part of the key, so attaching one later rebuilds
            // the header with the ticker as a link.
            string key = text + "|" + symbol + "|" + (SymbolClicked != null);
            if (key == _headShown) return;
            _headShown = key;

            _head.Inlines.Clear();
            // A negative index, or no handler at all, renders the whole head as one plain run.
            int at = SymbolClicked == null ? -1 : LimitOrderMatrixMath.SymbolAt(text, symbol);
            if (at < 0) { _head.Inlines.Add(new Run(text)); return; }

            // For "Buy 100 XYZ at 12.50" with symbol "XYZ", at is 8. That gives the run "Buy 100
            // ", the link "XYZ", then the run " at 12.50".
            if (at > 0) _head.Inlines.Add(new Run(text.Substring(0, at)));
            var link = new Hyperlink(new Run(symbol)) { Cursor = Cursors.Hand, Focusable = false,
                ToolTip = "Show " + symbol + " on the linked charts and in the ticket" };
            link.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
            // The handler is read again at click time, because it may have been cleared after this
            // link was built.
            link.Click += (s, e) => { if (SymbolClicked != null) SymbolClicked(symbol); };
            _head.Inlines.Add(link);
            _head.Inlines.Add(new Run(text.Substring(at + symbol.Length)));
        }

        private void Step(bool towardMarket)
        {
            if (_data == null) return;
            // Steps from the pending limit if there is one, else from the order's limit. A null
            // result means no step is possible, and the state is left untouched.
            decimal? nudged = LimitOrderMatrixMath.Nudge(_data.IsBuy, _newLimit ?? _data.Limit, _data.Last, towardMarket);
            if (nudged == null) return;
            // Stepping back onto the order's own limit clears the edit, so Send and Reset
            // disappear instead of offering a no-op change.
            _newLimit = nudged.Value == _data.Limit ? null : nudged;
            _cancelArmed = false;
            _status.Text = "";
            Refresh();
        }

        private void Send()
        {
            // Without a pending limit there is nothing to send.
            if (_data == null || !_newLimit.HasValue) return;
            _status.Text = SendRequested?.Invoke(_newLimit.Value) ?? "";
            // The edit is cleared whatever the callback returned, so the card shows the snapshot's
            // limit until a newer snapshot arrives.
            _newLimit = null;
            Refresh();
        }

        private void Cancel()
        {
            if (_data == null) return;
            if (!_cancelArmed)
            {
                // The first click only relabels the button as "Yes, cancel it" and drops any
                // pending limit, so the confirm never carries a stale edit.
                _cancelArmed = true;
                _newLimit = null;
                _status.Text = "";
                Refresh();
                return;
            }
            // The flag is disarmed before the callback runs, so the label returns to "Cancel
            // order" whatever the result.
            _cancelArmed = false;
            _status.Text = CancelRequested?.Invoke() ?? "";
            Refresh();
        }
    }
}
