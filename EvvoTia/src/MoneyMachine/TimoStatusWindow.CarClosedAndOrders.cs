/*
 * Builds three live panels for this status window: a grid of open positions (the session's own
 * riders plus the ones it holds hands-off), a list of trades closed since the session began, and a
 * list of working and held orders. It also supplies a two-tab strip helper and the Listen toggle.
 * ShowCar clears and rebuilds its grid on every call, while ShowClosed and ShowOrders first build
 * a text signature and compare it with the last one shown (_closedShown, _ordersShown), so they
 * repaint only when something changed. Session calls go through the _session delegate inside
 * try/catch blocks that swallow errors, so a failure shows up as missing rows rather than a crash.
 * The buttons that HandSwitch adds change the session and then call Refresh, which redraws from
 * the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        private void ShowCar(List<EvvoTia.BrokeragePlusV2.TimoStatus.Rider> riders)
        {
            // Both children and row definitions are cleared, so row numbering starts again at 0
            // and no rows are left over from the previous build.
            _car.Children.Clear();
            _car.RowDefinitions.Clear();

            // Trades TIGmo holds hands-off still mean somebody is in the car.
            bool otherThere = false;
            // A null session, a null list or a thrown exception all leave otherThere false, so
            // only a confirmed non-empty hands-off set keeps the grid from showing the empty
            // message.
            try { otherThere = (_session?.Invoke()?.TimoHandsOffHeld()?.Count ?? 0) > 0; }
            catch (Exception ex) { ex.ToString(); }

            // The empty message appears only when there are no riders and nothing is held
            // hands-off; it spans the four data columns.
            if (riders.Count == 0 && !otherThere)
            {
                _car.RowDefinitions.Add(new RowDefinition());
                var empty = Muted("Nobody in the car yet.", 12);
                Grid.SetColumnSpan(empty, 4);
                _car.Children.Add(empty);
                return;
            }

            int row = 0;
            // Riders are sorted by profit, highest first; profits of 12, -3 and 40 are listed as
            // 40, 12, -3.
            foreach (var x in riders.OrderByDescending(x => x.Profit))
            {
                _car.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Click the symbol to see it on TIGmo's chart.
                var sym = new TextBlock { Text = x.Symbol, FontWeight = FontWeights.Bold, FontSize = 13,
                    Cursor = System.Windows.Input.Cursors.Hand, ToolTip = "Show " + x.Symbol + " on TIGmo's chart" };
                // The symbol is copied into a local so each click handler captures its own row's
                // symbol; the same local is passed to HandSwitch below.
                string pick = x.Symbol; sym.MouseLeftButtonUp += (s, e) => PickChart(pick);
                Cell(sym, row, 0, "TextBrush");

                // Reads, for example, "Short 1,200 @ entry  →  last", with Px formatting both
                // prices; long positions carry no prefix.
                var size = new TextBlock
                {
                    Text = (x.Short ? "Short " : "") + x.Shares.ToString("N0")
                         + " @ " + Px(x.Entry) + "  →  " + Px(x.Last),
                    FontSize = 12
                };
                Cell(size, row, 1, "TextMutedBrush");

                var move = new TextBlock
                {
                    Text = (x.MovePercent >= 0 ? "+" : "") + x.MovePercent.ToString("0.0") + "%",
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                // Amounts within half a unit of zero count as flat: 0.49 gets TextBrush, 0.5 gets
                // GainBrush and -0.5 gets LossBrush. The money cell uses the same rule.
                Cell(move, row, 2, x.Profit >= 0.5 ? "GainBrush" : x.Profit <= -0.5 ? "LossBrush" : "TextBrush");

                var money = new TextBlock
                {
                    Text = TimoCalls.Money(x.Profit, signed: true),
                    FontSize = 13,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Cell(money, row, 3, x.Profit >= 0.5 ? "GainBrush" : x.Profit <= -0.5 ? "LossBrush" : "TextBrush");

                // Right under each position, so it's clear that it's
                // THAT trade you're choosing.
                HandSwitch(pick, row);
                // The row index moves on only after HandSwitch has put its buttons in column 4 of
                // this same row.
                row++;
            }

            // Now the ones he has chosen to stand back from.
            var theirs = new Dictionary<string, EvvoTia.BrokeragePlusV2.TimoStatus.Rider>();
            // If the session is missing, returns null or throws, the empty dictionary is kept; the
            // result is stored in _theirRiders for other code in the window.
            try { theirs = _session?.Invoke()?.TimoHandsOffRiders() ?? theirs; }
            catch (Exception ex) { ex.ToString(); }
            _theirRiders = theirs;

            // Hands-off symbols follow all own riders, sorted by name with case ignored, and row
            // keeps counting from where the first loop stopped.
            foreach (var kv in theirs.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
            {
                _car.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                string pick = kv.Key;
                var sym = new TextBlock { Text = pick, FontWeight = FontWeights.Bold, FontSize = 13,
                    Cursor = System.Windows.Input.Cursors.Hand, ToolTip = "Show " + pick + " on TIGmo's chart" };
                sym.MouseLeftButtonUp += (s, e) => PickChart(pick);
                Cell(sym, row, 0, "TextBrush");

                var held = kv.Value;
                // A null value means the symbol is held but has no rider data yet, so one
                // placeholder spans columns 1 to 3 in place of the size, move and money cells.
                if (held == null)
                {
                    var priceLess = new TextBlock { Text = "price coming", FontSize = 12 };
                    Grid.SetColumnSpan(priceLess, 3);
                    Cell(priceLess, row, 1, "TextMutedBrush");
                }
                else
                {
                    // The same half-unit colour rule is worked out once here and shared by the
                    // move and money cells.
                    var brush = held.Profit >= 0.5 ? "GainBrush" : held.Profit <= -0.5 ? "LossBrush" : "TextBrush";
                    var size = new TextBlock
                    {
                        Text = (held.Short ? "Short " : "") + held.Shares.ToString("N0")
                             + " @ " + Px(held.Entry) + "  →  " + Px(held.Last),
                        FontSize = 12
                    };
                    Cell(size, row, 1, "TextMutedBrush");
                    Cell(new TextBlock
                    {
                        Text = (held.MovePercent >= 0 ? "+" : "") + held.MovePercent.ToString("0.0") + "%",
                        FontSize = 12,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Thickness(0, 0, 10, 0)
                    }, row, 2, brush);
                    Cell(new TextBlock
                    {
                        Text = TimoCalls.Money(held.Profit, signed: true),
                        FontSize = 13, FontWeight = FontWeights.SemiBold,
                        HorizontalAlignment = HorizontalAlignment.Right
                    }, row, 3, brush);
                }
                HandSwitch(pick, row);
                row++;
            }

            // Add up the money of every open position - TIGmo's or held
            // off - when there is more than one.
            var handsOffList = theirs.Values.Where(x => x != null).ToList();
            // Unpriced (null) hands-off entries are left out of both the count and the sum; the
            // total row appears only with two or more priced positions, for example one rider and
            // one priced hands-off position.
            if (riders.Count + handsOffList.Count > 1)
            {
                // Sums profit across both groups; for example 40 + (-3) + 12 = 49, which shows in
                // GainBrush.
                double open = riders.Sum(x => x.Profit) + handsOffList.Sum(x => x.Profit);

                _car.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock { Text = "Open total", FontSize = 12,
                    FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 0) };
                Grid.SetColumnSpan(label, 2);
                Cell(label, row, 0, "TextBrush");

                // The total goes in column 3 under the money cells and is formatted by
                // TimoDayScore.Cents; its label spans columns 0 and 1.
                Cell(new TextBlock
                {
                    Text = TimoDayScore.Cents(open),
                    FontSize = 13, FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 4, 0, 0)
                }, row, 3, open >= 0.5 ? "GainBrush" : open <= -0.5 ? "LossBrush" : "TextBrush");
            }
        }

        /// <summary>
        /// Who holds a symbol, in words - with a button that switches
        /// him, and one that moves the stop.
        /// </summary>
        private void HandSwitch(string symbol, int row)
        {
            // The session is looked up again here; if it is missing or throws, no buttons are
            // added and column 4 stays empty for this row.
            MoneyMachineSessionClass session = null;
            try { session = _session?.Invoke(); }
            catch (Exception ex) { ex.ToString(); }
            if (session == null) return;

            // The hand is handled as an int so TimoHandLine.Label and Next can work on it: the
            // button shows the current setting and the tooltip names the one a click would switch
            // to.
            int hand = (int)session.TimoHandOf(symbol);

            var button = new Button
            {
                Content = TimoHandLine.Label(hand),
                FontSize = 10.5, Padding = new Thickness(6, 0, 6, 1),
                Margin = new Thickness(8, 1, 0, 1),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "Click: " + TimoHandLine.Label(TimoHandLine.Next(hand))
                        + ". Full = TIGmo takes profits, trails and stops. Stop only = it just guards the stop, so a runner can run. Off = it's yours."
            };
            // hand is captured when the row is built; each click moves on from that value, and
            // Refresh then rebuilds the row with the session's new value.
            button.Click += (s, e) =>
            {
                // Confirmation is asked only when the next setting is Off and _live is set;
                // declining returns before anything changes. The dialog's owner is this window's
                // native handle.
                int next = TimoHandLine.Next(hand);

                // Taking the stop off a REAL position with no floor under
                // it has to be asked.
                if (next == (int)MoneyMachineSessionClass.TimoHand.Off && _live
                    && !TimoCard.Ask(new OwnerHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle),
                        "Take " + symbol + " yourself?",
                        "TIGmo steps back from " + symbol + " and won't put a stop on it. "
                        + "You can switch it back on any time.",
                        new[] { "What TIGmo made on it so far stays in its record.",
                        "From here, it's your trade." }))
                    return;

                // Errors from setting the hand are swallowed, and Refresh still runs so the grid
                // shows whatever the session now reports.
                try { session.TimoSetHand(symbol, (MoneyMachineSessionClass.TimoHand)next); }
                catch (Exception ex) { ex.ToString(); }
                Refresh();
            };

            // The stop price - on TIGmo's own trades and on the ones he
            // has put HANDS OFF. Click it to move the stop yourself.
            double? stop = null;
            // If the lookup fails, stop stays null and the button reads "Stop…" instead of a
            // price.
            try { stop = session.TimoStopOf(symbol); }
            catch (Exception ex) { ex.ToString(); }

            // The "0.00##" format shows two to four decimals: 12.5 becomes "12.50" and 3.14159
            // becomes "3.1416".
            var stopButton = new Button
            {
                Content = stop.HasValue ? "Stop $" + stop.Value.ToString("0.00##") : "Stop…",
                FontSize = 10.5, Padding = new Thickness(6, 0, 6, 1),
                Margin = new Thickness(6, 1, 0, 1),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "Click to move this stop yourself."
            };
            stopButton.Click += (s, e) =>
            {
                var owner = new OwnerHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

                // The current stop, which may be null, is offered as the starting value; a null
                // reply means the user cancelled and nothing is sent.
                double? price = TimoCard.AskStop(owner, symbol, stop, null);
                if (price == null) return;

                string refusal = null;
                // TimoMoveStop returns null on success or a reason text; an exception's message is
                // treated as a refusal in the same way.
                try { refusal = session.TimoMoveStop(symbol, price.Value); }
                catch (Exception ex) { refusal = ex.Message; }

                if (refusal != null)
                    TimoCard.Tell(owner, "Not moved.", refusal);

                // The panel is redrawn whether the move succeeded or was refused.
                Refresh();
            };

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(button);
            panel.Children.Add(stopButton);

            Grid.SetRow(panel, row);
            // Column 4 sits to the right of the four data columns that Cell fills.
            Grid.SetColumn(panel, 4);
            _car.Children.Add(panel);
        }

        /// <summary>
        /// Two other things this window could always show, one tab each.
        /// The picked one is bold and underlined; the other is grey.
        /// </summary>
        private static FrameworkElement Tabs(string first, string second, Action<bool> pickedSecond)
        {
            // Returns a strip of two clickable labels. It starts with the first label marked as
            // picked, but pickedSecond is not called until a label is clicked.
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 6)
            };

            var one = new TextBlock { Text = first, FontSize = 10.5, FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand, Margin = new Thickness(0, 0, 14, 0) };
            var two = new TextBlock { Text = second, FontSize = 10.5, FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand };

            // show restyles both labels together (weight, underline and brush) and then reports
            // the choice, passing true when the second label was picked.
            Action<bool> show = (isSecond) =>
            {
                one.FontWeight = isSecond ? FontWeights.SemiBold : FontWeights.Bold;
                two.FontWeight = isSecond ? FontWeights.Bold : FontWeights.SemiBold;
                one.TextDecorations = isSecond ? null : TextDecorations.Underline;
                two.TextDecorations = isSecond ? TextDecorations.Underline : null;
                // Resource references are used so the colours follow the TextBrush and
                // TextMutedBrush resources instead of fixed brushes.
                one.SetResourceReference(TextBlock.ForegroundProperty, isSecond ? "TextMutedBrush" : "TextBrush");
                two.SetResourceReference(TextBlock.ForegroundProperty, isSecond ? "TextBrush" : "TextMutedBrush");
                pickedSecond(isSecond);
            };
            one.MouseLeftButtonUp += (s, e) => show(false);
            two.MouseLeftButtonUp += (s, e) => show(true);

            // Sets the same look as show(false) without calling the callback at build time.
            one.TextDecorations = TextDecorations.Underline;     // starts on the first
            one.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            two.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");

            panel.Children.Add(one);
            panel.Children.Add(two);
            return panel;
        }

        /// <summary>
        /// What's been closed today and what it made, right there on
        /// the screen.
        /// </summary>
        private void ShowClosed(MoneyMachineSessionClass session)
        {
            // Each row holds four strings in column order: symbol, description, time and money.
            var rows = new List<string[]>();
            double total = 0;

            try
            {
                // While auto trading runs, closed trades come from the session; otherwise they
                // come from BrokeragePlusV2View's day names for _account and today's date.
                if (session != null && session.AutoTradingRunning)
                {
                    // From the session's start, not midnight.
                    var from = TimoSessionMark.Start;
                    // Keeps only closed trades that have an exit time at or after
                    // TimoSessionMark.Start, listed with the newest exit first.
                    foreach (var t in session.TimoTrades()
                        .Where(x => !x.Open && x.ExitedAt.HasValue && x.ExitedAt.Value >= from)
                        .OrderByDescending(x => x.ExitedAt))
                    {
                        // A trade with no recorded exit price shows "?" in its description, but
                        // its profit still counts toward the total.
                        total += t.Profit;
                        rows.Add(new[]
                        {
                            t.Symbol,
                            (t.Short ? "Short " : "Long ") + t.Shares.ToString("N0")
                              + " · " + Px(t.Entry) + " → " + (t.Exit.HasValue ? Px(t.Exit.Value) : "?"),
                            t.ExitedAt.Value.ToString("h:mm tt"),
                            TimoCalls.Money(t.Profit, signed: true)
                        });
                    }
                }
                else
                    // Not trading here - TIGmo's books live in his plugin
                    foreach (var d in EvvoTia.BrokeragePlusV2.BrokeragePlusV2View
                        .DayNamesFor(_account, DateTime.Today).Where(x => !x.Open)
                        .OrderByDescending(x => x.Today))
                    {
                        // In this branch the time column is left empty and each name's Today
                        // amount is added to the total.
                        total += d.Today;
                        rows.Add(new[] { d.Symbol, "closed today", "", TimoCalls.Money(d.Today, signed: true) });
                    }
            }
            catch (Exception ex) { ex.ToString(); }

            // Cells are joined with "," and rows with "|"; if the result matches _closedShown, the
            // grid is left as it is.
            var fingerprint = string.Join("|", rows.Select(r => string.Join(",", r)));
            if (fingerprint == _closedShown) return;       // unchanged - say nothing more
            _closedShown = fingerprint;

            _closed.Children.Clear();
            _closed.RowDefinitions.Clear();

            _closed.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 0 is the header, for example "3 closed · " followed by the signed total; data
            // rows start at row 1.
            var head = Muted(rows.Count == 0
                ? "Nothing closed yet today."
                : rows.Count + " closed · " + TimoCalls.Money(total, signed: true), 12);
            Grid.SetColumnSpan(head, 4);
            _closed.Children.Add(head);

            int r2 = 1;
            foreach (var x in rows)
            {
                _closed.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                double money = 0;
                // The colour comes from parsing the money text back into a number after removing
                // "$", "," and "+", so a text such as "+$1,234.50" becomes 1234.5. If parsing
                // fails, money stays 0 and the cell uses TextBrush.
                double.TryParse(x[3].Replace("$", "").Replace(",", "").Replace("+", ""),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out money);
                var brush = money >= 0.5 ? "GainBrush" : money <= -0.5 ? "LossBrush" : "TextBrush";

                ClosedCell(new TextBlock { Text = x[0], FontWeight = FontWeights.Bold, FontSize = 13 }, r2, 0, "TextBrush");
                ClosedCell(new TextBlock { Text = x[1], FontSize = 12 }, r2, 1, "TextMutedBrush");
                ClosedCell(new TextBlock { Text = x[2], FontSize = 12, HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 0, 10, 0) }, r2, 2, "TextMutedBrush");
                ClosedCell(new TextBlock { Text = x[3], FontSize = 13, FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Right }, r2, 3, brush);
                r2++;
            }
        }

        private void ClosedCell(TextBlock text, int row, int column, string brush)
        {
            // Keeps the caller's left and right margins and sets top 2 and bottom 3; it matches
            // Cell but adds the text to _closed.
            text.Margin = new Thickness(text.Margin.Left, 2, text.Margin.Right, 3);
            text.SetResourceReference(TextBlock.ForegroundProperty, brush);
            Grid.SetRow(text, row);
            Grid.SetColumn(text, column);
            _closed.Children.Add(text);
        }

        /// <summary>
        /// Working orders and the held stack - read straight off TIGmo's
        /// books.
        /// </summary>
        private void ShowOrders(MoneyMachineSessionClass session)
        {
            // Each entry pairs a symbol with the text shown beside it.
            var working = new List<KeyValuePair<string, string>>();   // symbol, description
            var held    = new List<KeyValuePair<string, string>>();

            bool running = session != null && session.AutoTradingRunning;
            try
            {
                if (running)
                {
                    var now = DateTime.Now;
                    // Working entries are read as symbol, short flag, quantity and send time,
                    // listed oldest first, and the age comes from CalrarelStory.Ago(now - sent).
                    foreach (var w in session.CalrarelWorkingEntries().OrderBy(x => x.Item4))
                        working.Add(new KeyValuePair<string, string>(w.Item1,
                            (w.Item2 ? "Short " : "Buy ") + w.Item3.ToString("N0") + " · sent "
                            + CalrarelStory.Ago(now - w.Item4) + " ago"));

                    // Held lines come from matrix rows in Lane.In; a null Next becomes an empty
                    // description.
                    foreach (var h in session.TimoMatrixRows().Where(x => x.Lane == TimoMatrix.Lane.In))
                        held.Add(new KeyValuePair<string, string>(h.Symbol, h.Next ?? ""));
                }
            }
            catch (Exception ex) { ex.ToString(); }

            // Signature carries the lane so a trade moving from "working" to
            // "held" still repaints.
            string sig = (running ? "d" : "p") + string.Join("|",
                working.Concat(held).Select(p => p.Key + ":" + p.Value));
            // The "d" or "p" prefix ties the signature to the running state, so stopping or
            // starting forces a repaint even when both lists are empty.
            if (sig == _ordersShown) return;   // unchanged -- say nothing, touch nothing
            _ordersShown = sig;

            _orders.Children.Clear();
            // When not running, one muted line replaces the whole panel.
            if (!running)
            {
                _orders.Children.Add(Muted("No orders - TIGmo isn't driving.", 12));
                return;
            }
            if (working.Count == 0 && held.Count == 0)
            {
                _orders.Children.Add(Muted("Nothing working and nothing held yet.", 12));
                return;
            }

            // Each section is added only if it has entries, so an empty list leaves no bare
            // heading.
            if (working.Count > 0) _orders.Children.Add(OrdersSection("WORKING", working));
            if (held.Count > 0) _orders.Children.Add(OrdersSection("HELD - WHAT I'LL DO NEXT", held));
        }

        /// <summary>
        /// Builds a muted heading followed by one row per entry: the symbol docked left at width
        /// 70, with the description filling the rest and wrapping.
        /// </summary>
        private static FrameworkElement OrdersSection(string title, List<KeyValuePair<string, string>> lines)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };

            var head = new TextBlock { Text = title, FontSize = 10,
                FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 3) };
            head.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            panel.Children.Add(head);

            foreach (var kv in lines)
            {
                var dock = new DockPanel { Margin = new Thickness(0, 1, 0, 2) };
                var sym = new TextBlock { Text = kv.Key, FontWeight = FontWeights.Bold, FontSize = 13, Width = 70 };
                sym.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                DockPanel.SetDock(sym, Dock.Left);
                dock.Children.Add(sym);

                var what = new TextBlock { Text = kv.Value, FontSize = 12, TextWrapping = TextWrapping.Wrap };
                what.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                dock.Children.Add(what);

                panel.Children.Add(dock);
            }
            return panel;
        }

        /// <summary>
        /// Keeps the caller's horizontal margins (such as the move cell's right margin of 10), sets
        /// top 2 and bottom 3, and adds the text to _car at the given row and column.
        /// </summary>
        private void Cell(TextBlock text, int row, int column, string brush)
        {
            text.Margin = new Thickness(text.Margin.Left, 2, text.Margin.Right, 3);
            text.SetResourceReference(TextBlock.ForegroundProperty, brush);
            Grid.SetRow(text, row);
            Grid.SetColumn(text, column);
            _car.Children.Add(text);
        }

        private void ToggleListen()
        {
            // A null _voice means listening is off, so each call flips the state.
            bool turningOn = _voice == null;
            SetListening(turningOn);
            try
            {
                var s = BrokeragePlusV2Settings.Instance;
                // The stored setting is true only if a speaker was actually created, so a failed
                // start is saved as not listening.
                s.TimoListening = (turningOn && _voice != null);
                s.Save();
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Turning off silences speech, saves the progress store, drops the speaker and resets the
        /// button text.
        /// </summary>
        private void SetListening(bool on, bool tellTheStory = true)
        {
            if (!on)
            {
                HushVoice();
                TimoProgressStore.Save();
                _voice = null;
                _listen.Content = "🔈 Listen";
                return;
            }

            // Turning on does nothing if a speaker already exists or the app is closing.
            if (_voice != null || _appClosing) return;

            try
            {
                _voice = TimoSpeaker.Make();
                // Bookmark and Done handlers are attached to each newly made speaker.
                _voice.Bookmark += OnShowBookmark;
                _voice.Done += OnSpeakDone;

                string hum = PickVoiceFor(_style);

                _spoken.Clear();
                _primed = false;   // the first look at the machine builds sentences - don't wait on them
                _listen.Content = "🔊 On air";
                _listen.ToolTip = "On air" + (_voice.Hd ? " in HD" : "")
                    + (hum != null ? " - " + hum : "") + ". Click to stop.";

                bool full = false;
                try { full = BrokeragePlusV2Settings.Instance.TimoFullStory; } catch (Exception ex) { ex.ToString(); }

                // The story is told once - reopening a window must never
                // repeat an hour ago.
                string story = (tellTheStory && !_storyTold) ? Recap(full) : null;
                // A story is built only when tellTheStory is set and none has been told yet; full
                // comes from the TimoFullStory setting, and _storyTold is set before speaking.
                if (story != null)
                {
                    _storyTold = true;
                    Say(story);
                    // The spoken story is also logged with its time in _scoreCalls.
                    _scoreCalls.Add(new KeyValuePair<DateTime, string>(DateTime.Now, story));
                }
                else if (tellTheStory)
                {
                    // Later openings that ask for the story get this short resume line instead.
                    Say("Back on air - picking up where we left off.");
                }
            }
            catch (Exception ex)
            {
                // Any setup failure leaves no speaker and changes the button to "No audio".
                ex.ToString();
                _voice = null;
                _listen.Content = "🔈 No audio";
            }
        }
    }
}
