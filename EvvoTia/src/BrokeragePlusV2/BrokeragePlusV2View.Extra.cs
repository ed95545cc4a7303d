/*
 * Builds the filter-row controls of the extra positions panes and applies what the user picks in
 * them: status pills, a column chooser, an account chooser, and the type and account labels. Click
 * handlers look the pane up again by instance id in _extraPositionsPanes when they fire. They then
 * change its state (StatusMode, SelectedAccounts, AutoStatusPending) and call
 * RebuildExtraPositionsPane. Column choices are written back into the comma-separated
 * PositionsColumnVisibility setting, which is saved, and the engine's symbol-column feed is
 * switched to match. The strategy block is shown or hidden by measuring the filter row with the
 * block visible.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Binding = System.Windows.Data.Binding;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Shows the strategy block only when the whole filter row, strategy
        /// block included, fits in the width the pane leaves for it.
        /// </summary>
        private void UpdateExtraStrategyVisibility(ExtraPositionsPane runtime)
        {
            // The flag is set only while the measurement below runs, so a nested call made during
            // it returns at once. The method also returns without changing anything when any of
            // the elements it needs is missing.
            if (_measuringStrategyFit || runtime?.StrategyBlock == null
                || runtime.FilterRow == null || runtime.FilterGrid == null) return;

            // Any selected strategy keeps the block shown whatever the width.
            if (runtime.SelectedStrategies.Count > 0)
            {
                runtime.StrategyBlock.Visibility = Visibility.Visible;
                return;
            }

            // With no strategy names there is nothing to pick, so the block is hidden without
            // measuring.
            if (runtime.StrategyNames.Count == 0)
            {
                runtime.StrategyBlock.Visibility = Visibility.Collapsed;
                return;
            }

            // Width left for the filter row beside the right-hand controls.
            double availableWidth = runtime.FilterGrid.ActualWidth
                - (runtime.FilterRowRight != null
                    ? runtime.FilterRowRight.ActualWidth
                    : 0);
            // Example: a 600-wide FilterGrid with a 200-wide FilterRowRight leaves 400. Before
            // layout has run, ActualWidth is 0, so the method returns and the block keeps its
            // current visibility.
            if (availableWidth <= 0) return;

            // The finally block clears the flag even if measuring throws, so later calls are not
            // blocked for good.
            _measuringStrategyFit = true;
            try
            {
                // Measure the filter row with the strategy block shown.
                runtime.StrategyBlock.Visibility = Visibility.Visible;
                // Measuring with infinite space gives the row's natural width, whatever its parent
                // offers. Example: a desired width of 430 against 400 available collapses the
                // block, while 380 leaves it visible.
                runtime.FilterRow.Measure(new Size(
                    double.PositiveInfinity, double.PositiveInfinity));
                // Hide the strategy block when the row does not fit.
                if (runtime.FilterRow.DesiredSize.Width > availableWidth)
                    runtime.StrategyBlock.Visibility = Visibility.Collapsed;
            }
            finally { _measuringStrategyFit = false; }
        }
        /// <summary>
        /// Adds three pills, OPEN, CLOSED and BOTH, in one horizontal group. The pill whose mode
        /// equals runtime.StatusMode is built as the selected one. The group is stored on the pane
        /// as StatusPills.
        /// </summary>
        private void AppendExtraStatusPill(
            StackPanel row, string instanceId, ExtraPositionsPane runtime)
        {
            Control pill(string text, PositionsStatusMode mode, Thickness margin)
                => BuildStatusPill(text, mode, runtime.StatusMode == mode, m =>
                {
                    // The pane is looked up again at click time because it may have been closed or
                    // rebuilt since the pill was made; a missing pane still gets a rebuild call.
                    // The user's pick ends the automatic choice, so the rebuild cannot undo it.
                    if (_extraPositionsPanes.TryGetValue(instanceId, out var r))
                    { r.StatusMode = m; r.AutoStatusPending = false; UpdateExtraPositionsStatusLayout(r); }
                    // The pane is rebuilt first and the dock layout second, so the dock works with
                    // the rebuilt pane.
                    RebuildExtraPositionsPane(instanceId);
                    RebuildDockLayout();
                }, margin);

            // One grouped control holding a pill per mode.
            var pills = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(8, 0, 0, 0),
            };
            pills.Children.Add(pill("OPEN", PositionsStatusMode.Open, new Thickness(0)));
            // The -1 left margin overlaps the previous pill by one unit, so the borders of
            // neighbouring pills do not double up.
            pills.Children.Add(pill("CLOSED", PositionsStatusMode.Closed,
                new Thickness(-1, 0, 0, 0)));
            pills.Children.Add(pill("BOTH", PositionsStatusMode.Both,
                new Thickness(-1, 0, 0, 0)));
            row.Children.Add(pills);
            runtime.StatusPills = pills;
        }

        /// <summary>
        /// Column-bars toggle that opens a checkbox chooser for this pane's own columns.
        /// </summary>
        private void AppendExtraColumnsToggle(Grid filterGrid, ExtraPositionsPane runtime)
        {
            // The toggle goes into the right-hand part of the filter row, whose width
            // UpdateExtraStrategyVisibility subtracts from the space left for the filter row.
            var toggle = new ToggleButton
            {
                Style = (Style)FindResource("PickerToggleCompact"),
                ToolTip = "Choose visible columns  (or right-click a column header)",
                Content = ColumnsIcon(),
            };
            // FilterRowRight must already exist here. A null value would throw, although the width
            // calculation elsewhere allows it to be null.
            runtime.FilterRowRight.Children.Add(toggle);

            // The popup is added to filterGrid, and its IsOpen is bound to the toggle, so checking
            // the toggle opens the chooser. Each checkbox change is passed to
            // ApplyExtraColumnVisibility with that column's index in the setting.
            filterGrid.Children.Add(BuildColumnChooserPopup(toggle, "COLUMNS",
                runtime.ToggleableColumns,
                (column, settingIndex, visible) =>
                ApplyExtraColumnVisibility(column, settingIndex, visible)));
            // The toggle is kept on the pane. Checking it from code, as the header right-click
            // handler does, opens the same chooser.
            runtime.ColumnsToggle = toggle;
        }

        /// <summary>
        /// Draws three vertical bars, each 2.5 wide and 10 tall, with 1.5 between them, for a total
        /// width of 10.5.
        /// </summary>
        private static FrameworkElement ColumnsIcon()
        {
            var icon = new StackPanel
            { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 2, 0, 2) };
            for (int i = 0; i < 3; i++)
            {
                var bar = new Border
                {
                    Width = 2.5, Height = 10, CornerRadius = new CornerRadius(1),
                    Margin = new Thickness(i == 0 ? 0 : 1.5, 0, 0, 0),
                };
                // A resource reference rather than a fixed brush, so the bars follow a theme
                // switch.
                bar.SetResourceReference(Border.BackgroundProperty, "TextBrush");
                icon.Children.Add(bar);
            }
            return icon;
        }

        /// <summary>
        /// Right-clicking a column header — the grid's header row only, not a cell — opens
        /// the columns chooser that the toggle opens. One handler covers the whole grid.
        /// PreviewMouseRightButtonUp is tunnelled from the grid down through the header, so
        /// this sees the click before the header could handle it itself.
        /// </summary>
        private static void ChooseColumnsOnHeaderRightClick(
            DataGrid grid, ToggleButton toggle)
        {
            if (grid == null || toggle == null) return;
            // The handler stays attached for the grid's lifetime, and nothing here removes it.
            grid.PreviewMouseRightButtonUp += (s, e) =>
            {
                // Walk up from the clicked element to a column header, stopping at the grid.
                DependencyObject hit = e.OriginalSource as DependencyObject;
                // Walks up the visual tree from the clicked element until it reaches a header, the
                // grid itself, or the root.
                while (hit != null && !(hit is DataGridColumnHeader))
                {
                    // Reaching the grid first means the click landed in a cell or another part of
                    // the grid, so it is left alone.
                    if (hit == grid) return;
                    hit = VisualTreeHelper.GetParent(hit);
                }
                // A null here means the walk ran past the root without finding a header or the
                // grid.
                if (hit == null) return;
                // Checking the toggle opens the popup through its IsOpen binding.
                toggle.IsChecked = true;
                // Marking the event handled makes later handlers on its route skip it by default.
                e.Handled = true;
            };
        }

        /// <summary>
        /// One checkbox per column under a title and a search field. Unchecking hides
        /// the column; the chooser closes on any click outside.
        /// </summary>
        private Popup BuildColumnChooserPopup(
            ToggleButton toggle, string title,
            IEnumerable<(DataGridColumn column, int settingIndex, string label)> columns,
            Action<DataGridColumn, int, bool> apply)
        {
            var titleBlock = new TextBlock
            {
                Text = title, FontSize = 9, Margin = new Thickness(2, 0, 2, 6),
            };
            titleBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");

            // A search field filters the columns live; checked columns are sorted to
            // the top on every open.
            var searchBox = new TextBox
            {
                Margin = new Thickness(2, 0, 2, 6),
                Padding = new Thickness(5, 3, 5, 3),
                FontSize = 11.5,
            };
            searchBox.SetResourceReference(Control.BackgroundProperty, "BgBrush");
            searchBox.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            searchBox.SetResourceReference(TextBoxBase.CaretBrushProperty, "TextBrush");
            searchBox.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
            searchBox.BorderThickness = new Thickness(1);
            var watermark = new TextBlock
            {
                Text = "Search columns…",
                FontSize = 11.5,
                Margin = new Thickness(7, 0, 0, 0),
                IsHitTestVisible = false,
                VerticalAlignment = VerticalAlignment.Center,
            };
            watermark.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            // The TextBox has no placeholder of its own, so a hint is overlaid while it is empty.
            var searchGrid = new Grid { Margin = new Thickness(2, 0, 2, 6) };
            // The margin moves from the box to the surrounding grid, so the box and the watermark
            // overlaid on it share the same bounds.
            searchBox.Margin = new Thickness(0);
            searchGrid.Children.Add(searchBox);
            searchGrid.Children.Add(watermark);

            var checkList = new StackPanel();
            // The checkboxes are built once from the column list, so columns added later do not
            // appear.
            foreach (var (column, settingIndex, label) in columns)
            {
                // Every row carries the label in its Tag so the live filter can reach it.
                var check = new CheckBox
                {
                    Style = (Style)FindResource("ThemeCheck"),
                    Content = label,
                    IsChecked = column.Visibility == Visibility.Visible,
                    Margin = new Thickness(2, 3, 2, 3),
                    FontSize = 12,
                    Tag = new ColumnChoice { Label = label, Column = column },
                };
                check.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                // IsChecked is set in the initializer before these handlers are attached, so
                // building a row never calls apply. Only user toggles (or code that changes
                // IsChecked later) save the setting.
                check.Checked += (s, e) => apply(column, settingIndex, true);
                check.Unchecked += (s, e) => apply(column, settingIndex, false);
                checkList.Children.Add(check);
            }

            searchBox.TextChanged += (s, e) =>
            {
                // The filter uses the trimmed term, but the hint checks the raw text. Typing only
                // spaces hides the hint and still shows every column.
                string term = (searchBox.Text ?? "").Trim();
                watermark.Visibility = searchBox.Text.Length == 0
                    ? Visibility.Visible : Visibility.Collapsed;
                foreach (object child in checkList.Children)
                {
                    // A row whose Tag is not a ColumnChoice passes a null label to the matcher.
                    if (child is CheckBox c)
                        c.Visibility = string.IsNullOrEmpty(term)
                            || CyleNia.TIProGUI.ModernConfig.ClassicSearch.MatchesOrContains(
                                term, new[] { (c.Tag as ColumnChoice)?.Label })
                                ? Visibility.Visible : Visibility.Collapsed;
                }
            };

            var surface = new Border
            {
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10), MinWidth = 170,
                Child = new StackPanel { Children =
                    {
                        titleBlock,
                        searchGrid,
                        new ScrollViewer
                        {
                            MaxHeight = 280,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            Content = checkList,
                        },
                    } },
            };
            surface.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            surface.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

            // With StaysOpen false, an outside click closes the popup. Popup.IsOpen binds two-way
            // by default, so closing it also unchecks the toggle.
            var popup = new Popup
            {
                PlacementTarget = toggle,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
                Child = surface,
            };
            // Reset the search on every open.
            popup.Opened += (s, e) =>
            {
                // Clearing the box raises TextChanged, which shows every row again and brings back
                // the hint.
                searchBox.Clear();
                SortCheckedToTop(checkList);
            };
            popup.SetBinding(Popup.IsOpenProperty,
                new Binding("IsChecked") { Source = toggle });
            return popup;
        }

        /// <summary>
        /// Hides or shows the column, then rewrites its flag in the padded flag array, saves the
        /// setting and re-syncs the symbol feed. Example: with the setting "True,False" and four
        /// defaults, index 1 set visible saves "True,True" followed by the third and fourth
        /// defaults. An index past the padded length throws.
        /// </summary>
        private static void ApplyExtraColumnVisibility(
            DataGridColumn column, int settingIndex, bool visible)
        {
            column.Visibility = visible
                ? Visibility.Visible : Visibility.Collapsed;
            string[] flags = PositionsColumnVisibilityValues();
            flags[settingIndex] = visible ? "True" : "False";
            BrokeragePlusV2Settings.Instance.PositionsColumnVisibility =
                string.Join(",", flags);
            BrokeragePlusV2Settings.Instance.Save();
            // The sync reads the value that was just saved, so it has to run after the assignment
            // above.
            SyncSymbolColumnFeed();
        }

        /// <summary>
        /// Turns the engine's symbol-column feed on while any column it feeds is
        /// visible, and off when all of them are hidden, then refreshes its subscriptions.
        /// </summary>
        private static void SyncSymbolColumnFeed()
        {
            var engine = RobotUtils.Current as BrokeragePlusV2Engine;
            if (engine?.SymbolColumns == null) return;
            string[] vis = PositionsColumnVisibilityValues();
            // The length check skips fed indices that are beyond the stored flags. Only the exact
            // string "True" counts as visible.
            engine.SymbolColumns.Enabled = FedColumnIndices.Any(
                i => vis.Length > i && vis[i] == "True");
            engine.UpdateSymbolColumnSubscriptions();
        }

        /// <summary>
        /// Reads the visibility setting, padding an empty or short value with the
        /// setting's defaults.
        /// </summary>
        private static string[] PositionsColumnVisibilityValues()
        {
            // The defaults come from the setting's property metadata, not from the stored value. A
            // null default is split as an empty string.
            string[] defaults = ((string)BrokeragePlusV2Settings.Instance
                .Properties[nameof(BrokeragePlusV2Settings.PositionsColumnVisibility)]
                .DefaultValue ?? "").Split(',');
            var flags = (BrokeragePlusV2Settings.Instance.PositionsColumnVisibility ?? "")
                .Split(',').ToList();
            // Splitting an empty string yields one empty element. Clearing it lets an empty
            // setting take all the defaults: "" with defaults "True,False,True" becomes all three
            // defaults. Values longer than the defaults are kept as they are.
            if (flags.Count == 1 && flags[0] == "") flags.Clear();
            while (flags.Count < defaults.Length) flags.Add(defaults[flags.Count]);
            return flags.ToArray();
        }

        /// <summary>
        /// Both sides checked gives "All", one side gives its own name, and neither gives "None
        /// selected".
        /// </summary>
        private void RecomputeExtraTypeLabel(ExtraPositionsPane runtime)
        {
            var parts = new List<string>();
            if (runtime.TypeShowLong) parts.Add("Long");
            if (runtime.TypeShowShort) parts.Add("Short");
            runtime.TypeLabel = parts.Count == 0 ? "None selected"
                : parts.Count == 2 ? "All" : parts[0];
        }

        /// <summary>
        /// The header has the caption docked left and two links docked right. None is added first,
        /// so it sits rightmost, with All to its left.
        /// </summary>
        private FrameworkElement BuildExtraAccountPopupHeader(
            string instanceId, StackPanel checklist)
        {
            var row = new DockPanel { Margin = new Thickness(2, 0, 2, 6) };
            var label = new TextBlock { Text = "SHOW ACCOUNTS", FontSize = 9,
                VerticalAlignment = VerticalAlignment.Center };
            label.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            DockPanel.SetDock(label, Dock.Left);
            row.Children.Add(label);

            // A null SelectedAccounts means no account filter, which is what All restores.
            // AutoStatusPending is set again so the next rebuild may choose the status mode
            // automatically.
            void Refresh()
            {
                if (_extraPositionsPanes.TryGetValue(instanceId, out var r))
                { r.SelectedAccounts = null; r.AutoStatusPending = true; }
                RebuildExtraPositionsPane(instanceId);
                // The checklist is rebuilt after the pane so its boxes show the new selection.
                RefreshExtraAccountChecklist(instanceId, checklist);
            }

            var none = BuildExtraAccountQuickLink("None", () =>
            {
                if (_extraPositionsPanes.TryGetValue(instanceId, out var r))
                { r.SelectedAccounts = new HashSet<string>(); r.AutoStatusPending = true; }
                RebuildExtraPositionsPane(instanceId);
                RefreshExtraAccountChecklist(instanceId, checklist);
            });
            DockPanel.SetDock(none, Dock.Right);
            row.Children.Add(none);

            var all = BuildExtraAccountQuickLink("All", Refresh);
            DockPanel.SetDock(all, Dock.Right);
            row.Children.Add(all);

            return row;
        }

        /// <summary>
        /// A flat, transparent, borderless button whose only content is the underlined text, set 8
        /// units from its neighbour.
        /// </summary>
        private Button BuildExtraAccountQuickLink(string text, Action onClick)
        {
            var label = new TextBlock { Text = text, FontSize = 9,
                TextDecorations = TextDecorations.Underline };
            label.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            var link = new Button
            {
                Style = (Style)FindResource("FlatButton"), Content = label,
                Background = Brushes.Transparent, Padding = new Thickness(0),
                Margin = new Thickness(8, 0, 0, 0), BorderThickness = new Thickness(0),
            };
            link.Click += (s, e) => onClick();
            return link;
        }

        private void RefreshExtraAccountChecklist(string instanceId, StackPanel checklist)
        {
            // When the pane is gone the chooser is left unchanged and only a note is logged.
            if (!_extraPositionsPanes.TryGetValue(instanceId, out var runtime))
            {
                _robot?.Note($"[Accounts] the chooser for {instanceId} has no panel behind it.");
                return;
            }
            _robot?.Note($"[Accounts] chooser for {instanceId}: {Accounts.Count} to offer.");
            // Rows are rebuilt from ConnectedAccounts each time. With a null selection every box
            // starts checked.
            checklist.Children.Clear();
            foreach (var account in ConnectedAccounts)
            {
                var check = new CheckBox
                {
                    Style = (Style)FindResource("ThemeCheck"),
                    Content = new TextBlock { Text = account.ShownName, FontSize = 12, Margin = new Thickness(4, 0, 0, 0) },
                    IsChecked = runtime.SelectedAccounts == null
                        || runtime.SelectedAccounts.Contains(account.Name),
                    Margin = new Thickness(2, 4, 2, 4),
                };
                check.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                // Each row's handlers capture their own account name.
                string accountName = account.Name;
                check.Checked += (s, e) => ExtraAccountCheck_Changed(instanceId, accountName, true);
                check.Unchecked += (s, e) => ExtraAccountCheck_Changed(instanceId, accountName, false);
                checklist.Children.Add(check);
            }
        }

        private void ExtraAccountCheck_Changed(string instanceId, string accountName, bool isChecked)
        {
            if (!_extraPositionsPanes.TryGetValue(instanceId, out var runtime)) return;
            // The first change made from the "all" state turns null into an explicit set of every
            // name in Accounts before applying it. Example: with A, B and C and no filter,
            // unchecking B leaves {A, C}. Checking B again gives {A, B, C}, not null.
            if (runtime.SelectedAccounts == null)
                runtime.SelectedAccounts = new HashSet<string>(
                    Accounts.Select(a => a.Name));
            if (isChecked) runtime.SelectedAccounts.Add(accountName);
            else runtime.SelectedAccounts.Remove(accountName);
            // AutoStatusPending is set before the rebuild so the rebuild may pick the status mode
            // again for the new account scope.
            runtime.AutoStatusPending = true;
            RebuildExtraPositionsPane(instanceId);
        }

        private void RecomputeExtraAccountLabel(ExtraPositionsPane runtime)
        {
            // Mirrors the main label's wording so the two read alike.
            var scoped = EffectiveAccounts(runtime);
            // A null scope means no filter, and the label reads "All accounts".
            if (scoped == null) { runtime.AccountLabel = "All accounts"; return; }
            int count = scoped.Count;
            bool loaded = Accounts.Count > 0;
            // An explicit set still counts as "all" when it names every loaded account. Example:
            // three loaded accounts and a set of those three gives "All accounts". One entry gives
            // that account's shown name. Zero entries, or any other partial set, gives "N
            // selected", such as "0 selected".
            bool all = loaded && count == Accounts.Count && Accounts.All(a => scoped.Contains(a.Name));
            runtime.AccountLabel = count == 1 ? Privacy.ShownName(scoped.First())
                : all ? "All accounts" : $"{count} selected";
        }
    }
}
