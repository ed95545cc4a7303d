using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Microsoft.Win32;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds one extra pane's contents - its STRAT list, the OPEN and CLOSED
        /// rows, the status mode and the ticker - for this pane's own account scope,
        /// against its own Positions/ClosedPositions collections.
        /// </summary>
        private void RebuildExtraPositionsPane(string instanceId)
        {
            ExtraPositionsPane runtime;
            if (!_extraPositionsPanes.TryGetValue(instanceId, out runtime) || _robot == null || runtime.EmptyState == null)
            {
                return;
            }

            // Rows are detached before the clear so old view models let go of their Position
            // before new rows are built for it.
            foreach (PositionRowViewModel row in runtime.Positions)
            {
                row.Detach();
            }
            runtime.Positions.Clear();
            foreach (PositionRowViewModel row in runtime.ClosedPositions)
            {
                row.Detach();
            }
            runtime.ClosedPositions.Clear();

            // A closed position is one now flat (Shares 0) that held shares before
            // (MostRecentShares non-zero), so a position that never traded is in neither list.
            IEnumerable<Position> live = _robot.PositionsList.Where(p => p.Shares != 0 && BrokerIsLive(p.Account));
            IEnumerable<Position> closed = _robot.PositionsList.Where(p => p.Shares == 0 && p.MostRecentShares != 0 && BrokerIsLive(p.Account));
            // Type filter, applied before the STRAT list is derived so the dropdown
            // only offers strategies that actually trade in the active side.
            if (runtime.TypeShowLong != runtime.TypeShowShort)
            {
                // MostRecentIsLong is a nullable bool, so "!= false" keeps long and unknown-side
                // positions and "!= true" keeps short and unknown ones. A position with no
                // recorded side shows under either filter.
                live = runtime.TypeShowLong ? live.Where(p => p.MostRecentIsLong != false) : live.Where(p => p.MostRecentIsLong != true);
                closed = runtime.TypeShowLong ? closed.Where(p => p.MostRecentIsLong != false) : closed.Where(p => p.MostRecentIsLong != true);
            }
            // A null scope means no account filter, and every live-broker account is shown.
            HashSet<string> scopedAccounts = EffectiveAccounts(runtime);
            if (scopedAccounts != null)
            {
                live = live.Where(p => p.Account != null && scopedAccounts.Contains(p.Account.Name));
                closed = closed.Where(p => p.Account != null && scopedAccounts.Contains(p.Account.Name));
            }

            // Both lists are materialized here so the strategy list and the later strategy filter
            // read one snapshot, not re-run queries.
            List<Position> positions = live.ToList();
            List<Position> closedList = closed.ToList();

            // Strategy names come off the positions in this pane's account scope;
            // the selection then re-filters the OPEN/CLOSED sources before rows exist.
            runtime.StrategyNames.Clear();
            // The list is built before the strategy selection applies, so choosing one strategy
            // does not shrink the dropdown to that strategy alone. Blank names are left out;
            // duplicates appear once, sorted by name.
            runtime.StrategyNames.AddRange(positions.Concat(closedList).Select(position => position.StrategyName).Where(name => !string.IsNullOrWhiteSpace(name)).Distinct().OrderBy(name => name));
            if (runtime.SelectedStrategies.Count > 0)
            {
                // Selection matches PositionLabels.GroupOf, not StrategyName, so selected entries
                // must be in the GroupOf form.
                positions = positions.Where(position => runtime.SelectedStrategies.Contains(PositionLabels.GroupOf(position))).ToList();
                closedList = closedList.Where(position => runtime.SelectedStrategies.Contains(PositionLabels.GroupOf(position))).ToList();
            }
            RecomputeExtraStrategyLabel(runtime);
            if (runtime.StrategyToggle != null)
            {
                runtime.StrategyToggle.Content = runtime.StrategyLabel;
            }
            UpdateExtraStrategyVisibility(runtime);

            foreach (Position position in positions)
            {
                runtime.Positions.Add(new PositionRowViewModel(position));
            }
            foreach (Position position in closedList)
            {
                runtime.ClosedPositions.Add(new PositionRowViewModel(position));
            }

            // First content arrival picks the initial status mode (see ChooseStatusModeForAccount).
            ChooseStatusModeForAccount(runtime);

            // The empty-state overlay for OPEN tracks only the open rows, whatever the status
            // mode.
            runtime.EmptyState.Visibility = runtime.Positions.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            UpdatePositionsLook(runtime);
            if (runtime.ClosedEmptyState != null)
            {
                runtime.ClosedEmptyState.Visibility = runtime.ClosedPositions.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            // Default sort is applied once per pane, when the first rows arrive.
            if (!runtime.AppliedDefaultSort && runtime.Positions.Count > 0)
            {
                // The flag is set before sorting, so a pane whose user later clears or changes the
                // sort is not reset on the next rebuild.
                runtime.AppliedDefaultSort = true;
                ApplyDefaultExtraPositionsSort(runtime);
            }

            UpdateExtraPositionsStatusHeaders(runtime);
            UpdateExtraPositionsSortIndicators(runtime);
            RefreshExtraPositionsTicker(runtime);
            // This runs last so the flat View table follows the rows and sort order set above.
            SyncViewRows(runtime);
        }

        /// <summary>
        /// Default sort for an extra pane's OPEN grid, when its collection view has none
        /// yet: the saved PositionsSortProperty/PositionsSortDirection, else TodayProfit
        /// descending, with live sorting on. Copies the applied sort into
        /// runtime.SortColumn/SortDirection.
        /// </summary>
        private void ApplyDefaultExtraPositionsSort(ExtraPositionsPane runtime)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(runtime.Positions);
            // An existing sort description means a sort is already in place, and it is left alone.
            if (view == null || view.SortDescriptions.Count > 0)
            {
                return;
            }
            string propertyName = BrokeragePlusV2Settings.Instance.PositionsSortProperty;
            if (string.IsNullOrEmpty(propertyName))
            {
                // With no saved property the grid sorts by TodayProfit; an unparsable saved
                // direction gives Descending.
                propertyName = "TodayProfit";
            }
            ListSortDirection direction;
            if (!Enum.TryParse(BrokeragePlusV2Settings.Instance.PositionsSortDirection, out direction))
            {
                direction = ListSortDirection.Descending;
            }
            view.SortDescriptions.Add(new SortDescription(propertyName, direction));
            EnableLiveSort(view, propertyName);
            // When no column maps to the property, FirstOrDefault gives a default pair, so
            // SortColumn ends up null.
            runtime.SortColumn = runtime.SortPropertyByColumn.FirstOrDefault(kv => kv.Value == propertyName).Key;
            runtime.SortDirection = direction;
        }

        /// <summary>
        /// Smooth, pixel-based wheel scrolling for a grid: content scrolling with
        /// recycling row virtualization and ScrollUnit.Pixel.
        /// </summary>
        private static void EnableSmoothScrolling(DataGrid grid)
        {
            // Content scrolling must stay on, or the panel scrolls whole items and row
            // virtualization is turned off.
            ScrollViewer.SetCanContentScroll(grid, true);
            VirtualizingPanel.SetIsVirtualizing(grid, true);
            VirtualizingPanel.SetVirtualizationMode(grid, VirtualizationMode.Recycling);
            // Pixel scroll units give partial-row scrolling instead of jumping a whole row per
            // wheel step.
            VirtualizingPanel.SetScrollUnit(grid, ScrollUnit.Pixel);
        }

        private static void EnableLiveSort(ICollectionView view, string propertyName)
        {
            // Live sorting re-sorts rows when the sorted property changes on a row, without a
            // Refresh. Views that cannot live-sort keep a static sort.
            var live = view as ICollectionViewLiveShaping;
            if (live == null || !live.CanChangeLiveSorting)
            {
                return;
            }
            live.LiveSortingProperties.Clear();
            live.LiveSortingProperties.Add(propertyName);
            live.IsLiveSorting = true;
        }


        /// <summary>
        /// A horizontal amount + percent-change pair: the percent is docked right in a
        /// fixed-width slot (see PercentSlotWidth) at 11px Consolas, and the amount fills
        /// the rest, right-aligned, at 13px.
        /// </summary>
        private static DataTemplate AmountWithPercentCell(Binding amount, Binding percent, Brush percentBrush)
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            // The percent block is appended first and docked right, so the amount, as the last
            // child, fills what is left.
            root.SetValue(DockPanel.LastChildFillProperty, true);

            var percentBlock = new FrameworkElementFactory(typeof(TextBlock));
            percentBlock.SetBinding(TextBlock.TextProperty, percent);
            percentBlock.SetValue(DockPanel.DockProperty, Dock.Right);
            // A fixed width keeps percents aligned in a column across rows whatever their text
            // length.
            percentBlock.SetValue(FrameworkElement.WidthProperty, PercentSlotWidth);
            percentBlock.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
            percentBlock.SetValue(TextBlock.FontSizeProperty, NumberNeeds);
            percentBlock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            percentBlock.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            if (percentBrush != null)
            {
                percentBlock.SetValue(TextBlock.ForegroundProperty, percentBrush);
            }
            else
            {
                // A resource reference, unlike a fixed brush, follows theme changes to
                // TextMutedBrush.
                percentBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            }
            root.AppendChild(percentBlock);

            var amountBlock = new FrameworkElementFactory(typeof(TextBlock));
            amountBlock.SetBinding(TextBlock.TextProperty, amount);
            amountBlock.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
            amountBlock.SetValue(TextBlock.FontSizeProperty, CaptionRow);
            amountBlock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            amountBlock.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            root.AppendChild(amountBlock);

            return new DataTemplate { VisualTree = root };
        }

        /// <summary>
        /// Picks an extra pane's initial status mode once, on its first content.
        /// </summary>
        private void ChooseStatusModeForAccount(ExtraPositionsPane runtime)
        {
            // Once cleared, the auto choice never runs again for this pane, so a user's own pick
            // is not overridden.
            if (!runtime.AutoStatusPending)
            {
                return;
            }
            // Wait for whatever this pane's owning account scope loads first.
            bool hasPositions = runtime.Positions.Count > 0;
            bool hasClosed = runtime.ClosedPositions.Count > 0;
            // Both lists empty means the scope has not loaded yet; the pending flag stays set and
            // the next rebuild tries again.
            if (!hasPositions && !hasClosed)
            {
                return;
            }
            runtime.AutoStatusPending = false;
            // Any closed rows pick Closed even when open rows exist too; only open rows give Open.
            var chosen = hasClosed ? PositionsStatusMode.Closed : PositionsStatusMode.Open;
            if (chosen == runtime.StatusMode)
            {
                return;
            }
            runtime.StatusMode = chosen;
            SyncExtraStatusPills(runtime);
            UpdateExtraPositionsStatusLayout(runtime);
        }

        /// <summary>
        /// Checks the status pill whose position matches runtime.StatusMode. The
        /// AutoStatusPending flag is kept as it was, so checking a pill from code is
        /// not taken for a user pick.
        /// </summary>
        private void SyncExtraStatusPills(ExtraPositionsPane runtime)
        {
            if (runtime.StatusPills == null)
            {
                return;
            }
            // Checking a pill fires its handler, which may clear AutoStatusPending; saving and
            // restoring keeps that side effect from counting as a user pick.
            bool pending = runtime.AutoStatusPending;
            int targetIndex = (int)runtime.StatusMode;
            int index = 0;
            foreach (object child in runtime.StatusPills.Children)
            {
                RadioButton pill = child as RadioButton;
                if (pill != null)
                {
                    // The index counts every child, not just radio buttons, so the pill order in
                    // the panel must match the PositionsStatusMode values.
                    pill.IsChecked = index == targetIndex;
                }
                index++;
            }
            runtime.AutoStatusPending = pending;
        }

        /// <summary>
        /// Lays out an extra pane's Stack/Body/ClosedSection rows and its section
        /// headers for its status mode. The table area gives its space to whichever
        /// section(s) are shown - see SplitSectionHeights.
        /// </summary>
        private void UpdateExtraPositionsStatusLayout(ExtraPositionsPane runtime)
        {
            if (runtime.Stack == null || runtime.Stack.RowDefinitions.Count < 3)
            {
                return;
            }
            bool openVisible = runtime.StatusMode != PositionsStatusMode.Closed;
            bool closedVisible = runtime.StatusMode != PositionsStatusMode.Open;
            // The OPEN header only shows when both sections share the area, to tell them apart.
            bool showClosedHeader = openVisible && closedVisible;
            // In a View window only the flat table shows: the headers and the closed
            // section collapse and the body takes all the height.
            if (runtime.View != 0)
            {
                runtime.OpenHeader.Visibility = Visibility.Collapsed;
                runtime.Body.Visibility = Visibility.Visible;
                runtime.ClosedSection.Visibility = Visibility.Collapsed;
                runtime.Stack.RowDefinitions[0].Height = new GridLength(0);
                runtime.Stack.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                runtime.Stack.RowDefinitions[2].Height = new GridLength(0);
                SyncViewRows(runtime);
                return;
            }
            runtime.OpenHeader.Visibility = showClosedHeader ? Visibility.Visible : Visibility.Collapsed;
            runtime.Body.Visibility = openVisible ? Visibility.Visible : Visibility.Collapsed;
            runtime.ClosedSection.Visibility = closedVisible ? Visibility.Visible : Visibility.Collapsed;
            runtime.Stack.RowDefinitions[0].Height = showClosedHeader ? GridLength.Auto : new GridLength(0);
            var openRow = runtime.Stack.RowDefinitions[1];
            var closedRow = runtime.Stack.RowDefinitions[2];
            // Empty flags let SplitSectionHeights size a section with no rows differently from one
            // with rows.
            var (openHeight, closedHeight) = SplitSectionHeights(openVisible, closedVisible, runtime.Positions.Count == 0, runtime.ClosedPositions.Count == 0);
            openRow.Height = openHeight;
            closedRow.Height = closedHeight;
            UpdateExtraPositionsStatusHeaders(runtime);
        }

        /// <summary>
        /// The View window's flat table: OPEN rows (unless CLOSED only) followed by the
        /// CLOSED rows (unless OPEN only), each in its own table order. Rebuilt only when
        /// the sequence actually changed, so a grid following it keeps its selection
        /// across data refreshes.
        /// </summary>
        private void SyncViewRows(ExtraPositionsPane runtime)
        {
            var desired = new List<PositionRowViewModel>();
            // Both is the only mode that fills from both collections.
            if (runtime.StatusMode != PositionsStatusMode.Closed)
            {
                desired.AddRange(InTableOrder(runtime.Positions));
            }
            if (runtime.StatusMode != PositionsStatusMode.Open)
            {
                desired.AddRange(InTableOrder(runtime.ClosedPositions));
            }
            // Rows are compared by reference, so a refresh that rebuilt the row objects always
            // resets ViewRows, even with the same positions.
            if (desired.Count == runtime.ViewRows.Count
                && !desired.Where((row, i) => !ReferenceEquals(row, runtime.ViewRows[i])).Any())
            {
                return;
            }
            runtime.ViewRows.Clear();
            foreach (PositionRowViewModel row in desired)
            {
                runtime.ViewRows.Add(row);
            }
        }

        /// <summary>
        /// The rows in the order their default collection view shows them, or in the
        /// collection's own order when there is no view.
        /// </summary>
        private static IEnumerable<PositionRowViewModel> InTableOrder(ObservableCollection<PositionRowViewModel> rows)
        {
            var view = CollectionViewSource.GetDefaultView(rows);
            // Enumerating the view gives its sorted and filtered order, so the flat table matches
            // what the grids show.
            return view != null ? view.Cast<PositionRowViewModel>() : rows;
        }

        /// <summary>
        /// Refreshes an extra pane's counts in the section headers: the open count always
        /// shows its own, the closed count only in Both.
        /// </summary>

        private void UpdateExtraPositionsStatusHeaders(ExtraPositionsPane runtime)
        {
            bool both = runtime.StatusMode == PositionsStatusMode.Both;
            if (runtime.OpenHeaderText != null)
            {
                runtime.OpenHeaderText.Text = "OPEN " + runtime.Positions.Count;
            }
            if (runtime.ClosedHeaderText != null)
            {
                // Outside Both the closed header shows no count.
                runtime.ClosedHeaderText.Text = both ? "CLOSED " + runtime.ClosedPositions.Count : "CLOSED";
            }
        }

        /// <summary>
        /// Keeps one extra pane's ticker scoped to the symbol lists of its own accounts
        /// (all accounts when the pane has no scope) and subscribed to exactly the active
        /// ticker strategies. With the ticker switched off, every feed is stopped.
        /// </summary>
        private void RefreshExtraPositionsTicker(ExtraPositionsPane runtime)
        {
            if (_robot?.ConnectionMaster == null || runtime.Ticker == null)
            {
                return;
            }
            // Turning the ticker off clears the scope key, so turning it back on is taken as a
            // first scope and starts fresh.
            if (TickerOff)
            {
                if (runtime.TickerFeeds.Count > 0)
                {
                    StopAllExtraPositionsTickerFeeds(runtime);
                }
                runtime.TickerScopeKey = null;
                runtime.Ticker.Reset();
                return;
            }
            HashSet<string> active = ActiveTickerStrategies();
            IEnumerable<string> scopedAccountNames = EffectiveAccounts(runtime);
            IEnumerable<string> scopedAccountNamesOrSnapshot = scopedAccountNames;
            if (scopedAccountNames == null)
            {
                // With no pane scope every known account's list is used.
                scopedAccountNamesOrSnapshot = Accounts.Select(a => a.Name);
            }

            HashSet<string> scoped = new HashSet<string>(scopedAccountNamesOrSnapshot);
            List<int> listIds = Accounts
                .Where(account => scoped.Contains(account.Name))
                .Select(account =>
                {
                    int id;
                    // Accounts with no symbol list id yet are skipped.
                    return _accountSymbolListIds.TryGetValue(TickerListKey(account), out id) ? (int?)id : null;
                })
                .Where(id => id.HasValue)
                .Select(id => id.Value)
                .ToList();
            if (listIds.Count == 0)
            {
                // With no list ids yet, the current feeds and scope are left as they are until a
                // later call finds lists.
                return;
            }
            // Ids are sorted so the same set always makes the same key, e.g. {7, 3} and {3, 7}
            // both give "3,7".
            string listVersionKey = string.Join(",", listIds.OrderBy(id => id));
            if (listVersionKey != runtime.TickerScopeKey)
            {
                // The key is parsed back to ids; it is only ever built by the join above, so each
                // part is an int.
                HashSet<int> previousIds = string.IsNullOrEmpty(runtime.TickerScopeKey)
                    ? new HashSet<int>() : new HashSet<int>(runtime.TickerScopeKey.Split(',').Select(int.Parse));
                // A first scope, or one that dropped lists, starts the ticker over.
                bool keptScope = previousIds.Count > 0 && previousIds.IsSubsetOf(listIds);
                if (!keptScope)
                {
                    runtime.Ticker.Reset();
                }
                // All feeds stop on a scope change because their configs hold the old ids; the
                // loop below restarts the wanted ones over the new lists.
                StopAllExtraPositionsTickerFeeds(runtime);
                runtime.TickerScopeKey = listVersionKey;
            }
            // One subscription per active strategy.
            foreach (string key in TickerStrategies.Keys.Concat(CustomTickerKeys()).Concat(runtime.TickerFeeds.Keys).Distinct().ToList())
            {
                bool wanted = active.Contains(key);
                bool running = runtime.TickerFeeds.ContainsKey(key);
                if (wanted && !running)
                {
                    StartExtraPositionsTickerFeed(runtime, key, listIds);
                }
                else if (!wanted && running)
                {
                    StopExtraPositionsTickerFeed(runtime, key);
                }
            }
        }

        /// <summary>
        /// Subscribes one extra pane to its own TI ticker feed for a single active
        /// strategy over the given symbol lists.
        /// </summary>
        private void StartExtraPositionsTickerFeed(ExtraPositionsPane runtime, string key, List<int> listIds)
        {
            string line = BuildTickerConfig(listIds, TickerStrategyFor(key));
            StreamingAlerts sa = _robot.ConnectionMaster.StreamingAlertsManager.GetAlerts(line, false);
            // The feed is stored before its handler is attached and started, so the handler's
            // identity check finds it from the first alert.
            runtime.TickerFeeds[key] = sa;
            // The lambda captures runtime and key, so each feed reports to its own pane and
            // strategy.
            sa.StreamingAlertsData += (data, source) => ExtraPositionsTickerFeed_StreamingAlertsData(runtime, key, data, source);
            sa.Start();
        }

        /// <summary>
        /// Stops one extra pane's ticker feed for a single strategy and forgets it.
        /// </summary>
        private void StopExtraPositionsTickerFeed(ExtraPositionsPane runtime, string key)
        {
            StreamingAlerts sa;
            if (!runtime.TickerFeeds.TryGetValue(key, out sa))
            {
                return;
            }
            sa.Stop();
            runtime.TickerFeeds.Remove(key);
        }

        /// <summary>
        /// Stops every one of an extra pane's ticker feeds and clears the dictionary.
        /// </summary>
        private void StopAllExtraPositionsTickerFeeds(ExtraPositionsPane runtime)
        {
            foreach (StreamingAlerts sa in runtime.TickerFeeds.Values)
            {
                sa.Stop();
            }
            runtime.TickerFeeds.Clear();
        }

        /// <summary>
        /// One extra pane's ticker feed handler. Alerts from a feed that is no longer the
        /// one subscribed under this key (stopped or replaced) are dropped, both on
        /// arrival and again once on the UI thread.
        /// </summary>
        private void ExtraPositionsTickerFeed_StreamingAlertsData(ExtraPositionsPane runtime, string key, List<RowData> data, StreamingAlerts source)
        {
            StreamingAlerts current;
            // Alerts from a feed stopped or replaced under this key are dropped before going to
            // the UI thread.
            if (!runtime.TickerFeeds.TryGetValue(key, out current) || !ReferenceEquals(current, source))
            {
                return;
            }
            // Invoke blocks the feed thread until the UI thread has added the alerts.
            Dispatcher.Invoke(() =>
            {
                // Feed replaced or stopped while this callback was queued on the UI thread.
                StreamingAlerts queued;
                // The check is repeated because the feed can be stopped or replaced between the
                // first check and this delegate running.
                if (!runtime.TickerFeeds.TryGetValue(key, out queued) || !ReferenceEquals(queued, source))
                {
                    return;
                }
                TickerStrategyInfo info = TickerStrategyFor(key);
                if (info == null)
                {
                    return;
                }
                foreach (RowData row in data)
                {
                    string alertType = CommonAlertFields.GetAlertType(row, "") ?? "";
                    bool isBullish;
                    // Strategies listing alert codes read them from VerboseAlerts (unknown
                    // codes show as-is, bullish); the others are bullish unless the code is
                    // their bearish one.
                    if (info.AlertCodes != null)
                    {
                        (string Label, bool? IsBullish) verbose;
                        // On a miss the tuple stays default with a null Label, so the raw alert
                        // type shows and counts as bullish.
                        VerboseAlerts.TryGetValue(alertType, out verbose);
                        runtime.Ticker.AddAlert(CommonAlertFields.GetSymbol(row, ""), verbose.Label ?? alertType, verbose.Label != null ? verbose.IsBullish : true);
                    }
                    else
                    {
                        // Any code but the bearish one counts as bullish; an empty alert type is
                        // bullish unless BearishCode is empty too.
                        isBullish = !alertType.Equals(info.BearishCode, StringComparison.OrdinalIgnoreCase);
                        runtime.Ticker.AddAlert(CommonAlertFields.GetSymbol(row, ""), isBullish ? info.BullishLabel : info.BearishLabel, isBullish);
                    }
                }
            });

        }

        #region Dock plumbing
        // Drag a tab header onto a pane's tab strip (reorder / move between panes) or onto
        // another pane's content (splits it by drop zone). Mouse-down on a tab starts a
        // candidate drag and captures the mouse on the header.

        private void TabHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the window, matching the one TabHeader_MouseMove
            // reads.
            _tabDragStart = e.GetPosition(null);
            _tabDragCandidate = true;
            ((UIElement)sender).CaptureMouse();
        }

        /// <summary>
        /// Starts the drag once a pending candidate has moved past the system drag
        /// distance with the left button still down; capture is released first.
        /// </summary>
        private void TabHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_tabDragCandidate || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point pos = e.GetPosition(null);
            // The drag starts once either axis passes its system threshold; both must stay under
            // for it to wait.
            if (Math.Abs(pos.X - _tabDragStart.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(pos.Y - _tabDragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _tabDragCandidate = false;
            var border = sender as Border;
            if (border != null)
            {
                var payload = border.Tag as PaneDragPayload;
                if (payload != null)
                {
                    // Capture is released before DoDragDrop, since a held capture would keep other
                    // elements from getting drag events.
                    border.ReleaseMouseCapture();
                    var data = new DataObject(PaneDragFormat, payload);
                    DragDrop.DoDragDrop(border, data, DragDropEffects.Move);
                }
            }
        }

        private void TabHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
            {
                return;
            }
            // Release always happens here so a click or a failed drag leaves no captured header.
            border.ReleaseMouseCapture(); // candidate resolved either way: done gesturing
            if (_tabDragCandidate)
            {
                var payload = border.Tag as PaneDragPayload;
                if (payload != null)
                {
                    // A click on the visible close glyph (the header's second child)
                    // closes the pane; any other click activates it.
                    var mouseDownOnClose = false;
                    var header = border.Child as StackPanel;
                    // The close glyph is taken to be the header's second child; a header without
                    // one only activates.
                    if (header != null && header.Children.Count > 1)
                    {
                        var closeButton = header.Children[1] as TextBlock;
                        if (closeButton != null && closeButton.Visibility == Visibility.Visible)
                        {
                            Point relativeToClose = e.GetPosition(closeButton);
                            // The hit test runs at mouse-up against the glyph's bounds, so a press
                            // elsewhere that ends on the glyph closes the pane.
                            mouseDownOnClose = relativeToClose.X >= 0 && relativeToClose.Y >= 0 && relativeToClose.X <= closeButton.ActualWidth && relativeToClose.Y <= closeButton.ActualHeight;
                        }
                    }

                    if (mouseDownOnClose)
                    {
                        ClosePane(payload.Instance, payload.Source);
                    }
                    else
                    {
                        payload.Source.Active = payload.Instance;
                        RebuildDockLayout();
                    }
                }
            }
            // The candidate is cleared even when the sender had no payload, so a later move does
            // not start a drag.
            _tabDragCandidate = false;
        }

        /// <summary>
        /// Drop-zone resolution against the content host: the outer left/right, then
        /// top/bottom quarters split that way, everything else is Center. y&lt;0 means
        /// the cursor is over the strip (not the content) - returned as Center.
        /// </summary>
        private static DockZone ComputeZone(FrameworkElement contentHost, DragEventArgs e)
        {
            Point pos = e.GetPosition(contentHost);
            double w = contentHost.ActualWidth, h = contentHost.ActualHeight;
            // A zero-size host (not laid out yet) also gives Center rather than dividing by
            // nothing.
            if (pos.Y < 0 || w <= 0 || h <= 0)
            {
                return DockZone.Center;
            }
            // Sides are tested before top and bottom, so corners go Left or Right. For w = 400, x
            // = 50 is Left whatever y is.
            if (pos.X < w * 0.25)
            {
                return DockZone.Left;
            }
            if (pos.X > w * 0.75)
            {
                return DockZone.Right;
            }
            if (pos.Y < h * 0.25)
            {
                return DockZone.Top;
            }
            if (pos.Y > h * 0.75)
            {
                return DockZone.Bottom;
            }
            return DockZone.Center;
        }

        /// <summary>
        /// Insertion index for a strip drop, from the cursor's x-coordinate against the
        /// midpoints of the strip's tabs. Returns false when the cursor isn't over the
        /// strip at all (the content host then takes the drop).
        /// </summary>
        private static bool TryGetStripInsertIndex(GroupDragState state, DragEventArgs e, out int index)
        {
            // The default is the end of the strip, used when the strip is not realized or the
            // cursor is past every tab.
            index = state.Group.Tabs.Count;
            if (e.GetPosition(state.ContentHost).Y >= 0)
            {
                return false;
            }
            if (state.Strip == null)
            {
                return true; // not realized yet
            }
            Point posInStrip = e.GetPosition(state.Strip);
            for (int i = 0; i < state.Strip.Children.Count; i++)
            {
                var tab = (FrameworkElement)state.Strip.Children[i];
                // A tab at x 80, 60 wide, has its midpoint at 110; a cursor at 100 inserts before
                // it, at 120 after it.
                double midX = tab.TranslatePoint(new Point(0, 0), state.Strip).X + tab.ActualWidth / 2.0;
                if (posInStrip.X < midX)
                {
                    index = i;
                    return true;
                }
            }
            return true; // past the last tab's midpoint: end of the strip
        }

        private static void UpdateStripIndicator(GroupDragState state, int insertIndex)
        {
            state.Overlay.Visibility = Visibility.Collapsed;
            state.StripIndicator.Visibility = Visibility.Visible;
            UIElement stripContainer = (UIElement)state.StripIndicator.Parent;
            double indicatorX;
            if (state.Strip == null)
            {
                indicatorX = 0;
            }
            else if (insertIndex >= state.Strip.Children.Count)
            {
                // An empty strip puts the indicator at 0.
                FrameworkElement lastTab = state.Strip.Children.Count > 0 ? (FrameworkElement)state.Strip.Children[state.Strip.Children.Count - 1] : null;
                indicatorX = lastTab != null ? lastTab.TranslatePoint(new Point(0, 0), stripContainer).X + lastTab.ActualWidth : 0;
            }
            else
            {
                indicatorX = ((FrameworkElement)state.Strip.Children[insertIndex]).TranslatePoint(new Point(0, 0), stripContainer).X;
            }
            state.StripIndicator.Margin = new Thickness(indicatorX, 0, 0, 0);
        }

        /// <summary>
        /// Positions/sizes the drop overlay to cover the whole content host (Center), the
        /// left/right third (Left/Right), or the top/bottom third (Top/Bottom).
        /// </summary>
        private static void UpdateOverlay(Border overlay, FrameworkElement contentHost, DockZone zone)
        {
            overlay.Visibility = Visibility.Visible;
            overlay.HorizontalAlignment = HorizontalAlignment.Stretch;
            overlay.VerticalAlignment = VerticalAlignment.Stretch;
            // NaN clears the width and height a side zone set earlier, so Center stretches over
            // the whole host again.
            overlay.Width = double.NaN;
            overlay.Height = double.NaN;
            double w = contentHost.ActualWidth, h = contentHost.ActualHeight;
            switch (zone)
            {
                case DockZone.Left:
                    overlay.HorizontalAlignment = HorizontalAlignment.Left;
                    // The overlay covers a third of the host, while a side zone is entered within
                    // the outer quarter.
                    overlay.Width = w * 0.33;
                    break;
                case DockZone.Right:
                    overlay.HorizontalAlignment = HorizontalAlignment.Right;
                    overlay.Width = w * 0.33;
                    break;
                case DockZone.Top:
                    overlay.VerticalAlignment = VerticalAlignment.Top;
                    overlay.Height = h * 0.33;
                    break;
                case DockZone.Bottom:
                    overlay.VerticalAlignment = VerticalAlignment.Bottom;
                    overlay.Height = h * 0.33;
                    break;
            }
        }

        private void GroupRoot_DragOver(object sender, DragEventArgs e)
        {
            // Only pane-tab drags are accepted; other data shows no drop effect.
            if (!e.Data.GetDataPresent(PaneDragFormat))
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            var state = (GroupDragState)((FrameworkElement)sender).Tag;
            int insertIndex;
            if (TryGetStripInsertIndex(state, e, out insertIndex))
            {
                UpdateStripIndicator(state, insertIndex);
            }
            else
            {
                state.StripIndicator.Visibility = Visibility.Collapsed;
                UpdateOverlay(state.Overlay, state.ContentHost, ComputeZone(state.ContentHost, e));
            }
            // Handled stops an outer group from also processing this drag and moving its own
            // indicators.
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }
        #endregion



    }
}
