using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// One gesture's answer: its outcome, the message to show, and the symbol, account and exit it
    /// concerns, so the band can judge severity without parsing the wording.
    /// </summary>
    public sealed class RapidActionReport
    {
        public readonly RapidActionOutcome Outcome;
        public readonly string Message;
        public readonly string Symbol;
        public readonly string AccountKey;
        public readonly TradeOrderSource Source;

        public RapidActionReport(RapidActionOutcome outcome, string message,
            string symbol = null, string accountKey = null, TradeOrderSource source = default(TradeOrderSource))
        {
            Outcome = outcome;
            // Null text fields become "", so the Length checks elsewhere never meet null.
            Message = message ?? "";
            Symbol = symbol ?? "";
            AccountKey = accountKey ?? "";
            Source = source;
        }

        public static RapidActionReport Nothing()
        {
            return new RapidActionReport(RapidActionOutcome.NothingToDo, "");
        }

        public static RapidActionSeverity SeverityOf(RapidActionOutcome outcome)
        {
            switch (outcome)
            {
                case RapidActionOutcome.NothingToDo:
                    // Nothing armed and nothing working: nothing to say.
                    return RapidActionSeverity.Silent;

                case RapidActionOutcome.Sent:
                    // A sent exit needs no further word here.
                    return RapidActionSeverity.Silent;

                case RapidActionOutcome.AlreadyPending:
                    return RapidActionSeverity.Note;

                case RapidActionOutcome.SentWithOrdersStillWorking:
                    // Sent, but orders are still working behind it.
                    return RapidActionSeverity.Warning;

                case RapidActionOutcome.Refused:
                    // Nothing was sent and the position stayed where it was.
                    return RapidActionSeverity.Warning;

                case RapidActionOutcome.RefusedAfterCancels:
                    // Refused after some cancels had already gone out.
                    return RapidActionSeverity.Alarm;

                // An outcome not listed above is shown as the most severe.
                default:
                    return RapidActionSeverity.Alarm;
            }
        }

        public RapidActionSeverity Severity
        {
            get { return SeverityOf(Outcome); }
        }

        /// <summary>
        /// Whether the report has something to show: a severity above silent and a message.
        /// </summary>
        public bool WorthShowing
        {
            // The message must also be non-empty, so a Warning with an empty message stays hidden.
            get { return RapidActionSeverity.Silent != Severity && 0 != Message.Length; }
        }

        public override string ToString()
        {
            return Outcome + ": " + Message;
        }
    }

    /// <summary>
    /// Folds several rows' outcomes into the one report the band shows, and decides when a report may
    /// replace or clear the one on screen.
    /// </summary>
    public static class RapidOutcomeSummary
    {
        public static RapidActionReport Of(IEnumerable<RapidActionReport> reports)
        {
            var all = new List<RapidActionReport>();
            foreach (var one in reports ?? Enumerable.Empty<RapidActionReport>())
            {
                if (one != null)
                {
                    all.Add(one);
                }
            }

            if (0 == all.Count)
            {
                return RapidActionReport.Nothing();
            }

            // A single report is returned unchanged: no "1 of 1" prefix and no silent filtering.
            // WorthShowing decides later.
            if (1 == all.Count)
            {
                return all[0];
            }

            var worst = all[0];
            foreach (var one in all)
            {
                var severity = RapidActionReport.SeverityOf(one.Outcome);
                var worstSeverity = RapidActionReport.SeverityOf(worst.Outcome);
                // The comparison uses the enum's underlying values, so RapidActionSeverity must be
                // declared in rising order of severity. On a tie the earlier report stays unless
                // the armed preference below applies.
                if (severity > worstSeverity)
                {
                    worst = one;
                    continue;
                }

                // At equal severity, an answer that left something armed is preferred.
                if (severity == worstSeverity
                    && LeavesSomethingArmed(one.Outcome)
                    && !LeavesSomethingArmed(worst.Outcome))
                {
                    worst = one;
                }
            }

            // When even the worst answer is silent there is nothing to show.
            if (RapidActionReport.SeverityOf(worst.Outcome) == RapidActionSeverity.Silent)
            {
                return RapidActionReport.Nothing();
            }

            // Symbols are collected in first-seen order with case-sensitive de-duplication, from
            // only the reports sharing the worst outcome.
            var shared = new List<string>();
            var count = 0;
            foreach (var one in all)
            {
                if (one.Outcome != worst.Outcome)
                {
                    continue;
                }
                count++;

                if (one.Symbol.Length > 0 && !shared.Contains(one.Symbol))
                {
                    shared.Add(one.Symbol);
                }
            }

            // For example, with two of three positions refused the result reads "2 of 3 positions
            // (X, Y): " followed by the worst message.
            var namedSymbols = 0 == shared.Count ? "" : " (" + string.Join(", ", shared) + ")";

            // Several positions share this outcome, so the summary belongs to no single symbol or account.
            if (1 < count)
            {
                // The merged report has no symbol or account, so Clears can never match it and it
                // stays until something as severe replaces it or it is dismissed.
                return new RapidActionReport(worst.Outcome,
                    count + " of " + all.Count + " positions" + namedSymbols + ": " + worst.Message);
            }

            // A single position keeps its symbol, account and exit.
            return new RapidActionReport(worst.Outcome,
                count + " of " + all.Count + " positions" + namedSymbols + ": " + worst.Message,
                worst.Symbol, worst.AccountKey, worst.Source);
        }

        public static bool MayReplace(RapidActionReport showing, RapidActionReport incoming)
        {
            if (incoming == null || !incoming.WorthShowing)
            {
                return false;
            }

            if (showing == null)
            {
                return true;
            }

            // The band keeps the worst answer; an equally severe one replaces it with the newer word.
            return (int)RapidActionReport.SeverityOf(incoming.Outcome)
                   >= (int)RapidActionReport.SeverityOf(showing.Outcome);
        }

        /// <summary>
        /// Whether an outcome left orders still working.
        /// </summary>
        public static bool LeavesSomethingArmed(RapidActionOutcome outcome)
        {
            return RapidActionOutcome.SentWithOrdersStillWorking == outcome;
        }

        /// <summary>
        /// Whether a calm answer for the same symbol and account, from an exit that sweeps resting
        /// orders, clears the report on screen.
        /// </summary>
        public static bool Clears(RapidActionReport showing, RapidActionReport incoming)
        {
            if (showing == null || incoming == null)
            {
                return false;
            }

            // An answer with something to show is not calm.
            if (incoming.WorthShowing)
            {
                return false;
            }

            // Without a symbol on both sides there is no position to match.
            if (incoming.Symbol.Length == 0 || showing.Symbol.Length == 0)
            {
                return false;
            }

            // Without an account on both sides one account's answer could clear another's.
            if (incoming.AccountKey.Length == 0 || showing.AccountKey.Length == 0)
            {
                return false;
            }

            if (!string.Equals(showing.Symbol, incoming.Symbol, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.Equals(showing.AccountKey, incoming.AccountKey, StringComparison.Ordinal))
            {
                return false;
            }

            // Matching on symbol ignores case, but matching on account key is ordinal. Only a
            // Flatten or Reverse answer clears.
            return SweepsRestingOrders(incoming.Source);
        }

        /// <summary>
        /// Whether an exit sweeps resting orders: Flatten and Reverse.
        /// </summary>
        public static bool SweepsRestingOrders(TradeOrderSource source)
        {
            return TradeOrderSource.Flatten == source
                || TradeOrderSource.Reverse == source;
        }

        public static bool ClearsAny(RapidActionReport showing,
            IEnumerable<RapidActionReport> reports)
        {
            if (showing == null)
            {
                return false;
            }

            foreach (var one in reports ?? Enumerable.Empty<RapidActionReport>())
            {
                if (Clears(showing, one))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// One line above the keys showing the most serious answer of the last gestures, coloured by its
    /// severity, with a button to dismiss it.
    /// </summary>
    public sealed class RapidOutcomeBand : Border
    {
        private readonly TextBlock _text;

        /// <summary>
        /// The report on screen right now, or null when the band is hidden.
        /// </summary>
        public RapidActionReport Showing { get; private set; }

        public event EventHandler Dismissed;

        public RapidOutcomeBand()
        {
            Padding = new Thickness(10, 5, 6, 5);
            BorderThickness = new Thickness(0, 0, 0, 1);
            Visibility = Visibility.Collapsed;

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(_text, 0);
            grid.Children.Add(_text);

            var close = new Button
            {
                Content = "✕",
                FontSize = 10,
                Padding = new Thickness(6, 0, 6, 0),
                Margin = new Thickness(6, 0, 0, 0),
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Top,
                ToolTip = "Dismiss",
            };
            close.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
            close.Click += (s, e) =>
            {
                // The band is cleared before Dismissed is raised, so handlers already see Showing
                // as null.
                Clear();
                Dismissed?.Invoke(this, EventArgs.Empty);
            };
            Grid.SetColumn(close, 1);
            grid.Children.Add(close);

            Child = grid;
        }

        /// <summary>What the band currently says.</summary>
        public string Text
        {
            get { return _text.Text; }
        }

        /// <summary>
        /// Folds the reports into one, clears the band when a calm answer calls off what it shows, and
        /// shows the new report when it may replace the current one.
        /// </summary>
        public void Show(IEnumerable<RapidActionReport> reports)
        {
            // The summary is built first. ClearsAny then looks at the raw reports, because a
            // merged summary loses the symbol and account it would need to match.
            var incoming = RapidOutcomeSummary.Of(reports);

            // Clearing sets Showing to null, so any report worth showing from this same batch is
            // accepted below.
            if (RapidOutcomeSummary.ClearsAny(Showing, reports))
            {
                Clear();
            }

            if (!RapidOutcomeSummary.MayReplace(Showing, incoming))
            {
                return;
            }

            Showing = incoming;
            _text.Text = incoming.Message;
            Paint(incoming.Severity);
            Visibility = Visibility.Visible;
        }

        public void Clear()
        {
            Showing = null;
            _text.Text = "";
            Visibility = Visibility.Collapsed;
        }

        private void Paint(RapidActionSeverity severity)
        {
            string background, border, foreground;
            switch (severity)
            {
                case RapidActionSeverity.Warning:
                    background = "RapidFlattenBg";
                    border = "RapidFlattenLine";
                    foreground = "RapidFlattenFg";
                    break;
                case RapidActionSeverity.Alarm:
                    background = "LossSoftBrush";
                    border = "LossBrush";
                    foreground = "LossBrush";
                    break;
                default:
                    // Calm reports use the panel's own chrome.
                    background = "TabActiveBrush";
                    border = "LineBrush";
                    foreground = "TextBrush";
                    break;
            }

            SetResourceReference(BackgroundProperty, background);
            SetResourceReference(BorderBrushProperty, border);
            _text.SetResourceReference(TextBlock.ForegroundProperty, foreground);
            // Alarm is the only severity set in semi-bold. Everything else has its weight reset to
            // normal, since this band is repainted as reports change.
            _text.FontWeight = RapidActionSeverity.Alarm == severity
                ? FontWeights.SemiBold
                : FontWeights.Normal;
        }
    }
}
