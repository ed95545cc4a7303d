/*
 * Builds TIGmo's dialogs on top of MmCardWindow: yes/no and choice asks, a start card with chip
 * rows, a welcome card with SIM/LIVE sides and live account rows, a turn-off card, after-hours and
 * after-restart cards, a stop-price prompt, a position picker and a self-closing toast. Each
 * public static entry point builds a card through one of three private constructors, all of which
 * call Dress for the branded frame. It then adds body content through helpers such as AddChips,
 * Choice, AddModeChips and AddExitRuleChips, shows the card through ModernWindowHost, and reads
 * back a result field. Chip handlers write straight into the shared Pick in _pick, which callers
 * return only when the dialog ends with a true result. Second cards for settings and rules open
 * over the current one through Over, and DispatcherTimers poll outside state while the welcome
 * card is loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CyleNia.TIProGUI.ModernTheme;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// TIGmo's talking card - the handholding dialog, on the shared
    /// MmCardWindow frame: brand caption strip, firm brand border,
    /// icon-led choices.
    /// </summary>
    internal sealed class TimoCard : MmCardWindow
    {
        /// <summary>
        /// Fixed width that Compact gives the start card, in WPF device-independent units.
        /// </summary>
        private const double HeroWidth = 620;
        private const double LabelWidth = 124;

        /// <summary>
        /// Header and lead blocks made by the string constructor, kept so Compact can tighten their
        /// margins; the other constructors leave them null, which Compact checks.
        /// </summary>
        private TextBlock _head, _lead;
        /// <summary>
        /// The result record that chip and button handlers fill in as the owner clicks. Hero and
        /// WelcomeCard create it, and AskWithChips and Welcome hand it back only on a true dialog
        /// result. WelcomeCard's watch timer sets it to null before closing the card.
        /// </summary>
        private Pick _pick;
        /// <summary>
        /// Set only by the off card's choice rows; it stays null when the owner backs out or closes
        /// the window, and Off returns it as is.
        /// </summary>
        private CalrarelExitRules.WhenIStop? _off;
        /// <summary>
        /// Index written by a choice button; -1 means nothing was picked, and Choose also returns
        /// -1 whenever the dialog result is not true.
        /// </summary>
        private int _choice = -1;

        /// <summary>Ask the owner a simple yes/no question.</summary>
        public static bool Ask(System.Windows.Forms.IWin32Window owner,
            string head, string lead, string[] facts)
        {
            // Passing ask as true gives the "Not now" / "Go Full Auto" pair, so the result
            // reflects which of the two closed the card.
            var card = new TimoCard(head, lead, facts, true);
            return ModernWindowHost.ShowDialog(card, owner);
        }

        /// <summary>Full Auto's start card with its chip rows; null when dismissed.</summary>
        public static Pick AskWithChips(System.Windows.Forms.IWin32Window owner,
            string head, string lead, string[] facts, IList<TimoStart.Option> accounts,
            TimoStart.Option account, IList<int> sizes, int size, bool offerFresh = false,
            bool? bothSides = null, RunLock run = null, TimoProgress.Welcome welcome = null,
            bool? startAtBell = null, string bellLock = null, CalrarelExitRules.WhenIStop? whenIStop = null,
            int? maxAtOnce = null, MmEntryMode? mode = null, string goText = null)
        {
            // Hero does all of the building; this wrapper only shows the card modally and decides
            // what to hand back.
            var card = Hero(head, lead, facts, accounts, account, sizes, size, offerFresh, bothSides,
                run, welcome, startAtBell, bellLock, whenIStop, maxAtOnce, mode, goText);
            // Chip clicks change card._pick even when the owner later cancels, but that object is
            // dropped here, so null always means the owner did not start.
            return ModernWindowHost.ShowDialog(card, owner) ? card._pick : null;
        }

        /// <summary>
        /// Full Auto's start line: short paragraph, then rows of clickable
        /// chips (account, position size, the optional settings) above the
        /// button row.
        /// </summary>
        internal static TimoCard Hero(string head, string lead, string[] facts,
            IList<TimoStart.Option> accounts, TimoStart.Option account, IList<int> sizes, int size,
            bool offerFresh = false, bool? bothSides = null, RunLock run = null,
            TimoProgress.Welcome welcome = null, bool? startAtBell = null, string bellLock = null,
            CalrarelExitRules.WhenIStop? whenIStop = null, int? maxAtOnce = null,
            MmEntryMode? mode = null, string goText = null)
        {
            // Facts are passed as null so AddFacts can lay them out below the run readout. A
            // non-null goText becomes the constructor's onlyButton, giving "Not now" plus that
            // text; with null, ask gives "Not now" and "Go Full Auto".
            var card = new TimoCard(head, lead, null, true, goText);
            // Runs right after the constructor, so the frame's body panel already exists when it
            // is moved into a scroll viewer.
            card.Compact();
            // SizeDollars takes the caller's size even when it is zero or missing from sizes; the
            // size chips below adjust to it.
            card._pick = new Pick { SizeDollars = size };
            // Without a mode the Pick keeps its Black default.
            if (mode.HasValue) card._pick.Mode = mode.Value;
            // A locked run may not start on Black, so a Black preselection falls back to Green.
            // AddModeChips reads _pick.Mode to highlight a chip, so this must come before it.
            if (run != null && run.Locked && MmEntryMode.Black == card._pick.Mode)
                card._pick.Mode = MmEntryMode.Green;
            card.AddFacts(facts, welcome == null);
            if (welcome != null) card.AddWelcome(welcome);
            card.AddModeChips(run);
            // A null account list becomes empty, and AddChips then draws no "Trade in" row at all.
            var options = new List<TimoStart.Option>(accounts ?? new TimoStart.Option[0]);
            // Maps an option into the pick: a connect-a-broker row leaves Account null and carries
            // its broker in ConnectBroker, any other row sets Account to its name, and a null
            // option clears Account and ConnectBroker and sets Live to false.
            Action<TimoStart.Option> pickWhere = o => {
                card._pick.Account = o != null && o.Connect ? null : o != null ? o.Name : null;
                card._pick.Live = o != null && o.Live;
                card._pick.ConnectBroker = o != null && o.Connect ? o.Broker : null;
            };
            // Seeds the pick from the explicit account or from Preselect, so the pick matches the
            // highlighted chip even if the owner never touches that row.
            pickWhere(account ?? TimoStart.Preselect(options, null));
            // The same choice is worked out again to decide which chip key starts highlighted.
            TimoStart.Option preselected = account ?? TimoStart.Preselect(options, null);
            // Chip values are option keys; both the label and the click look the option up with
            // Find, which returns the first match, so duplicate keys resolve to the first option.
            card.AddChips("Trade in", options.ConvertAll(o => o.Key),
                preselected == null ? null : preselected.Key,
                k => TimoStart.Chip(options.Find(o => o.Key == k)),
                k => pickWhere(options.Find(o => o.Key == k)));
            // Size chips are built as strings from the int choices, so highlighting and parsing go
            // through the same ToString form.
            var sizeValues = new List<string>();
            foreach (int choice in sizes ?? new int[0]) sizeValues.Add(choice.ToString());
            // A positive current size missing from the list is appended, e.g. sizes {500, 1000}
            // with size 2500 gives chips 500, 1000, 2500. A size of 0 adds no chip, so none is
            // highlighted while SizeDollars stays 0.
            if (!sizeValues.Contains(size.ToString()) && size > 0) sizeValues.Add(size.ToString());
            // Labels format in the current culture with group separators, e.g. "2500" shows as
            // "$2,500" under a culture that groups with commas.
            card.AddChips("Each position", sizeValues, size.ToString(),
                v => "$" + int.Parse(v).ToString("N0"),
                v => card._pick.SizeDollars = int.Parse(v));
            // The cap row appears only when the caller passes a value; one that is not among
            // AtOnceChoices falls back to 0, which is highlighted only if 0 is itself a choice.
            if (maxAtOnce.HasValue) {
                int atOnce = Array.IndexOf(TimoFullAuto.AtOnceChoices, maxAtOnce.Value) >= 0 ? maxAtOnce.Value : 0;
                card._pick.MaxAtOnce = atOnce;
                card.AddChips("How many positions at once?",
                    Array.ConvertAll(TimoFullAuto.AtOnceChoices, v => v.ToString()), atOnce.ToString(),
                    v => TimoFullAuto.AtOnceLabel(int.Parse(v)),
                    v => card._pick.MaxAtOnce = int.Parse(v));
            }
            // BothSides is set from the caller before the row is drawn, so an untouched row still
            // reports the shown choice.
            if (bothSides.HasValue) {
                card._pick.BothSides = bothSides.Value;
                card.AddChips("Play both sides?", new[] { "both", "long" }, bothSides.Value ? "both" : "long",
                    v => "both" == v ? "Yes - when the market turns down, go short" : "No - longs only",
                    v => card._pick.BothSides = "both" == v,
                    "Would you like me to play both sides?");
            }
            // When the open-vs-watch question is asked, its value seeds the pick before the chips;
            // otherwise a non-empty bellLock is shown as a muted note explaining why it is not
            // offered.
            if (startAtBell.HasValue) {
                card._pick.StartAtBell = startAtBell.Value;
                card.AddChips("At the open", new[] { "watch", "bell" }, startAtBell.Value ? "bell" : "watch",
                    v => "bell" == v ? "🔔 Start at the bell" : "Watch the first 10 minutes",
                    v => card._pick.StartAtBell = "bell" == v);
            } else if (!string.IsNullOrEmpty(bellLock)) {
                var note = new TextBlock { Text = bellLock, FontSize = 11.5,
                    TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 8) };
                note.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                card.AddToBody(note);
            }
            // AddExitRuleChips calls onPick with the starting rule at once, so WhenIStop matches
            // the highlighted chip even if the owner never clicks.
            if (whenIStop.HasValue)
                card.AddExitRuleChips(whenIStop.Value, v => card._pick.WhenIStop = v);
            // "Pick up" starts highlighted, and Fresh stays false unless "Start over" is clicked.
            if (offerFresh)
                card.AddChips("This session", new[] { "pickup", "fresh" }, "pickup",
                    v => "pickup" == v ? "Pick up where we left off" : "Start over",
                    v => card._pick.Fresh = "fresh" == v);
            return card;
        }

        /// <summary>
        /// Set only at the end of WelcomeCard; cards built any other way leave it null.
        /// </summary>
        internal TimoWelcome Model { get; private set; }

        /// <summary>
        /// Assumes the frame's content is a DockPanel whose last child is the body StackPanel and
        /// whose first WrapPanel is the button row. If Content is not a DockPanel, only the width
        /// changes and the height cap is still hooked.
        /// </summary>
        private void Compact() {
            Width = HeroWidth;
            DockPanel outer = Content as DockPanel;
            StackPanel body = outer != null && outer.Children.Count > 0
                ? outer.Children[outer.Children.Count - 1] as StackPanel : null;
            if (body != null) {
                // The body margin is set before moving it, so the scroll viewer inherits the
                // tightened padding.
                body.Margin = new Thickness(24, 12, 24, 0);
                // A WPF element can have only one logical parent, so the body leaves the DockPanel
                // before becoming the scroll viewer's content; added last, the viewer takes the
                // body's place.
                outer.Children.Remove(body);
                // Vertical scrolling only, with horizontal disabled so text and chip rows wrap to
                // the card's width instead of running sideways.
                outer.Children.Add(new ScrollViewer {
                    Content = body,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
                });
            }
            // Only the first WrapPanel child is treated as the button row; the loop stops there.
            if (outer != null) foreach (object child in outer.Children) {
                WrapPanel button = child as WrapPanel;
                if (button != null) { button.Margin = new Thickness(24, 0, 24, 14); break; }
            }
            if (_head != null) _head.Margin = new Thickness(0, 0, 0, 4);
            if (_lead != null) _lead.Margin = new Thickness(0, 0, 0, 8);
            // Deferred to SourceInitialized because the window handle exists by then, which
            // WorkHeightHere needs to find the right monitor.
            SourceInitialized += (s, e) => CapHeight(WorkHeightHere());
        }

        /// <summary>Cap the window under its own monitor's work area, so the
        /// buttons stay reachable on small displays; the scroll viewer keeps
        /// the overflow usable.</summary>
        internal void CapHeight(double workHeight) {
            // An infinite height, which WorkHeightHere returns when the lookup fails, leaves
            // MaxHeight alone. Otherwise the cap keeps 24 units of margin with a floor of 320,
            // e.g. 1040 gives 1016 and 300 gives 320.
            if (!double.IsInfinity(workHeight) && workHeight > 0) MaxHeight = Math.Max(320, workHeight - 24);
        }
        /// <summary>Nudge the card back up if it hangs off the bottom of its
        /// screen's working area.</summary>
        private void NudgeIntoView() {
            // Any failure is swallowed, leaving the card where it is.
            try {
                IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // Before the window has a handle there is no screen to measure against, so nothing
                // moves.
                if (IntPtr.Zero == handle) return;
                var screen = System.Windows.Forms.Screen.FromHandle(handle);
                PresentationSource source = PresentationSource.FromVisual(this);
                // Screen bounds come in device pixels; the M22 term of TransformFromDevice turns
                // vertical pixels into WPF units, e.g. at 150% scaling it is about 0.667, so a
                // bottom of 1040 pixels becomes about 693 units.
                double scale = source != null && source.CompositionTarget != null
                    ? source.CompositionTarget.TransformFromDevice.M22 : 1;
                double top = screen.WorkingArea.Top * scale, bottom = screen.WorkingArea.Bottom * scale;
                // Moves the card up just enough to end at the work-area bottom, but never above
                // the work-area top; a card taller than the area stays pinned to its top.
                if (Top + ActualHeight > bottom) Top = Math.Max(top, bottom - ActualHeight);
            } catch (Exception x) { x.ToString(); }
        }
        /// <summary>
        /// Returns the height of the chosen monitor's work area in WPF units, using the same M22
        /// scale as NudgeIntoView, or infinity on any failure so CapHeight skips the cap.
        /// </summary>
        private double WorkHeightHere() {
            // The dialog's owner first, then the card itself, then the primary screen.
            try {
                IntPtr owner = new System.Windows.Interop.WindowInteropHelper(this).Owner;
                IntPtr own = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                System.Windows.Forms.Screen screen = IntPtr.Zero != owner
                    ? System.Windows.Forms.Screen.FromHandle(owner)
                    : IntPtr.Zero != own ? System.Windows.Forms.Screen.FromHandle(own)
                    : System.Windows.Forms.Screen.PrimaryScreen;
                PresentationSource source = PresentationSource.FromVisual(this);
                double scale = source != null && source.CompositionTarget != null
                    ? source.CompositionTarget.TransformFromDevice.M22 : 1;
                return screen.WorkingArea.Height * scale;
            } catch (Exception x) { x.ToString(); return double.PositiveInfinity; }
        }
        private void AddFacts(string[] facts, bool open) {
            if (facts == null || facts.Length == 0) return;
            var list = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
            bool first = true;
            TextBlock firstView = null;
            // Empty or null facts are skipped and do not count as the first fact.
            foreach (string fact in facts) { if (string.IsNullOrEmpty(fact)) continue; var tb = new TextBlock {
                    Text = fact, FontSize = 12, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 4)
                }; tb.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                if (first) tb.FontWeight = FontWeights.SemiBold;
                // The first fact is kept out of the list only in the closed layout, where it goes
                // in the header row instead.
                if (first && !open) firstView = tb; else list.Children.Add(tb); first = false; }
            if (open) { AddToBody(list); return; }
            // If only one fact survives, there is nothing to hide, so it is shown alone without a
            // toggle.
            if (list.Children.Count == 0) { if (firstView != null) AddToBody(firstView); return; }
            list.Visibility = Visibility.Collapsed;  // behind the link by default
            var link = new Button {
                Content = "How I trade  ▾", HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 8), FontSize = 11.5,
                Padding = new Thickness(8, 3, 8, 3)
            }; link.SetResourceReference(StyleProperty, "Mc.RowButton");
            // Each click flips the list's visibility and the arrow in the button text between down
            // and up.
            link.Click += (s, e) => {
                bool expand = list.Visibility != Visibility.Visible;
                list.Visibility = expand ? Visibility.Visible : Visibility.Collapsed;
                link.Content = expand ? "How I trade  ▴" : "How I trade  ▾";
                // Re-seat after layout has settled, to keep it off the bottom edge.
                Dispatcher.BeginInvoke(new Action(NudgeIntoView), System.Windows.Threading.DispatcherPriority.Loaded);
            };
            // Header row: the toggle is docked right first, so the first fact fills the remaining
            // width to its left.
            var top = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
            // This margin replaces the one set when the button was made, since in the header row
            // it sits beside text rather than below it.
            link.VerticalAlignment = VerticalAlignment.Center; link.Margin = new Thickness(10, 0, 0, 0);
            DockPanel.SetDock(link, Dock.Right); top.Children.Add(link);
            if (firstView != null) { firstView.Margin = new Thickness(0);
                firstView.VerticalAlignment = VerticalAlignment.Center; top.Children.Add(firstView); }
            AddToBody(top); AddToBody(list);
        }

        /// <summary>
        /// Small muted section caption; the text goes through the frame's Shown before display.
        /// </summary>
        private static TextBlock Caption(string text) {
            var label = new TextBlock {
                Text = Shown(text), FontSize = 10.5,
                FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 2, 0, 4)
            };
            label.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            return label;
        }

        /// <summary>
        /// Draws a bordered readout of the chosen run, a row of three run chips, and then either a
        /// day-count gate when the run is locked or a gold achievement banner when it is unlocked.
        /// Nothing below the chips is drawn when run is null. The readout and chip styles follow
        /// _pick.Mode, so Hero fixes the mode before calling this.
        /// </summary>
        private void AddModeChips(RunLock run = null) {
            Brush accent = new SolidColorBrush(TimoMark.Brand);
            // TODAY'S STRATEGY - a readout of the picked run, above the chips.
            var runName = new TextBlock {
                FontSize = 16, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            }; runName.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            // The muted tag is docked right first, so the run name fills the rest of the row.
            var tag = new TextBlock { Text = "TODAY'S STRATEGY", FontSize = 10,
                FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center
            }; tag.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            DockPanel.SetDock(tag, Dock.Right);
            var nameRow = new DockPanel(); nameRow.Children.Add(tag); nameRow.Children.Add(runName);
            var runLine = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 1, 0, 0)
            }; runLine.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            var runPanel = new StackPanel(); runPanel.Children.Add(nameRow); runPanel.Children.Add(runLine);
            AddToBody(new Border {
                Child = runPanel, BorderBrush = accent,
                BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 6, 12, 8), Margin = new Thickness(0, 0, 0, 8)
            });
            // Rewrites the readout from _pick.Mode; called once to fill it and again on each
            // unlocked chip click.
            Action showRun = () => {
                runName.Text = TimoFullAuto.RunName(_pick.Mode);
                runLine.Text = TimoFullAuto.RunLine(_pick.Mode);
            };
            showRun();
            AddToBody(Caption("PICK YOUR RUN"));
            var runGrid = new UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 6) };
            var modeChips = new List<Button>();
            // Set below once the locked gate is built; a locked chip shows it.
            TextBlock lockNote = null;
            // The three runs in a fixed order; Black is last, and it alone gets no right margin.
            foreach (MmEntryMode mode in new[] { MmEntryMode.Green, MmEntryMode.Blue, MmEntryMode.Black }) {
                // Each chip's handler needs its own copy of the loop mode.
                MmEntryMode captured = mode;
                // Only Black can be locked, and only when a locked run is passed in.
                bool locked = run != null && run.Locked && MmEntryMode.Black == captured;
                var title = new StackPanel { Orientation = Orientation.Horizontal };
                title.Children.Add(new BrokeragePlusV2View.MmSkiSign(captured) {
                    Width = 12, Height = 12, Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center });
                title.Children.Add(new TextBlock { Text = TimoFullAuto.RunName(captured), FontWeight = FontWeights.SemiBold });
                var content = new StackPanel();
                content.Children.Add(title);
                // The second line shows the lock in place of the run's tag.
                content.Children.Add(new TextBlock { Text = locked ? "🔒 Locked" : TimoFullAuto.RunTag(captured), FontSize = 10, Opacity = 0.8 });
                // Locked chips stay clickable but are dimmed and show the lock text as their
                // tooltip.
                var chip = new Button { Content = content,
                    Margin = new Thickness(0, 0, MmEntryMode.Black == captured ? 0 : 8, 0),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(10, 4, 10, 4), Tag = captured,
                    ToolTip = locked ? run.Text : TimoFullAuto.ModeName(captured),
                    Opacity = locked ? 0.6 : 1 };
                // A locked chip never changes the mode; it only reveals the lock note with
                // run.Text and re-seats the card once the taller layout settles.
                chip.Click += (s, e) => {
                    if (locked) {
                        if (lockNote != null) { lockNote.Text = run.Text; lockNote.Visibility = Visibility.Visible;
                            Dispatcher.BeginInvoke(new Action(NudgeIntoView), System.Windows.Threading.DispatcherPriority.Loaded); }
                        return; }
                    _pick.Mode = captured;
                    showRun();
                    // Restyles every run chip by comparing its Tag to the clicked mode, so exactly
                    // one is highlighted.
                    foreach (Button c in modeChips) c.SetResourceReference(StyleProperty, captured == (MmEntryMode)c.Tag ? "Mc.PrimaryButton" : "Mc.Button");
                };
                // The starting highlight comes from _pick.Mode, which Hero has already moved off a
                // locked Black.
                chip.SetResourceReference(StyleProperty, captured == _pick.Mode ? "Mc.PrimaryButton" : "Mc.Button");
                modeChips.Add(chip); runGrid.Children.Add(chip);
            }
            AddToBody(runGrid);
            // With no run info, neither the gate nor the banner is drawn.
            if (run == null) return;
            if (run.Locked) {
                var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
                var head = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
                // DaysDone is clamped at DaysNeeded in the text, e.g. 3 done of 2 needed reads "2
                // of 2 days".
                var count = new TextBlock { Text = Math.Min(run.DaysDone, run.DaysNeeded) + " of " + run.DaysNeeded + " days" };
                count.FontSize = 11.5; count.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                DockPanel.SetDock(count, Dock.Right); head.Children.Add(count);
                var label = new TextBlock { Text = "🔒 Unlock Momentum: use TIGmo 1 hour on 2 days", FontSize = 11.5, FontWeight = FontWeights.SemiBold };
                label.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                head.Children.Add(label); panel.Children.Add(head);
                // One bar per day counted.
                var tiles = new UniformGrid { Columns = Math.Max(1, run.DaysNeeded) };
                // One thin bar per needed day: the first DaysDone bars take the brand colour and
                // the rest LineBrush, e.g. 1 of 2 gives one coloured bar and one plain; the last
                // bar gets no right margin.
                for (int i = 0; i < run.DaysNeeded; i++) {
                    var tile = new Border { Height = 4, CornerRadius = new CornerRadius(2),
                        Margin = new Thickness(0, 0, i < run.DaysNeeded - 1 ? 4 : 0, 0) };
                    if (i < run.DaysDone) tile.Background = accent;
                    else tile.SetResourceReference(Border.BackgroundProperty, "LineBrush");
                    tiles.Children.Add(tile);
                }
                panel.Children.Add(tiles);
                // Hidden until a locked chip is clicked; assigning it here is what lets the chip
                // handlers above show it.
                lockNote = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0), Visibility = Visibility.Collapsed };
                lockNote.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                panel.Children.Add(lockNote); AddToBody(panel);
            } else {
                // A trophy, gold: an achievement, not a setup.
                var gold = System.Windows.Media.Color.FromRgb(201, 138, 16);
                // Banner fill and edge reuse the gold at two alpha levels, so the frame is a light
                // tint with a stronger outline.
                var goldBrush = new SolidColorBrush(gold);
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                panel.Children.Add(new TextBlock { Text = "🏆", FontSize = 15, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center });
                var text = new TextBlock { FontSize = 12, Foreground = goldBrush, VerticalAlignment = VerticalAlignment.Center };
                text.Inlines.Add(new System.Windows.Documents.Run("Achievement unlocked: the black diamond") { FontWeight = FontWeights.SemiBold });
                text.Inlines.Add(new System.Windows.Documents.Run(" - you've earned the Momentum strategy."));
                panel.Children.Add(text);
                AddToBody(new Border { Child = panel, CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 5, 12, 5), Margin = new Thickness(0, 0, 0, 8),
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(38, gold.R, gold.G, gold.B)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, gold.R, gold.G, gold.B)),
                    BorderThickness = new Thickness(1) });
            }
        }

        /// <summary>
        /// The welcome card's live panel: the headline beside its tiles pinned
        /// right, then the goal line beneath, in a brand-tinted frame.
        /// </summary>
        private void AddWelcome(TimoProgress.Welcome w) {
            // Each tile is a pair whose key is the large brand-coloured figure and whose value is
            // its small muted caption; the tiles share one row docked right, and the headline
            // wraps in the space left.
            Brush accent = new SolidColorBrush(TimoMark.Brand);
            var panel = new StackPanel();
            var strip = new DockPanel();
            var tiles = new UniformGrid { Rows = 1 };
            foreach (var icon in w.Tiles) {
                var t = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(10, 0, 0, 0) };
                t.Children.Add(new TextBlock { Text = icon.Key, FontSize = 15, FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center, Foreground = accent });
                var lab = new TextBlock { Text = icon.Value, FontSize = 10.5, HorizontalAlignment = HorizontalAlignment.Center };
                lab.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                t.Children.Add(lab); tiles.Children.Add(t);
            }
            DockPanel.SetDock(tiles, Dock.Right); strip.Children.Add(tiles);
            var title = new TextBlock { Text = w.Headline, FontWeight = FontWeights.SemiBold, FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            strip.Children.Add(title);
            panel.Children.Add(strip);
            // The goal line is optional; without it the frame holds only the headline strip.
            if (!string.IsNullOrEmpty(w.Goal)) {
                var goal = new TextBlock { Text = w.Goal, FontSize = 11.5, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0) };
                goal.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                panel.Children.Add(goal);
            }
            // The frame uses the brand colour at two alpha levels: a faint fill and a
            // half-strength border.
            AddToBody(new Border {
                Child = panel, CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 6, 12, 8),
                Margin = new Thickness(0, 0, 0, 8),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(31, TimoMark.Brand.R, TimoMark.Brand.G, TimoMark.Brand.B)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, TimoMark.Brand.R, TimoMark.Brand.G, TimoMark.Brand.B)),
                BorderThickness = new Thickness(1)
            });
        }
        /// <summary>
        /// Draws one captioned row of toggle chips. Each chip carries its value in Tag; a click
        /// calls onPick and then restyles the chips of this row only, highlighting those whose
        /// value equals the clicked one. The starting highlight is the chip equal to picked, so a
        /// null picked starts with none. An empty or null values list draws nothing.
        /// </summary>
        private void AddChips(string label, IList<string> values, string picked,
                              Func<string, string> show, Action<string> onPick, string tip = null) {
            // Without values there is no row and no caption either.
            if (values == null || values.Count == 0) return;
            var caption = new TextBlock { Text = label.ToUpperInvariant(), FontSize = 10.5,
                FontWeight = FontWeights.SemiBold, ToolTip = tip, TextWrapping = TextWrapping.Wrap };
            caption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            var panel = new WrapPanel();
            var chips = new List<Button>();
            foreach (string value in values) {
                // Each chip's handler needs its own copy of the loop value.
                string captured = value;
                var chip = new Button {
                    Content = show(captured), MinWidth = 56,
                    Margin = new Thickness(0, 0, 6, 4), Padding = new Thickness(10, 4, 10, 4),
                    Tag = captured
                };
                chip.Click += (s, e) => {
                    onPick(captured);
                    // Values are compared as strings, so two chips with the same value would light
                    // up together.
                    foreach (Button c in chips) c.SetResourceReference(StyleProperty,
                        captured == (string)c.Tag ? "Mc.PrimaryButton" : "Mc.Button");
                };
                chip.SetResourceReference(StyleProperty,
                    captured == picked ? "Mc.PrimaryButton" : "Mc.Button");
                chips.Add(chip); panel.Children.Add(chip);
            }
            // Long labels get their own line, with the chips beneath.
            if (label.Length > 18) {
                caption.Margin = new Thickness(0, 4, 0, 4);
                AddToBody(caption);
                panel.Margin = new Thickness(0, 0, 0, 4);
                AddToBody(panel);
                return;
            }
            // Short labels take the left column, top-aligned, with the chips beside them.
            var row = new Grid { Margin = new Thickness(0, 0, 0, 2) };
            // The caption column is a fixed 124 units wide; the chips wrap in the star column that
            // takes the rest.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(124) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            caption.VerticalAlignment = VerticalAlignment.Top;
            caption.Margin = new Thickness(0, 7, 8, 0);
            Grid.SetColumn(panel, 1);
            row.Children.Add(caption); row.Children.Add(panel);
            AddToBody(row);
        }
        /// <summary>When I'm driving, can my charts cycle through my stocks?</summary>
        public static bool AskSurf(System.Windows.Window owner) {
            // onlyButton gives "Not now" plus "Yes, surf my stocks", so the answer is yes only
            // when that button closes the card.
            var card = new TimoCard("I can surf my positions on your charts.",
                "While I'm driving, your charts can cycle through the stocks I'm in - " +
                "one every 7 seconds - so you always see what I'm holding. That takes " +
                "over Idea Surfing while I'm on, and gives it back when I'm off. Would " +
                "you like that?",
                new[] { "Click a name in IN THE CAR to hold its chart for 30 seconds.",
                         "Change your mind any time with the Surf button in my window." },
                false, "Yes, surf my stocks");
            // Unlike the other entry points, this one takes a WPF owner, so it prepares the card
            // without an owner and then sets Owner and centring itself before calling ShowDialog.
            ModernWindowHost.Prepare(card, null);
            card.Owner = owner; card.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return card.ShowDialog() == true;
        }
        /// <summary>One button per choice; returns the picked index, or -1 for Not now.</summary>
        public static int Choose(System.Windows.Forms.IWin32Window owner,
            string head, string lead, string[] choices, int primary)
        {
            // The choices path gives "Not now" plus one button per choice, with the primary index
            // highlighted and focused.
            var card = new TimoCard(head, lead, null, false, null, choices, primary);
            return ModernWindowHost.ShowDialog(card, owner) ? card._choice : -1;
        }

        /// <summary>Tell the owner something, with a single OK.</summary>
        public static void Tell(System.Windows.Forms.IWin32Window owner, string head, string lead) {
            // ask is false, so the card has a single OK button; its result is not used.
            ModernWindowHost.ShowDialog(new TimoCard(head, lead, null, false), owner);
        }

        /// <summary>Full Auto's off card: the three ends, with the honest
        /// counts.  Everything TIGmo can do "when it stops" lives here.</summary>
        public static CalrarelExitRules.WhenIStop? Off(System.Windows.Forms.IWin32Window owner,
            int openOrders, int positions, IList<string> picks = null,
            CalrarelExitRules.WhenIStop current = CalrarelExitRules.WhenIStop.Protect)
        {
            // The counts and picks feed the text, and current marks which rule row starts
            // highlighted and focused.
            var card = new TimoCard(openOrders, positions, picks, current);
            ModernWindowHost.ShowDialog(card, owner);
            // Null unless one of the three rule rows was clicked; "Keep TIGmo driving" or closing
            // the window leaves it unset.
            return card._off;
        }

        /// <summary>
        /// The start settings the cards collect. Hero and WelcomeCard create it and their handlers
        /// change its fields in place; Swing, StyleChosen and the toast lines are only set by
        /// WelcomeCard and OpenSettings, so a Pick from Hero keeps their defaults.
        /// </summary>
        public sealed class Pick {
            /// <summary>
            /// Black unless a caller or chip changes it; both builders move it to Green when the
            /// run is locked.
            /// </summary>
            public MmEntryMode Mode = MmEntryMode.Black;
            /// <summary>
            /// Null for connect-a-broker rows, whose broker goes in ConnectBroker instead.
            /// </summary>
            public string Account;
            public bool Live;
            public string ConnectBroker;  // Connect-a-broker rows carry their logon here
            public int SizeDollars;
            public bool Fresh;
            public bool BothSides;
            public bool StartAtBell, Swing;
            /// <summary>
            /// True only after a style chip has been clicked; the welcome card keeps its start
            /// button disabled until then when it asks the question.
            /// </summary>
            public bool StyleChosen;
            public int MaxAtOnce;  // TIGmo's own cap on positions open at once
            public CalrarelExitRules.WhenIStop WhenIStop;
            public string ToastHead, ToastLine;
        }

        /// <summary>What the welcome card is built from: the head, one small
        /// status line, the run picker, and the settings behind a link.</summary>
        public sealed class WelcomeSetup {
            public string Headline;      // the warm head ("Welcome back to TIGmo"...)
            public string Status;        // small, muted, one line (optional)
            public string[] Rules;       // the strategy's job - for the "How I trade" link
            public RunLock Run;
            public MmEntryMode Mode;
            public IList<int> Sizes;     // the position-size choices
            /// <summary>
            /// Used as the starting size; WelcomeCard also falls back to 1000 when this is zero or
            /// negative.
            /// </summary>
            public int SizeDollars = 1000;
            /// <summary>
            /// Kept only if it is one of AtOnceChoices; any other value becomes 0.
            /// </summary>
            public int MaxAtOnce;
            public bool BothSides;
            public bool? StartAtBell;    // ask the open-vs-watch question (null = don't)
            public string BellLock;      // the say-why, when the bell choice is ruled out
            public bool Swing;
            /// <summary>
            /// When true, the welcome card asks day trade or swing, and Start stays disabled until
            /// one is chosen.
            /// </summary>
            public bool AskStyle;
            /// <summary>
            /// Starting rule for the settings card; copied into the Pick unchanged.
            /// </summary>
            public CalrarelExitRules.WhenIStop WhenIStop;
            public bool OfferFresh;      // "pick up" vs "start over"
            public string GoText;        // start button text: null = the model's own
            /// <summary>The card's account rows, refreshed while it's open.</summary>
            public Func<IList<TimoStart.Option>> Refresh;
            /// <summary>TIGmo has started driving since this card opened: close
            /// the card rather than wait for a dismiss.</summary>
            public Func<bool> IsOn;
            public string ToastHead, ToastLine;
        }

        /// <summary>
        /// Progress toward unlocking the Black run: Locked gates the Black chip, DaysDone and
        /// DaysNeeded size the day bars, and Text is the message shown on the locked chip and its
        /// note.
        /// </summary>
        public sealed class RunLock {
            public bool Locked;
            public int DaysDone;
            /// <summary>
            /// Two days needed unless the caller says otherwise.
            /// </summary>
            public int DaysNeeded = 2;
            public string Text;
        }

        public static TimoCard.Pick Welcome(System.Windows.Forms.IWin32Window owner,
            WelcomeSetup setup, TimoWelcome model) {
            var card = WelcomeCard(setup, model);
            // Returns null on "Not now", on closing, and when the watch timer closes the card
            // because TIGmo started driving.
            return ModernWindowHost.ShowDialog(card, owner) ? card._pick : null;
        }

        /// <summary>
        /// Builds the welcome card: headline and status, SIM and LIVE buttons, account chips
        /// redrawn from the model, run chips, an optional style question, a settings summary with
        /// links, and the Not now and Start buttons. The show action redraws everything that
        /// depends on the model or the pick and is called after every change; optional timers close
        /// the card once TIGmo drives and refresh the account rows.
        /// </summary>
        internal static TimoCard WelcomeCard(WelcomeSetup s, TimoWelcome model) {
            // The bare constructor adds no buttons; Not now and Start are added further down.
            var card = new TimoCard(true);  // bare: no Yes/No row
            // Starting values are cleaned up: a size of zero or less becomes 1000, a cap not among
            // AtOnceChoices becomes 0, and an unanswered bell question counts as "watch".
            card._pick = new Pick {
                SizeDollars = s.SizeDollars > 0 ? s.SizeDollars : 1000,
                Mode = s.Mode, MaxAtOnce = Array.IndexOf(TimoFullAuto.AtOnceChoices, s.MaxAtOnce) >= 0 ? s.MaxAtOnce : 0,
                BothSides = s.BothSides, StartAtBell = s.StartAtBell ?? false,
                WhenIStop = s.WhenIStop, Swing = s.Swing,
                ToastHead = s.ToastHead, ToastLine = s.ToastLine
            };
            var pick = card._pick;
            // A locked run cannot start on Black, so it falls back to Green before AddRunChips
            // reads the mode.
            if (s.Run != null && s.Run.Locked && MmEntryMode.Black == pick.Mode)
                pick.Mode = MmEntryMode.Green;
            // Once TIGmo is driving, the card closes itself.
            if (s.IsOn != null) {
                var watch = new System.Windows.Threading.DispatcherTimer {
                    Interval = TimeSpan.FromSeconds(0.5) };
                watch.Tick += (o, e) => {
                    try {
                        if (!s.IsOn()) return;
                        watch.Stop();
                        card._pick = null;
                        card.DialogResult = false;
                    } catch (Exception x) { x.ToString(); }
                };
                // The timer runs only between Loaded and Closed, so it never ticks on a closed
                // card.
                card.Loaded += (o, e) => watch.Start();
                card.Closed += (o, e) => watch.Stop();
            }
            var head = card.Head(s.Headline ?? "Welcome to TIGmo", "TextBrush");
            head.FontSize = 21;
            // Without a status line the headline takes the full gap to the SIM/LIVE row; with one,
            // the status line supplies it.
            head.Margin = new Thickness(0, 0, 0, string.IsNullOrEmpty(s.Status) ? 14 : 2);
            // Muted: with full-strength text it read as a second header.
            if (!string.IsNullOrEmpty(s.Status)) {
                var status = new TextBlock {
                    Text = s.Status, FontSize = 12.5,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(0, 0, 0, 14) };
                status.SetResourceReference(TextBlock.ForegroundProperty,
                    "TextMutedBrush");
                card.AddToBody(status);
            }
            // SIM / LIVE.
            var picks = new UniformGrid { Columns = 2, Margin = new Thickness(0, 0, 0, 12) };
            // "last time" appears under the side the model remembers; with LastLive null, neither
            // side shows it.
            Button sim = card.Side("SIM", "Paper money, real market", model.LastLive == false);
            // When the model offers no live trading, the LIVE button's line invites connecting a
            // broker instead.
            Button live = card.Side("LIVE", model.LiveOffered ? "Real money at your broker" : "Connect a broker", model.LastLive == true);
            sim.Margin = new Thickness(0, 0, 6, 0);
            live.Margin = new Thickness(6, 0, 0, 0);
            picks.Children.Add(sim); picks.Children.Add(live);
            card.AddToBody(picks);
            // Its text switches to a live warning inside show when LIVE is chosen.
            var whereCaption = Caption("TRADE IN");
            card.AddToBody(whereCaption);
            // Emptied and refilled by show on every redraw; MinHeight keeps the area from
            // collapsing when it holds nothing.
            var rows = new WrapPanel { Margin = new Thickness(0, 0, 0, 8), MinHeight = 34 };
            card.AddToBody(rows);
            var styleCaption = Caption("STRATEGY");
            card.AddToBody(styleCaption);

            // Reads _pick.Mode for the starting highlight, so it must follow the locked fallback
            // above.
            card.AddRunChips(s.Run);
            // Declared as null first so the style handler can call the show action, which is only
            // defined further down; until it is assigned, the call does nothing.
            Action styleShow = null;
            // picked is null, so neither style chip is highlighted until the owner answers.
            if (s.AskStyle) card.AddChips("Day trade or swing?", new[] { "day", "swing" }, null,
                v => TimoSwing.Label("swing" == v), v => {
                    pick.Swing = "swing" == v;
                    pick.StyleChosen = true;
                    styleShow?.Invoke();
                });
            // "Settings ›" opens a second card, and the "How I trade" rules
            // sit behind the ⓘ.
            var detailsRow = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
            var strengths = Link("Settings ›");
            var rulesLink = Link("ⓘ");
            rulesLink.FontSize = 15; rulesLink.Margin = new Thickness(10, -2, 0, 0);
            rulesLink.ToolTip = "How I trade - the rules";
            DockPanel.SetDock(rulesLink, Dock.Right);
            DockPanel.SetDock(strengths, Dock.Right);
            detailsRow.Children.Add(rulesLink);
            detailsRow.Children.Add(strengths);
            var summary = new TextBlock { FontSize = 11.5,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center };
            summary.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            detailsRow.Children.Add(summary);
            card.AddToBody(detailsRow);

            // The cancel button, so Esc or closing ends the dialog without a pick.
            card.AddButton("Not now", false, false, () => card.DialogResult = false).IsCancel = true;
            // Its handler is attached below, after show exists, because it must check the same
            // conditions.
            Button start = card.AddButton(s.GoText ?? model.StartText, true, false, null);
            start.MinWidth = 150;
            // Declared before assignment so the account chip handlers inside the lambda can call
            // show again.
            Action show = null;
            show = () => {
                // model.Live is a nullable bool: true highlights LIVE, false SIM, and null
                // neither.
                sim.SetResourceReference(StyleProperty, false == model.Live ? "Mc.PrimaryButton" : "Mc.Button");
                live.SetResourceReference(StyleProperty, model.Live == true ? "Mc.PrimaryButton" : "Mc.Button");
                rows.Children.Clear();
                whereCaption.Text = model.Live == true ? "TRADE IN - LIVE, REAL MONEY" : "TRADE IN";
                // Before a side is picked the rows start with a hint; after, a model-supplied
                // empty line is shown if there is one. The model's rows are drawn in either case.
                if (model.Live == null) rows.Children.Add(Muted("Pick SIM or LIVE first."));
                else if (model.EmptyLine != null) rows.Children.Add(Muted(model.EmptyLine));
                foreach (var option in model.Rows) {
                    TimoStart.Option row = option;
                    var chip = new Button { Content = TimoWelcome.Row(row),
                        MinWidth = 64, Margin = new Thickness(0, 0, 8, 6),
                        Padding = new Thickness(12, 5, 12, 5),
                        ToolTip = row.Connect ? "Opens " + TimoAccountSwitch.BrokerLabel(row.Display ?? row.Name) + "'s own sign-in, then I start there." : null };
                    // Highlight follows the model's current account, matched by Key.
                    chip.SetResourceReference(StyleProperty, model.Account != null && model.Account.Key == row.Key ? "Mc.PrimaryButton" : "Mc.Button");
                    // Picking a row updates the model and then redraws the whole card state,
                    // including the start button.
                    chip.Click += (x, e) => { model.PickAccount(row); show(); };
                    rows.Children.Add(chip);
                }
                // One line summing up the pick, so settings changed on the second card show here
                // once show runs again.
                summary.Text = TimoWelcome.SettingsLine(pick.SizeDollars, pick.MaxAtOnce,
                    model.Live == true, pick.BothSides, pick.WhenIStop, pick.StartAtBell,
                    pick.Fresh, pick.Swing);
                // The style question must be answered before the start button arms.
                start.IsEnabled = model.CanStart && (!s.AskStyle || pick.StyleChosen);
                // The model's start text can change with side or account, so it is refreshed here
                // unless a fixed GoText was given.
                if (s.GoText == null) start.Content = model.StartText;
            };
            styleShow = show;
            sim.Click += (s1, e) => { model.PickSide(false); show(); };
            live.Click += (s1, e) => { model.PickSide(true); show(); };
            // OpenSettings is modal and copies changes into the pick only on Done, so show
            // afterwards refreshes the summary.
            strengths.MouseLeftButtonUp += (s1, e) => { card.OpenSettings(s); show(); };
            rulesLink.MouseLeftButtonUp += (s1, e) => card.OpenRules(s.Rules);
            // Repeats the start button's enable check, then maps the model's account the same way
            // Hero's pickWhere does: connect rows leave Account null and carry their broker.
            start.Click += (s1, e) => {
                if (!model.CanStart || (s.AskStyle && !pick.StyleChosen)) return;
                TimoStart.Option account = model.Account;
                pick.Account = account.Connect ? null : account.Name;
                pick.Live = account.Live;
                pick.ConnectBroker = account.Connect ? account.Broker : null;
                card.DialogResult = true;
            };
            // With a GO text, preselect the last side the owner picked.
            if (s.GoText != null && model.LastLive != null) model.PickSide(model.LastLive.Value);
            // First draw, after every handler and the last-side preselection are in place.
            show();
            if (s.Refresh != null) {
                // Every 1.5 seconds fetches fresh account rows; the card is redrawn only when
                // Update reports a change, and exceptions are swallowed so a failed refresh does
                // not close the card.
                var again = new System.Windows.Threading.DispatcherTimer {
                    Interval = TimeSpan.FromSeconds(1.5) };
                again.Tick += (x, e) => { try { if (model.Update(s.Refresh())) show(); }
                    catch (Exception y) { y.ToString(); } };
                card.Loaded += (x, e) => again.Start();
                card.Closed += (x, e) => again.Stop();
            }
            // Lets the caller reach the model this card was built on.
            card.Model = model;
            return card;
        }

        /// <summary>
        /// A large side button: the word, its one-line description, and "last time" or a single
        /// space, so both side buttons keep the same line count at their fixed 76-unit height.
        /// </summary>
        private Button Side(string word, string line, bool lastTime) {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = word, FontSize = 22, FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = line, FontSize = 11, Opacity = 0.8,
                HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = lastTime ? "last time" : " ", FontSize = 10, Opacity = 0.6,
                HorizontalAlignment = HorizontalAlignment.Center });
            var button = new Button { Content = panel, Height = 76, Padding = new Thickness(10, 4, 10, 4) };
            button.SetResourceReference(StyleProperty, "Mc.Button");
            return button;
        }

        /// <summary>
        /// Muted wrapped message line; the text goes through the frame's Shown first.
        /// </summary>
        private static TextBlock Muted(string text) {
            var muted = new TextBlock { Text = MmCardWindow.Shown(text), FontSize = 12,
                Margin = new Thickness(0, 6, 0, 6), TextWrapping = TextWrapping.Wrap };
            muted.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            return muted;
        }

        /// <summary>
        /// A TextBlock styled as a link with a hand cursor; callers make it act on
        /// MouseLeftButtonUp.
        /// </summary>
        private static TextBlock Link(string text) {
            var link = new TextBlock { Text = text, FontSize = 12.5, FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0) };
            link.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            return link;
        }

        /// <summary>
        /// The welcome card's compact run picker: three chips in one row, with the lock text in a
        /// hidden muted note below. A locked Black chip only reveals that note; any other chip sets
        /// _pick.Mode and restyles the row.
        /// </summary>
        private void AddRunChips(RunLock run) {
            // The three runs as one row of ski-sign chips.
            var panel = new UniformGrid { Columns = 3, Margin = new Thickness(0, 0, 0, 4) };
            var cards = new List<Button>();
            // The note is built up front from run.Text, or from null when no run is given, and
            // stays collapsed until a locked chip is clicked.
            var lockNote = Muted(run != null ? run.Text : null);
            lockNote.Margin = new Thickness(0, 2, 0, 4);
            lockNote.FontSize = 11.5;
            lockNote.Visibility = Visibility.Collapsed;
            foreach (MmEntryMode mode in new[] { MmEntryMode.Green, MmEntryMode.Blue, MmEntryMode.Black }) {
                MmEntryMode captured = mode;
                // Only Black can be locked, and only when a locked run is passed in.
                bool locked = run != null && run.Locked && MmEntryMode.Black == captured;
                var content = new StackPanel { Orientation = Orientation.Horizontal };
                content.Children.Add(new BrokeragePlusV2View.MmSkiSign(captured) {
                    Width = 11, Height = 11, Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center });
                content.Children.Add(new TextBlock { Text = (locked ? "🔒 " : "") + TimoWelcome.RunChip(captured), FontSize = 12 });
                var chip = new Button { Content = content,
                    Margin = new Thickness(0, 0, MmEntryMode.Black == captured ? 0 : 6, 0),
                    Padding = new Thickness(8, 5, 8, 5), Tag = captured,
                    Opacity = locked ? 0.6 : 1,
                    ToolTip = locked ? run.Text : TimoFullAuto.RunLine(captured) };
                chip.Click += (s, e) => {
                    if (locked) { lockNote.Visibility = Visibility.Visible; return; }
                    _pick.Mode = captured;
                    foreach (Button other in cards) other.SetResourceReference(StyleProperty,
                        captured == (MmEntryMode)other.Tag ? "Mc.PrimaryButton" : "Mc.Button");
                };
                chip.SetResourceReference(StyleProperty,
                    captured == _pick.Mode ? "Mc.PrimaryButton" : "Mc.Button");
                cards.Add(chip); panel.Children.Add(chip);
            }
            AddToBody(panel);
            AddToBody(lockNote);
        }

        /// <summary>The welcome card's settings, on a second card over this one.
        /// Changes apply only on Done.</summary>
        private void OpenSettings(WelcomeSetup s) {
            Pick current = _pick;
            var next = new Pick {
                SizeDollars = current.SizeDollars, MaxAtOnce = current.MaxAtOnce,
                BothSides = current.BothSides, StartAtBell = current.StartAtBell,
                WhenIStop = current.WhenIStop, Fresh = current.Fresh,
                Swing = current.Swing, StyleChosen = current.StyleChosen
            };
            // Bare card, so only the Cancel and Done added below appear.
            var card = new TimoCard(true);
            card.Head("Settings", "TextBrush");
            var sizeValues = new List<string>();
            // Falls back to MmDefaults.SizeChoices when the setup has no size list.
            foreach (int size in s.Sizes ?? MmDefaults.SizeChoices) sizeValues.Add(size.ToString());
            // As in Hero, a positive size missing from the list is appended, so the current size
            // always has a highlighted chip.
            if (!sizeValues.Contains(next.SizeDollars.ToString()) && next.SizeDollars > 0)
                sizeValues.Add(next.SizeDollars.ToString());
            card.AddChips("Each position", sizeValues, next.SizeDollars.ToString(),
                v => "$" + int.Parse(v).ToString("N0"),
                v => next.SizeDollars = int.Parse(v));
            card.AddChips("How many positions at once?",
                Array.ConvertAll(TimoFullAuto.AtOnceChoices, v => v.ToString()), next.MaxAtOnce.ToString(),
                v => TimoFullAuto.AtOnceLabel(int.Parse(v)),
                v => next.MaxAtOnce = int.Parse(v));
            card.AddChips("Would you like me to play both sides?", new[] { "both", "long" },
                next.BothSides ? "both" : "long",
                v => "both" == v ? "Yes - short when the market turns down" : "No - longs only",
                v => next.BothSides = "both" == v);
            // The bell question shows only when the setup asks it; otherwise a non-empty BellLock
            // is shown as muted prose.
            if (s.StartAtBell.HasValue)
                card.AddChips("At the open", new[] { "watch", "bell" }, next.StartAtBell ? "bell" : "watch",
                    v => "bell" == v ? "🔔 Start at the bell" : "Watch the first 10 minutes",
                    v => next.StartAtBell = "bell" == v);
            else if (!string.IsNullOrEmpty(s.BellLock))
                card.Prose(s.BellLock, "TextMutedBrush");
            // Unlike the welcome card's question, a style chip starts highlighted here, but
            // StyleChosen becomes true only when one is clicked, so Done alone does not arm a
            // start button still waiting on the style answer.
            card.AddChips("Day trade or swing?", new[] { "day", "swing" }, next.Swing ? "swing" : "day",
                v => TimoSwing.Label("swing" == v),
                v => { next.Swing = "swing" == v; next.StyleChosen = true; });
            // Calls onPick with the starting rule at once, which only rewrites next with its own
            // value.
            card.AddExitRuleChips(next.WhenIStop, v => next.WhenIStop = v);
            if (s.OfferFresh)
                card.AddChips("This session", new[] { "pickup", "fresh" }, next.Fresh ? "fresh" : "pickup",
                    v => "pickup" == v ? "Pick up where we left off" : "Start over",
                    v => next.Fresh = "fresh" == v);
            // Cancel is the cancel button, so Esc or closing drops all changes.
            card.AddButton("Cancel", false, false, () => card.DialogResult = false).IsCancel = true;
            Button done = card.AddButton("Done", true, false, () => card.DialogResult = true);
            // Done takes focus once loaded, so Enter confirms the settings.
            card.Loaded += (x, e) => done.Focus();
            // Anything but Done returns here, leaving the welcome card's pick untouched.
            if (!Over(card)) return;
            current.SizeDollars = next.SizeDollars;
            current.MaxAtOnce = next.MaxAtOnce;
            current.BothSides = next.BothSides;
            current.StartAtBell = next.StartAtBell;
            current.WhenIStop = next.WhenIStop;
            current.Swing = next.Swing;
            current.StyleChosen = next.StyleChosen;
            current.Fresh = next.Fresh;
        }

        private void OpenRules(string[] rules) {
            // ask is false, so the rules card has a single OK; the rules are passed as facts.
            var card = new TimoCard("How I trade", null, rules, false);
            card.Prose("Ask TIGmo about any of it in my window once I'm driving.", "TextMutedBrush");
            Over(card);
        }

        /// <summary>Show a second card centred over this one.</summary>
        private bool Over(TimoCard card) {
            // Prepared without an owner, then owned by this card and centred over it, so the
            // second card opens on top of the first.
            ModernWindowHost.Prepare(card, null);
            card.Owner = this;
            card.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // True only when the second card ends with a true dialog result.
            return card.ShowDialog() == true;
        }

        /// <summary>A small non-modal note at the bottom right of the work
        /// area that closes itself after 8 seconds.</summary>
        public static void Toast(System.Windows.Forms.IWin32Window owner, string head, string line) {
            // With neither a head nor a line, no toast appears.
            if (string.IsNullOrEmpty(head) && string.IsNullOrEmpty(line)) return;
            // ShowActivated false keeps the toast from taking focus from the window the owner is
            // using.
            var card = new TimoCard(true) { Width = 360, ShowActivated = false };
            if (!string.IsNullOrEmpty(head)) card.Head(head, "TextBrush").FontSize = 14;
            card.Prose(line, "TextBrush");
            card.AddButton("OK", true, false, () => card.Close());
            var gone = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(8) };
            // The timer fires once: it stops itself, then closes the card, swallowing any
            // exception if the card is already closing.
            gone.Tick += (s, e) => {
                gone.Stop();
                try { card.Close(); } catch (Exception x) { x.ToString(); }
            };
            // Placed once loaded, when ActualWidth and ActualHeight are known, 16 units in from
            // the bottom-right of SystemParameters.WorkArea, the primary monitor's work area; the
            // 8-second countdown starts at the same time.
            card.Loaded += (s, e) => {
                Rect area = SystemParameters.WorkArea;
                card.Left = area.Right - card.ActualWidth - 16;
                card.Top = area.Bottom - card.ActualHeight - 16;
                gone.Start();
            };
            // Stopping on close means a toast dismissed with OK earlier never gets a second close
            // from the timer.
            card.Closed += (s, e) => gone.Stop();
            // Non-modal, so the caller carries on right away.
            ModernWindowHost.Show(card, owner);
        }

        /// <summary>The "when I stop" chips, with the picked rule spelled out beneath.</summary>
        private void AddExitRuleChips(CalrarelExitRules.WhenIStop picked, Action<CalrarelExitRules.WhenIStop> onPick) {
            // Reports the starting rule at once, so the caller's field matches the highlighted
            // chip even if the owner never clicks.
            onPick(picked);
            // The negative top margin pulls the explanation up under the chip row; each click
            // rewrites it with the chosen rule's detail.
            var detail = new TextBlock { Text = CalrarelExitRules.Detail(picked), FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, -4, 0, 10) };
            detail.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            var rules = new[] { CalrarelExitRules.WhenIStop.Protect, CalrarelExitRules.WhenIStop.Close, CalrarelExitRules.WhenIStop.Keep };
            // Values round-trip through the enum's ToString and CalrarelExitRules.Parse, so Parse has
            // to accept every name listed in rules.
            AddChips("If I stop driving (you turn me off, TI Pro closes or crashes):",
                Array.ConvertAll(rules, v => v.ToString()), picked.ToString(),
                v => CalrarelExitRules.Label(CalrarelExitRules.Parse(v)),
                v => {
                    CalrarelExitRules.WhenIStop rule = CalrarelExitRules.Parse(v);
                    onPick(rule);
                    detail.Text = CalrarelExitRules.Detail(rule);
                });
            // Added after AddChips, so the explanation sits below the chips; the long caption puts
            // the label on its own line above them.
            AddToBody(detail);
        }

        public static bool AutoTradeHero(System.Windows.Forms.IWin32Window owner, string symbol) {
            // onlyButton gives "Not now" plus "Show me" and the symbol, so the result is true only
            // when the owner chose to see it.
            return ModernWindowHost.ShowDialog(new TimoCard("Meet Auto Trade",
                "Pick any chart, press Auto Trade, and I trade that stock for you. You choose the stock - I do the rest.",
                new[] { "1.  I get in right away - in SIM, with paper money.",
                         "2.  I set a Smart Stop, three profit legs and a trail. Every exit is on Auto.",
                         "3.  You watch it on the chart: my entry, stop and profit legs are drawn there.",
                         "4.  Stop me any time from the Money Machine row, or press TIGmo Full Auto to turn me off."
                }, false, "Show me " + symbol), owner);
        }

        /// <summary>
        /// Brands the frame: icon, title and brand border right away, then on Loaded replaces the
        /// frame's caption strip with a 52-unit horizontal gradient holding the mark tile and two
        /// lines of white text. The strip is taken to be the first child of the content DockPanel;
        /// if it is not a Border, the strip is left as it is.
        /// </summary>
        private void Dress() {
            Icon = TimoMark.Icon();
            Title = "TIGmo - Fully Automated Trading";
            // The brand border, instead of the shared frame's neutral grey.
            BorderBrush = new SolidColorBrush(TimoMark.Brand);
            Loaded += (s, e) => {
                // The frame's caption strip becomes the brand gradient with the mark.
                var strip = ((Content as DockPanel)?.Children.Count > 0)
                    ? (Content as DockPanel).Children[0] as Border : null;
                if (strip == null) return;
                strip.Height = 52; strip.BorderThickness = new Thickness(0);
                strip.Background = new LinearGradientBrush(System.Windows.Media.Color.FromRgb(11, 61, 145),
                    System.Windows.Media.Color.FromRgb(47, 134, 234), 0);
                var caption = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                var tile = new Border { Width = 30, Height = 30, CornerRadius = new CornerRadius(8),
                    Margin = new Thickness(0, 0, 10, 0), Background = new SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(64, 255, 255, 255)), Child = TimoMark.Element(22) };
                caption.Children.Add(tile);
                var words = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                words.Children.Add(new TextBlock { Text = "TIGmo", FontSize = 16, FontWeight = FontWeights.Bold,
                    FontFamily = TimoMark.NameFont, Foreground = Brushes.White });
                words.Children.Add(new TextBlock { Text = "Fully Automated Trading", FontSize = 10.5,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(216, 255, 255, 255)) });
                caption.Children.Add(words);
                strip.Child = caption;
            };
        }

        // --- One tappable choice row: icon disc, title and detail, in the
        // brand colour (or the loss red for a dangerous choice).
        private void Choice(string icon, string title, string detail,
                            Action click, bool primary = false, bool danger = false) {
            var brand = danger
                ? System.Windows.Media.Color.FromRgb(224, 79, 95)
                : TimoMark.Brand;
            var card = new Border {
                CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(4, 1, 1, 1),
                BorderBrush = new SolidColorBrush(brand), Padding = new Thickness(12, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 8), Cursor = System.Windows.Input.Cursors.Hand, Focusable = true
            };
            // The primary choice rests on a light brand wash.
            Brush rest = primary ? new SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(38, brand.R, brand.G, brand.B))
                : (Brush)(TryFindResource("SurfaceBrush") ?? Brushes.White);
            // Hover uses a stronger tint of the same colour; leaving restores the resting fill.
            Brush hover = new SolidColorBrush(System.Windows.Media.Color.FromArgb(64, brand.R, brand.G, brand.B));
            card.Background = rest;
            card.MouseEnter += (s, e) => card.Background = hover;
            card.MouseLeave += (s, e) => card.Background = rest;
            card.MouseLeftButtonUp += (s, e) => { if (click != null) click(); };
            card.KeyDown += (s, e) => { if (Key.Return == e.Key || Key.Space == e.Key) { if (click != null) click(); } };
            // This hooks the window's Loaded, not the row's; when several rows are primary, the
            // one added last runs last and keeps the focus.
            Loaded += (s, e) => { if (primary) card.Focus(); };
            var body = new DockPanel();
            // White glyph on the card's own border colour.
            var disc = new Border { Width = 34, Height = 34, CornerRadius = new CornerRadius(17),
                Margin = new Thickness(0, 0, 12, 0), Background = new SolidColorBrush(brand),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = icon, FontSize = 16, Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center } };
            DockPanel.SetDock(disc, Dock.Left); body.Children.Add(disc);
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var head = new TextBlock { Text = Shown(title),
                FontWeight = FontWeights.SemiBold, FontSize = 13.5 };
            head.SetResourceReference(TextBlock.ForegroundProperty, danger ? "LossBrush" : "TextBrush");
            var lines = new TextBlock { Text = Shown(detail),
                FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };
            lines.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            text.Children.Add(head); text.Children.Add(lines);
            body.Children.Add(text);
            card.Child = body;
            AddToBody(card);
        }

        /// <summary>How the after-hours card resolved.</summary>
        public enum AfterHoursChoice {
            /// <summary>Close the card and do nothing else.</summary>
            NotNow,
            /// <summary>Replay the last session.</summary>
            ReplaySession,
            /// <summary>Replay the whole day.</summary>
            ReplayDay,
            /// <summary>Trade the pre- or post-market.</summary>
            TradeExtended,
            /// <summary>Set up now, start trading at the open.</summary>
            StartAtOpen,
        }

        /// <summary>The card shown when the market is closed: replay, trade
        /// the extended session, start at the open, or nothing.</summary>
        public static AfterHoursChoice AfterHours(System.Windows.Forms.IWin32Window owner,
            TimoMarket.Phase phase, string greeting, IList<string> overnight = null, string unwatched = null) {
            // Bare card, so the choice rows are the only ways to answer.
            var card = new TimoCard(true);
            // The heading has three wordings: post-market, pre-market, and any other phase.
            card.Head(TimoMarket.Phase.PostMarket == phase ? "The market's closed - post-market is open."
                : TimoMarket.Phase.PreMarket == phase ? "Pre-market - the open is coming."
                : "The market's closed.", "TextBrush");
            card.Prose(greeting, "TextMutedBrush");
            // An unwatched-positions note replaces the overnight list; the overnight fact shows
            // only when there is no unwatched note.
            if (!string.IsNullOrEmpty(unwatched))
                card.Fact(unwatched + " Start me and I'll take them back.");
            if (overnight != null && overnight.Count > 0 && string.IsNullOrEmpty(unwatched))
                card.Fact("Held overnight: " + string.Join(", ", overnight) + " - I'll manage them again when I'm driving.");
            // Starts as NotNow, so closing the window without a choice returns NotNow.
            AfterHoursChoice choice = AfterHoursChoice.NotNow;
            bool preMarket = TimoMarket.Phase.PreMarket == phase;
            // Session replay is the primary row outside the extended sessions, and says
            // "yesterday's" in pre-market.
            card.Choice("▶", preMarket ? "Replay yesterday's session" : "Replay my last session",
                "The story of my last session, told out loud: the trades, the turning points, the score.",
                () => { choice = AfterHoursChoice.ReplaySession; card.DialogResult = true; },
                !TimoMarket.Extended(phase));
            // Whole-day replay is offered only when the phase is not pre-market.
            if (!preMarket)
                card.Choice("☰", "Replay the whole day", "Every session today, start to finish - the Full Story.",
                    () => { choice = AfterHoursChoice.ReplayDay; card.DialogResult = true; });
            // During an extended session this row is primary, so it takes the focus.
            if (TimoMarket.Extended(phase))
                card.Choice("☾", preMarket ? "Trade the pre-market" : "Trade the post-market",
                    "A different game: market orders won't fill, so I switch to limit orders and allow a wider spread. Stops still go out as limits through the price.",
                    () => { choice = AfterHoursChoice.TradeExtended; card.DialogResult = true; }, true);
            // Pre-market alone offers starting at the open, with the time written in the owner's
            // local offset by TimoMarket.YourTime.
            if (preMarket)
                card.Choice("☀", "Start at the open",
                    "Set me up now and I'll start trading at the open, " +
                    TimoMarket.YourTime(9, 30, TimoMarket.LocalOffsetNow()) + " your time, with market orders as usual.",
                    () => { choice = AfterHoursChoice.StartAtOpen; card.DialogResult = true; });
            card.Choice("✋", "Not now", "Leave TIGmo parked.",
                () => { choice = AfterHoursChoice.NotNow; card.DialogResult = false; });
            ModernWindowHost.ShowDialog(card, owner);
            // The choice comes from the row handlers; the dialog result itself is not used.
            return choice;
        }

        /// <summary>Full Auto's off card: protect, close or keep, with the counts.</summary>
        private TimoCard(int openOrders, int positions, IList<string> picks,
                         CalrarelExitRules.WhenIStop current) : base("TIGmo Full Auto") {
            // Builds the off card: two pluralised count sentences, three rule rows, and a "Keep
            // TIGmo driving" button as the default way out.
            Dress();
            Head("Turning off TIGmo", "TextBrush");
            // Plural endings follow each count, e.g. 1 and 2 give "1 open order and 2 positions",
            // and the verb is "is" only when the two counts add up to one.
            string stock = openOrders + " open order" + (1 == openOrders ? "" : "s") +
                           " and " + positions + " position" + (1 == positions ? "" : "s");
            Prose("You are turning off the CyleNia Fully Automated Trading System - " +
                "TIGmo. There " + (1 == openOrders + positions ? "is " : "are ") + stock +
                ". I can protect them with stops at the broker, close them all, or you can take over. Let me know which.", "TextMutedBrush");
            // Names the owner's Auto Trade picks with singular or plural wording, e.g. one pick
            // gives "X (your Auto Trade pick) stops too." and two give "X, Y (your Auto Trade
            // picks) stop too."
            if (picks != null && picks.Count > 0) Fact(string.Join(", ", picks) +
                " (your Auto Trade pick" + (1 == picks.Count ? "" : "s") + ") stop" +
                (1 == picks.Count ? "s" : "") + " too.");
            AddToBody(Caption("If I stop driving (you turn me off, TI Pro closes or crashes):".ToUpperInvariant()));
            // Each rule row sets _off and closes with a true result; the row for current is
            // primary, so it gets the wash and the load-time focus.
            Action<CalrarelExitRules.WhenIStop, string, string, string, bool> choice =
                (rule, icon, title, detail, danger) => Choice(icon, title, detail,
                    () => { _off = rule; DialogResult = true; }, rule == current, danger);
            choice(CalrarelExitRules.WhenIStop.Protect, "⛨", "Protect with stops at the broker",
                "Cancel the open orders. The positions stay open with my stops resting at the broker - they work even with TI Pro closed.", false);
            // The only danger row, drawn in the loss red.
            choice(CalrarelExitRules.WhenIStop.Close, "✕", "Close everything",
                "Cancel every open order and close every position. Everything flat.", true);
            choice(CalrarelExitRules.WhenIStop.Keep, "✋", "Keep holding - I'll take over",
                "Leave the orders working and the positions open, with no stops. You take the risk.", false);
            // Default to backing out.
            Button keep = AddButton("Keep TIGmo driving", true, false, () => DialogResult = false);
            keep.IsCancel = true;
            // Subscribed after the rows' focus handlers, so on load this button ends up with the
            // focus over the current rule's row.
            Loaded += (s, e) => keep.Focus();
        }

        /// <summary>A bare card: the dressed frame with no buttons.</summary>
        private TimoCard(bool bare) : base("TIGmo Full Auto") {
            // Dress only; callers add every heading, row and button themselves.
            Dress();
        }

        /// <summary>
        /// Builds the text card and picks one button layout, checked in order: choices, then
        /// onlyButton, then ask, then a lone OK. A null head becomes empty text, and each fact is
        /// added through Fact.
        /// </summary>
        private TimoCard(string head, string lead, string[] facts, bool ask,
                          string onlyButton = null, string[] choices = null, int primary = 0)
            : base("TIGmo Full Auto") {
            Dress();
            _head = Head(head ?? "", "TextBrush");
            _lead = Prose(lead, "TextMutedBrush");
            foreach (string fact in facts ?? new string[0]) Fact(fact);
            // Choice buttons follow "Not now"; each handler records its own index and closes with
            // a true result.
            if (choices != null && choices.Length > 0) {
                AddButton("Not now", false, false, () => DialogResult = false).IsCancel = true;
                Button first = null;
                for (int i = 0; i < choices.Length; i++) {
                    // Each button's handler needs its own copy of the loop index.
                    int pick = i;
                    var button = AddButton(choices[i], i == primary, false,
                        () => { _choice = pick; DialogResult = true; });
                    if (i == primary) first = button;
                }
                // A primary index outside the range leaves every choice unhighlighted and nothing
                // focused.
                if (first != null) Loaded += (s, e) => first.Focus();
                return;
            }
            if (onlyButton != null) {
                // Pairs "Not now" with the caller's one button; the caller's button takes focus on
                // load.
                Button close = AddButton("Not now", false, false, () => DialogResult = false);
                Button next = AddButton(onlyButton, true, false, () => DialogResult = true);
                close.IsCancel = true;
                Loaded += (s, e) => next.Focus();
                return;
            }
            if (ask) {
                Button no = AddButton("Not now", false, false, () => DialogResult = false);
                Button go = AddButton("Go Full Auto", true, false, () => DialogResult = true);
                no.IsCancel = true;  // Esc = Not now
                Loaded += (s, e) => go.Focus();
            } else {
                // Esc/close just dismiss the card.
                Button close = AddButton("OK", true, false, () => DialogResult = true);
                close.IsCancel = true;
                Loaded += (s, e) => close.Focus();
            }
        }

        /// <summary>Ask for a new stop price; null when cancelled.</summary>
        public static double? AskStop(System.Windows.Forms.IWin32Window owner, string symbol,
                                      double? stopNow, double? last) {
            // Prices are shown and parsed with the invariant culture, so the decimal point is
            // always "." whatever the owner's regional settings.
            CultureInfo inv = CultureInfo.InvariantCulture;
            var card = new TimoCard(true);
            card.Head("Move the " + symbol + " stop", "TextBrush");
            // The format keeps 2 to 4 decimals, e.g. 12.5 shows as "12.50" and 3.14159 as
            // "3.1416".
            card.Prose("Now: " + (stopNow.HasValue ? "$" + stopNow.Value.ToString("0.00##", inv) : "none") +
                (last.HasValue ? "   ·   price $" + last.Value.ToString("0.00##", inv) : "") +
                ". Your stop stays where you put it - TIGmo won't move it.", "TextMutedBrush");
            TextBox price = card.AddInput("New stop $:", "TextMutedBrush");
            if (stopNow.HasValue) price.Text = stopNow.Value.ToString("0.00##", inv);
            // The Loaded handlers run first, including the "Set my stop" row's focus; the posted
            // Input-priority call runs after them, so the price box ends up focused with its text
            // selected.
            card.Loaded += (s, e) => card.Dispatcher.BeginInvoke(new Action(() => { price.Focus(); price.SelectAll(); }),
                System.Windows.Threading.DispatcherPriority.Input);
            double? picked = null;
            card.Choice("✓", "Set my stop", "TIGmo keeps it exactly there.", () => {
                double value;
                // Whitespace and a leading "$" are stripped, and the value must parse as a
                // positive number; "$12.40" gives 12.4, while "0" or "abc" puts focus back in the
                // box and keeps the card open.
                if (double.TryParse((price.Text ?? "").Trim().TrimStart('$'), NumberStyles.Float, inv, out value) && value > 0) {
                    picked = value;
                    card.DialogResult = true;
                    return;
                }
                price.Focus();
            }, true);
            card.Choice("✕", "Cancel", "Leave it where it is.", () => card.DialogResult = false);
            ModernWindowHost.ShowDialog(card, owner);
            // Null unless a valid price was confirmed, including when the card is closed or
            // cancelled.
            return picked;
        }

        /// <summary>How the after-restart card was answered.</summary>
        public enum RestartChoice {
            /// <summary>
            /// The default answer, returned when the card is closed without a choice.
            /// </summary>
            TakeOver,
            PickUp,
            /// <summary>From zero - a new day, no anchor.</summary>
            Fresh,
            CloseThem,
        }

        /// <summary>The card after TI Pro closed while TIGmo was driving: pick
        /// up, start fresh, close what's open, or take over.  LIVE accounts
        /// need the word LIVE typed before picking up.</summary>
        public static RestartChoice AfterRestart(System.Windows.Forms.IWin32Window owner, string account,
            IList<string> overnight = null, string unwatched = null, string head = null, bool live = false) {
            var card = new TimoCard(true);
            // Tag added after the account name in the prose.
            string side = live ? " (LIVE)" : " (SIM)";
            card.Head(head ?? (live ? "I was driving " + account + " - real money - when TI Pro closed."
                : "I was driving when TI Pro closed."), "TextBrush");
            if (!string.IsNullOrEmpty(unwatched))
                card.Prose(unwatched, "TextMutedBrush");
            else
                card.Prose(overnight != null && overnight.Count > 0
                    ? "We held " + string.Join(", ", overnight) + " overnight in " + account + side +
                      ". Pick up and I'll manage them again from the open - stops, profit steps and trail."
                    : "I was trading in " + account + side + " when TI Pro closed. Pick up and I'll take back " +
                      (live ? "what matches the stops I saved. Anything else there stays yours." : "anything still open there."),
                    "TextMutedBrush");
            // Only LIVE accounts get the confirmation box; SIM needs no typing.
            TextBox word = live ? card.AddInput("Type LIVE to pick up:", "TextMutedBrush") : null;
            // True for SIM, or when the trimmed box text matches LIVE in any case, e.g. " live "
            // passes.
            Func<bool> typed = () => word == null || "LIVE" == (word.Text ?? "").Trim().ToUpperInvariant();
            if (word != null) card.Loaded += (s, e) => card.Dispatcher.BeginInvoke(new Action(() => word.Focus()),
                System.Windows.Threading.DispatcherPriority.Input);
            bool unwatchedHeld = !string.IsNullOrEmpty(unwatched);
            RestartChoice choice = RestartChoice.TakeOver;
            // Pick up is the primary row; for a LIVE account it refuses until the word is typed.
            card.Choice("↻", "Pick up where I left off", "Start TIGmo again in " + account +
                (live ? " and take back what matches the stops I saved." : " and take back what's open, with stops from the current price."),
                () => {
                    // typed() is false only when the box exists, so word is never null here.
                    if (!typed()) { word.Focus(); return; }
                    choice = RestartChoice.PickUp;
                    card.DialogResult = true;
                }, true);
            // Closing positions is offered only when unwatched positions are held and the account
            // is not LIVE.
            if (unwatchedHeld && !live)
                card.Choice("✕", "Close them", "Close every position in " + account +
                    " now, and cancel my stops at the broker. TIGmo stays off.",
                    () => { choice = RestartChoice.CloseThem; card.DialogResult = true; }, false, true);
            // Start fresh needs the same typed confirmation as Pick up on a LIVE account.
            card.Choice("✦", "Start fresh", "Start TIGmo again in " + account +
                " from zero - a new score, a new story, no anchor. Anything still open stays yours.",
                () => {
                    if (!typed()) { word.Focus(); return; }
                    choice = RestartChoice.Fresh;
                    card.DialogResult = true;
                });
            // Its false result is ignored; the returned choice is what counts.
            card.Choice("✋", unwatchedHeld ? "Keep them - I'll take over" : "I'll take over",
                "Leave TIGmo off. What's open in " + account + " is yours - any stop of mine at the broker stays until you change it.",
                () => { choice = RestartChoice.TakeOver; card.DialogResult = false; });
            ModernWindowHost.ShowDialog(card, owner);
            return choice;
        }

        /// <summary>Positions already held where TIGmo is moving: the owner
        /// marks the ones TIGmo manages.  Null when the card is dismissed.</summary>
        public static List<string> AskAboutOpen(System.Windows.Forms.IWin32Window owner, string account,
            IList<Tuple<string, decimal>> positions, bool live) {
            var card = new TimoCard(true);
            // A null list counts as zero positions and draws no rows.
            int count = positions == null ? 0 : positions.Count;
            card.Head("You already hold " + count + (1 == count ? " position" : " positions") + " in " + account + ".", "TextBrush");
            card.Prose("Pick the ones you want me to manage - my stop at the broker, profit steps and trail, and they count toward my seats. The rest stay yours: no stops of mine, no selling, and I won't buy more of them." +
                (live ? " This is real money." : ""), "TextMutedBrush");
            // Symbols are compared ignoring case, so marking the same symbol twice keeps one
            // entry.
            var manage = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Tuple<string, decimal> position in positions ?? new Tuple<string, decimal>[0]) {
                string symbol = position.Item1;
                // One keep/manage row per position, with a negative quantity shown as short, e.g.
                // ("X", -200) reads "X  ·  short 200 shares". Every row starts on "keep", and the
                // label's length decides whether the chips sit beside it or below it.
                card.AddChips(symbol + "  ·  " + (position.Item2 < 0 ? "short " : "") +
                    Math.Abs(position.Item2).ToString("N0") + " shares",
                    new[] { "keep", "manage" }, "keep",
                    v => "manage" == v ? "🛡 Manage it" : "Keep it mine",
                    v => { if ("manage" == v) manage.Add(symbol); else manage.Remove(symbol); });
            }
            bool go = false;
            card.Choice("➜", "Move TIGmo there",
                "With the ones marked Manage. You can hand me any of the others later from the chart's +TIGmo.",
                () => { go = true; card.DialogResult = true; }, true);
            ModernWindowHost.ShowDialog(card, owner);
            // Null unless "Move TIGmo there" was clicked; otherwise the marked symbols, in no set
            // order, and possibly none.
            return go ? new List<string>(manage) : null;
        }
    }
}
