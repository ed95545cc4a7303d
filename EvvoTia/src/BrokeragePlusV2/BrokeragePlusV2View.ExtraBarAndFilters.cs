/*
 * Builds the code-made controls of an extra positions pane: its Rapid action bar, a Money Machine
 * status chip with its own stop button, and the account, type and strategy filter toggles with
 * their popups. Each builder creates WPF elements, themes most of them through resource
 * references, and stores the elements that later code updates on the ExtraPositionsPane runtime
 * object (RapidBar, RapidStack, MmChip, AccountToggle, TypeToggle, StrategyToggle and so on). The
 * filter popups open and close through a binding to their toggle's IsChecked. Closing a popup
 * rebuilds the dock layout, while each strategy checkbox change rebuilds the pane itself. The
 * chip's stop button either offers a stop choice for running sessions or releases trailed
 * positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using CyleNia.XML;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Interaction logic for BrokeragePlusV2View.xaml</summary>
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        #region Extra positions pane

        /// <summary>The extra pane's own Rapid bar: an action set that governs that pane.</summary>
        private System.Windows.FrameworkElement BuildExtraRapidBar(System.Windows.Controls.DataGrid grid, ExtraPositionsPane runtime)
        {
            // Captured by the drag closures below: AttachRapidDrag reads and writes it through the
            // getter and setter lambdas, and the drop callback docks the pane at whatever zone was
            // last written, not at the value seen when the lambda was made.
            var dockZone = DockZone.None;
            var bar = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(8, 5, 8, 5)
            };
            // SetResourceReference makes the brush a dynamic lookup, so a theme swap recolours the
            // bar without rebuilding it.
            bar.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            bar.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            runtime.RapidBar = bar;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // Both scroll bars are hidden, so the horizontal panel never shows a bar; buttons
            // wider than the bar are clipped rather than wrapped onto a second line.
            var scroller = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                Content = panel
            };
            bar.Child = scroller;
            runtime.RapidStack = panel;

            var grip = new Grid
            {
                Background = Brushes.Transparent,
                Cursor = Cursors.SizeAll,
                ToolTip = "Drag to dock Rapid to another edge"
            };
            LayoutRapidGrip(grip, false);
            // The grip is the first child of the panel, so it stays at the left of the bar ahead
            // of every action button.
            runtime.RapidHandle = grip;
            panel.Children.Add(grip);
            // The drag is wired with the pane body and the runtime's drop overlay; when the drop
            // completes, DockExtraPane receives the grid and the current value of dockZone.
            AttachRapidDrag(grip, runtime.Body, runtime.DropOverlay, () => dockZone, z => dockZone = z, () => DockExtraPane(grid, dockZone));

            var rapidAct = (Style)FindResource("RapidAct");
            var flattenBtn = RapidBtn("Flatten", "RapidFlattenBg", "RapidFlattenLine", "RapidFlattenFg", AskExtraFlatten);
            // Each verb lambda reads runtime.Grid when the button is clicked, not when the bar is
            // built, so the button follows whatever grid the runtime holds at that moment.
            var halfBtn = RapidBtn("½", "RapidHalfBg", "RapidHalfLine", "RapidHalfFg", () => RunExtraVerb(g => g.RapidHalf(runtime.Grid)));
            var doubleBtn = RapidBtn("Double", "RapidDoubleBg", "RapidDoubleLine", "RapidDoubleFg", () => RunExtraVerb(g => g.RapidDouble(runtime.Grid)));
            var reverseBtn = RapidBtn("Reverse", "RapidReverseBg", "RapidReverseLine", "RapidReverseFg", () => RunExtraVerb(g => g.RapidReverse(runtime.Grid)));
            var limitOutBtn = RapidBtn("Limit Out", "RapidLimitOutBg", "RapidLimitOutLine", "RapidLimitOutFg", () => RunExtraVerb(g => g.RapidLimitOut(runtime.Grid)));
            Button stopBtn = null;
            stopBtn = RapidBtn("Stop", "RapidStopBg", "RapidStopLine", "RapidStopFg", AskExtraStop);

            var preceding = new StackPanel { Orientation = Orientation.Horizontal };
            // The outline is drawn in a 12 by 12 box, and Uniform stretch scales it down to the 10
            // by 10 icon size.
            var stopIcon = new Path
            {
                Data = Geometry.Parse("M3.5,0 L8.5,0 L12,3.5 L12,8.5 L8.5,12 L3.5,12 L0,8.5 L0,3.5 Z"),
                Width = 10,
                Height = 10,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            stopIcon.SetResourceReference(Shape.FillProperty, "RapidStopIcon");
            preceding.Children.Add(stopIcon);
            preceding.Children.Add(new TextBlock { Text = "Stop", VerticalAlignment = VerticalAlignment.Center });
            // This replaces the plain text content that RapidBtn gave the button with the icon
            // followed by the label.
            stopBtn.Content = preceding;
            stopBtn.ToolTip = "Add or modify the selected position's stop - or tighten / cancel the stops of several selected positions";
            // Every action button starts disabled; this method itself never turns any of them back
            // on.
            flattenBtn.IsEnabled = halfBtn.IsEnabled = doubleBtn.IsEnabled = reverseBtn.IsEnabled =
             limitOutBtn.IsEnabled = stopBtn.IsEnabled = false;
            UpdateExtraRapidPerm(runtime);
            // The null-conditional call means a click before the runtime has a grid does nothing.
            var allBtn = RapidBtn("All", "RapidAllBg", "RapidAllLine", "RapidAllFg", () => runtime.Grid?.SelectAll());
            // SelectExtraByType takes true to select long positions and false to select short
            // ones.
            var logBtn = RapidBtn("Long", "RapidLongBg", "RapidLongLine", "RapidLongFg", () => SelectExtraByType(runtime, true));
            var shortBtn = RapidBtn("Short", "RapidShortBg", "RapidShortLine", "RapidShortFg", () => SelectExtraByType(runtime, false));

            Button tradeBtn = null;
            Path switchIcon = null;
            UpdateExtraRapidPerm(runtime);
            // RapidBtn first themes the button with the chrome resource keys; the fixed colours
            // set further down then override its background, border and foreground.
            tradeBtn = RapidBtn("Trade", "ChromeBrush", "LineBrush", "TextBrush", OpenFloatingTicket);
            var whiteFg = Brushes.White;
            var icon = new Path
            {
                Data = Geometry.Parse("M2.5,0.5 L11.5,0.5 Q13.5,0.5 13.5,2.5 L13.5,10.5 Q13.5,12.5 11.5,12.5 L2.5,12.5 Q0.5,12.5 0.5,10.5 L0.5,2.5 Q0.5,0.5 2.5,0.5 Z M4.5,0.5 L4.5,12.5 M10,4 L7.5,6.5 L10,9"),
                Width = 14,
                Height = CaptionRow,
                Stretch = Stretch.Uniform,
                Stroke = whiteFg,
                StrokeThickness = 1.2,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0)
            };
            tradeBtn.Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    icon,
                    new TextBlock { Text = "Trade", FontWeight = FontWeights.Bold, Foreground = whiteFg, VerticalAlignment = VerticalAlignment.Center }
                }
            };
            // These are fixed brushes, not resource references, so the Trade button keeps the same
            // blue whatever the theme.
            tradeBtn.Background = new SolidColorBrush(Color.FromRgb(42, 70, 108));
            tradeBtn.BorderBrush = new SolidColorBrush(Color.FromRgb(92, 128, 176));
            tradeBtn.Foreground = whiteFg;
            tradeBtn.Margin = new Thickness(0, 0, 3, 0);
            tradeBtn.ToolTip = TradeButtonToolTip;
            // A second Path is needed because a WPF element can have only one visual parent and
            // icon already sits inside tradeBtn; only the geometry is shared.
            switchIcon = new Path
            {
                Data = icon.Data,
                Width = 14,
                Height = CaptionRow,
                Stretch = Stretch.Uniform,
                Stroke = whiteFg,
                StrokeThickness = 1.2,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                VerticalAlignment = VerticalAlignment.Center
            };

            ApplyExtraBtnTheme(flattenBtn, RapidIconText("0"), "Flatten");
            ApplyExtraBtnTheme(halfBtn, RapidIconText("½"), "Half");
            ApplyExtraBtnTheme(doubleBtn, RapidIconText("2×"), "Double");
            ApplyExtraBtnTheme(reverseBtn, RapidIcon("M1,4 L11,4 M8,1 L11,4 L8,7 M11,10 L1,10 M4,7 L1,10 L4,13", "RapidReverseFg", CaptionRow, TightTitleRow), "Reverse");
            ApplyExtraBtnTheme(limitOutBtn, RapidIcon("M6,1 L1.5,1 Q1,1 1,1.5 L1,11.5 Q1,12 1.5,12 L6,12 M5,6.5 L12,6.5 M9,3.5 L12,6.5 L9,9.5", "RapidLimitOutFg", CaptionRow, TightTitleRow), "Limit Out");
            ApplyExtraBtnTheme(stopBtn, RapidIcon("M6.5,0.8 L12,2.8 L12,6.5 Q12,10.6 6.5,12.6 Q1,10.6 1,6.5 L1,2.8 Z", "RapidStopFg", TightTitleRow, CaptionRow), "Stop");
            ApplyExtraBtnTheme(allBtn, RapidIconText("All"), "Select all");
            ApplyExtraBtnTheme(logBtn, RapidIconText("L"), "Select long positions");
            ApplyExtraBtnTheme(shortBtn, RapidIconText("S"), "Select short positions");
            ApplyExtraBtnTheme(tradeBtn, switchIcon, "Open trade ticket");

            // When the bar is resized, the label's maximum width becomes the new width minus
            // RapidFixedTail minus 16, never less than 20. A bar narrow enough to make that result
            // negative still leaves the label 20 wide.
            bar.SizeChanged += (_, e) =>
            {
                var last = runtime.RapidLabel;
                // Before a RapidLabel exists there is nothing to size, and the overflow reconcile
                // is skipped along with it.
                if (last == null) return;
                var promoted = e.NewSize.Width;
                last.MaxWidth = Math.Max(20, promoted - RapidFixedTail - 16);
                ReconcileOverflowToggle(runtime);
            };
            // The overflow toggle also depends on the grid selection, so it is reconciled on every
            // selection change as well as on resize.
            grid.SelectionChanged += (_, __) => ReconcileOverflowToggle(runtime);
            return bar;
        }

        /// <summary>
        /// Builds the Money Machine chip collapsed; UpdateExtraMoneyMachineChip shows it and fills
        /// its text. The chip holds a prefix text block, an account text block and a stop button,
        /// and the three elements are stored on the runtime.
        /// </summary>
        private void AppendExtraMoneyMachineChip(StackPanel right, ExtraPositionsPane runtime)
        {
            var chip = new Border
            {
                CornerRadius = new CornerRadius(3),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(7, 1, 3, 1),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Collapsed
            };
            chip.SetResourceReference(Border.BackgroundProperty, "RapidLongBg");
            chip.SetResourceReference(Border.BorderBrushProperty, "RapidLongLine");

            var chipStack = new StackPanel { Orientation = Orientation.Horizontal };
            // The mark shows the "MM · " prefix and the body shows an account name or a count,
            // both written by UpdateExtraMoneyMachineChip.
            var mark = new TextBlock { FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            mark.SetResourceReference(TextBlock.ForegroundProperty, "RapidLongFg");
            chipStack.Children.Add(mark);

            var body = new TextBlock { FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            body.SetResourceReference(TextBlock.ForegroundProperty, "RapidLongFg");
            chipStack.Children.Add(body);

            var stop = new Button
            {
                Content = "Stop",
                Style = (Style)FindResource("FlatButton"),
                FontSize = 10.5,
                Padding = new Thickness(7, 0, 7, 0),
                Margin = new Thickness(7, 0, 0, 0),
                Cursor = Cursors.Hand,
                ToolTip = "Stop the Money Machine on the account this tab is showing - or, for positions handed over with Manage by Money Machine, stop trailing them. Stops already placed at the broker stay where they are either way."
            };
            stop.SetResourceReference(Control.BackgroundProperty, "RapidStopBg");
            stop.SetResourceReference(Control.ForegroundProperty, "RapidStopFg");
            // Running sessions and trailed positions are looked up again at click time, so the
            // button acts on the state as it is when clicked, not as it was when the chip was
            // built.
            stop.Click += (s, e) =>
            {
                var runningRows = RunningSessionsFor(runtime);
                // Running sessions get the stop choice; otherwise positions handed to the
                // Money Machine are released from trailing.
                if (runningRows.Count > 0)
                {
                    // The choice popup is anchored below this stop button.
                    ShowStopChoiceFor(runningRows, stop);
                }
                else
                {
                    var trailing = TrailedInPane(runtime);
                    if (trailing.Count > 0)
                    {
                        // When _robot is null the click does nothing, even though positions are
                        // trailing.
                        _robot?.StopTrailing(trailing);
                    }
                }
            };
            chipStack.Children.Add(stop);

            chip.Child = chipStack;
            right.Children.Add(chip);

            // MmChipText holds the prefix block (mark) and MmChipAccount holds the account block
            // (body), whatever their names suggest.
            runtime.MmChip = chip;
            runtime.MmChipText = mark;
            runtime.MmChipAccount = body;
        }

        /// <summary>Money Machine sessions this pane's grid is showing accounts for - every running session when the pane is unscoped.</summary>
        private List<MoneyMachineRowViewModel> RunningSessionsFor(ExtraPositionsPane runtime)
        {
            // A null Register or a null session list yields an empty list. Each running session is
            // matched to the existing row view model by reference, and a fresh
            // MoneyMachineRowViewModel is wrapped around it when no row matches; that fresh row is
            // not added to _moneyMachineRows.
            var running = (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .Where(session => session != null && session.AutoTradingRunning)
                .Select(session => _moneyMachineRows.FirstOrDefault(r => ReferenceEquals(r?.Session, session)) ?? new MoneyMachineRowViewModel(session))
                .ToList();
            var scoped = EffectiveAccounts(runtime);
            // A null scope from EffectiveAccounts means the pane is unscoped, so every running
            // session counts.
            if (scoped == null)
            {
                return running;
            }
            // Account names in the scope are mapped to their models, and a session is kept when
            // any of those models is the account it trades.
            var tabAccounts = Accounts.Where(a => a != null && scoped.Contains(a.Name)).Select(a => a.Model).Where(a => a != null).ToList();
            return running.Where(r => tabAccounts.Any(a => SameAccountAsSession(a, r))).ToList();
        }

        /// <summary>Whether a pane account is the account a Money Machine session is trading - running or configured.</summary>
        private static bool SameAccountAsSession(Account account, MoneyMachineRowViewModel row)
        {
            // Either side missing means no match.
            if (account == null || row?.Session == null)
            {
                return false;
            }
            var code = account.Broker?.InternalCode();
            // An account whose broker yields no internal code can never match, even when the user
            // account ids are equal.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            var sessionAccount = row.Session.Account;
            // The session's live Account takes precedence; its user account id and its broker code
            // must both equal the pane account's.
            if (sessionAccount != null)
            {
                return sessionAccount.UserAccountId == account.UserAccountId && code == sessionAccount.Broker?.InternalCode();
            }
            // Without a live account the configured settings decide, so a session that is
            // configured but not yet bound to an account can still match.
            var settings = row.Session.MoneyMachineSettings;
            return settings != null && settings.UserAccountId == account.UserAccountId && code == settings.BrokerInternalCode;
        }

        /// <summary>Shows which account this pane's running Money Machine is trading, and how many.</summary>
        private void UpdateExtraMoneyMachineChip(ExtraPositionsPane runtime)
        {
            // The pane has no chip to update, so the call does nothing.
            if (runtime?.MmChip == null)
            {
                return;
            }
            var running = RunningSessionsFor(runtime);
            var trailing = TrailedInPane(runtime);
            // With nothing running and nothing trailed, the chip is hidden.
            if (running.Count == 0 && trailing.Count == 0)
            {
                runtime.MmChip.Visibility = Visibility.Collapsed;
                return;
            }
            if (running.Count == 0)
            {
                // No session is running, but positions handed over are still being trailed.
                runtime.MmChip.Visibility = Visibility.Visible;
                runtime.MmChipText.Text = "MM · ";
                runtime.MmChipAccount.Text = trailing.Count + " managed";
                // Clearing the effect keeps a text effect set elsewhere from staying on the count
                // text.
                runtime.MmChipAccount.Effect = null;
                return;
            }
            runtime.MmChip.Visibility = Visibility.Visible;
            runtime.MmChipText.Text = "MM · ";
            // A single session shows its shown account name; two or more show a count instead,
            // such as "3 accounts" for three sessions.
            if (running.Count == 1)
            {
                runtime.MmChipAccount.Text = running[0].ShownAccountName;
                return;
            }
            runtime.MmChipAccount.Text = running.Count + " accounts";
            runtime.MmChipAccount.Effect = null;
        }

        /// <summary>
        /// Offers stop-and-close or stop-and-keep for the given running sessions, in a popup
        /// below the given element.
        /// </summary>
        private void ShowStopChoiceFor(List<MoneyMachineRowViewModel> rows, FrameworkElement near)
        {
            // A null or empty list opens no popup.
            if (rows == null || rows.Count == 0)
            {
                return;
            }
            // The popup is not added to the visual tree; it is placed by PlacementTarget, and
            // StaysOpen false closes it on a click outside.
            var popup = new Popup
            {
                PlacementTarget = near,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true
            };
            var list = new StackPanel();

            // Each choice captures rows and its own close flag; StopSelectedSessions gets true for
            // stop-and-close and false for stop-and-keep.
            void AddChoice(string label, bool close)
            {
                var item = new Button
                {
                    Content = label,
                    Style = (Style)FindResource("SubtleButton"),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0),
                    Padding = new Thickness(6, 4, 6, 4)
                };
                item.Click += (s, e) => StopSelectedSessions(rows, close);
                list.Children.Add(item);
            }

            AddChoice("Stop and close positions", true);
            AddChoice("Stop and keep positions open", false);
            var border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                MinWidth = 210,
                Child = list
            };
            border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            popup.Child = border;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Builds the ACCOUNT heading and combo-like toggle, plus the popup with the account
        /// checklist. The toggle's content is rebuilt from the runtime each time the popup closes.
        /// </summary>
        private void AppendExtraAccountFilter(StackPanel row, string instanceId, ExtraPositionsPane runtime)
        {
            var accountGroup = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            var accountHeading = new TextBlock
            {
                Text = "ACCOUNT",
                FontSize = 9,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0)
            };
            accountHeading.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            accountGroup.Children.Add(accountHeading);
            var accountToggle = new ToggleButton
            {
                Style = (Style)FindResource("ComboLikeToggle"),
                MinWidth = 84,
                MaxWidth = 130,
                Content = AccountFilterContent(runtime)
            };
            accountGroup.Children.Add(accountToggle);
            row.Children.Add(accountGroup);
            runtime.AccountGroup = accountGroup;
            // Both elements are stored on the runtime so other code can change their visibility or
            // content later.
            runtime.AccountToggle = accountToggle;
            var checklist = new StackPanel();
            // The header builder receives the checklist panel it sits above, and both are tied to
            // this pane's instance id.
            var accountPopupHeader = BuildExtraAccountPopupHeader(instanceId, checklist);
            var accountPopupStack = new StackPanel();
            accountPopupStack.Children.Add(accountPopupHeader);
            accountPopupStack.Children.Add(checklist);
            var accountPopupBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10),
                MinWidth = 180,
                Child = accountPopupStack
            };
            accountPopupBorder.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            accountPopupBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var accountPopup = new Popup
            {
                PlacementTarget = accountToggle,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
                Child = accountPopupBorder
            };
            // Popup.IsOpen binds two-way by default, so the toggle opens the popup, and a popup
            // closed by an outside click unchecks the toggle again.
            accountPopup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = accountToggle });
            // The checklist is rebuilt on every open, so it reflects the accounts as they are at
            // that moment.
            accountPopup.Opened += (s, e) => RefreshExtraAccountChecklist(instanceId, checklist);
            // The label is recomputed before the toggle content is rebuilt from it; the dock
            // layout rebuild and the follower refresh then run once per close, not once per
            // checkbox.
            accountPopup.Closed += (s, e) =>
            {
                RecomputeExtraAccountLabel(runtime);
                accountToggle.Content = AccountFilterContent(runtime);
                RebuildDockLayout();
                RefreshFollowers();
            };
            // A Popup takes no layout space, so adding it to the row only gives it a parent there.
            row.Children.Add(accountPopup);
        }

        /// <summary>
        /// Builds the TYPE heading, toggle and Long/Short popup, then appends the strategy filter
        /// and the status pill, so they follow the type filter in the row in that order.
        /// </summary>
        private void AppendExtraTypeFilter(StackPanel row, string instanceId, ExtraPositionsPane runtime)
        {
            var typeHeading = new TextBlock
            {
                Text = "TYPE",
                FontSize = 9,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 6, 0)
            };
            typeHeading.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            row.Children.Add(typeHeading);

            var typeToggle = new ToggleButton
            {
                Style = (Style)FindResource("ComboLikeToggle"),
                MinWidth = 64,
                MaxWidth = 100,
                Content = runtime.TypeLabel
            };
            row.Children.Add(typeToggle);
            runtime.TypeToggle = typeToggle;

            var typeItem = new Thickness(2, 3, 2, 3);
            // Shared builder for the two type checkboxes; both Checked and Unchecked report the
            // new state through onChange.
            CheckBox TypeCheck(string content, bool isChecked, Thickness margin, Action<bool> onChange)
            {
                // IsChecked is set in the initializer before the handlers are attached, so
                // building the checkbox never fires onChange.
                var check = new CheckBox
                {
                    Style = (Style)FindResource("ThemeCheck"),
                    Content = content,
                    IsChecked = isChecked,
                    Margin = margin,
                    FontSize = TightTitleRow
                };
                check.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                check.Checked += (s, e) => onChange(true);
                check.Unchecked += (s, e) => onChange(false);
                return check;
            }
            // Each change is stored on the runtime first and then reported through
            // TypeFilterChanged, so that handler sees the new flag.
            var typeLongCheck = TypeCheck("Long", runtime.TypeShowLong, typeItem, value =>
            {
                runtime.TypeShowLong = value;
                TypeFilterChanged(instanceId, runtime);
            });
            var typeShortCheck = TypeCheck("Short", runtime.TypeShowShort, typeItem, value =>
            {
                runtime.TypeShowShort = value;
                TypeFilterChanged(instanceId, runtime);
            });

            var typeHeadingOnOpen = new TextBlock
            {
                Text = "SHOW TYPE",
                FontSize = 9,
                Margin = new Thickness(2, 0, 2, 6)
            };
            typeHeadingOnOpen.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            var typePopupHost = new StackPanel();
            typePopupHost.Children.Add(typeHeadingOnOpen);
            typePopupHost.Children.Add(typeLongCheck);
            typePopupHost.Children.Add(typeShortCheck);
            var typePopupFrame = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10),
                MinWidth = 130,
                Child = typePopupHost
            };
            typePopupFrame.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            typePopupFrame.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var typePopup = new Popup
            {
                PlacementTarget = typeToggle,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
                Child = typePopupFrame
            };
            typePopup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = typeToggle });
            // The filter has already been applied by each checkbox change; closing the popup only
            // rebuilds the dock layout.
            typePopup.Closed += (s, e) =>
            {
                RebuildDockLayout();
            };
            row.Children.Add(typePopup);

            AppendExtraStrategyFilter(row, instanceId, runtime);
            AppendExtraStatusPill(row, instanceId, runtime);
        }

        /// <summary>
        /// Builds the STRATEGY heading, toggle and popup inside a block that starts collapsed; this
        /// method never shows it, but the block is stored on the runtime as StrategyBlock.
        /// </summary>
        private void AppendExtraStrategyFilter(StackPanel row, string instanceId, ExtraPositionsPane runtime)
        {
            var strategyBox = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Visibility = Visibility.Collapsed
            };
            runtime.StrategyBlock = strategyBox;
            row.Children.Add(strategyBox);

            var strategyHeading = new TextBlock
            {
                Text = "STRATEGY",
                FontSize = 9,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 6, 0)
            };
            strategyHeading.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            strategyBox.Children.Add(strategyHeading);

            var strategyToggle = new ToggleButton
            {
                Style = (Style)FindResource("ComboLikeToggle"),
                MinWidth = 64,
                MaxWidth = PaneMinWidth,
                Content = runtime.StrategyLabel
            };
            strategyBox.Children.Add(strategyToggle);
            runtime.StrategyToggle = strategyToggle;

            var strategyList = new StackPanel();
            var strategyPopupNotice = new TextBlock
            {
                Text = "SHOW STRATEGIES",
                FontSize = 9,
                Margin = new Thickness(2, 0, 2, 6)
            };
            strategyPopupNotice.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            var strategyPopupStack = new StackPanel();
            strategyPopupStack.Children.Add(strategyPopupNotice);
            strategyPopupStack.Children.Add(strategyList);
            var strategyPopupBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10),
                MinWidth = 160,
                Child = strategyPopupStack
            };
            strategyPopupBorder.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            strategyPopupBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var strategyPopup = new Popup
            {
                PlacementTarget = strategyToggle,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
                Child = strategyPopupBorder
            };
            // Same two-way IsChecked binding as the other filters, so the toggle and the popup
            // stay in step.
            strategyPopup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = strategyToggle });
            // The list is rebuilt on every open from the union of known and selected names,
            // distinct and sorted. With StrategyNames {B, A} and SelectedStrategies {C}, the list
            // shows A, B, C with only C checked, so a selected name that is no longer known can
            // still be unchecked.
            strategyPopup.Opened += (s, e) =>
            {
                strategyList.Children.Clear();
                var available = runtime.StrategyNames
                    .Concat(runtime.SelectedStrategies)
                    .Distinct()
                    .OrderBy(n => n);
                foreach (var name in available)
                {
                    // Each checkbox's handlers capture this name, so every box adds or removes its
                    // own strategy.
                    var strategy = name;
                    var check = new CheckBox
                    {
                        Style = (Style)FindResource("ThemeCheck"),
                        Content = strategy,
                        IsChecked = runtime.SelectedStrategies.Contains(strategy),
                        Margin = new Thickness(2, 3, 2, 3),
                        FontSize = TightTitleRow
                    };
                    check.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                    check.Checked += (s2, e2) =>
                    {
                        // The runtime set is changed before StrategySelectionChanged runs, so the
                        // label and the rebuild see the new selection.
                        runtime.SelectedStrategies.Add(strategy);
                        StrategySelectionChanged(instanceId, runtime);
                    };
                    check.Unchecked += (s2, e2) =>
                    {
                        runtime.SelectedStrategies.Remove(strategy);
                        StrategySelectionChanged(instanceId, runtime);
                    };
                    strategyList.Children.Add(check);
                }
            };
            strategyPopup.Closed += (s, e) =>
            {
                RebuildDockLayout();
            };
            strategyBox.Children.Add(strategyPopup);
        }

        /// <summary>
        /// The label is recomputed and copied to the toggle, then the whole pane is rebuilt. This
        /// happens on each checkbox change, not when the popup closes.
        /// </summary>
        private void StrategySelectionChanged(string instanceId, ExtraPositionsPane runtime)
        {
            RecomputeExtraStrategyLabel(runtime);
            if (runtime.StrategyToggle != null)
            {
                runtime.StrategyToggle.Content = runtime.StrategyLabel;
            }
            RebuildExtraPositionsPane(instanceId);
        }

        private void RecomputeExtraStrategyLabel(ExtraPositionsPane runtime)
        {
            // No selection shows "All", one selection shows that strategy's name, and any larger
            // count shows the number, such as "3 strategies" for three.
            runtime.StrategyLabel = runtime.SelectedStrategies.Count switch
            {
                1 => runtime.SelectedStrategies.First(),
                0 => "All",
                _ => runtime.SelectedStrategies.Count + " strategies"
            };
        }
        #endregion
    }
}
