/*
 * Finishes pane drag-and-drop in a tree of dock nodes, runs the once-a-second refresh, and drives
 * the Summary filter, the privacy popup and the equity curve panes. A drop either moves a tab
 * within or between tab stacks, or splits the target leaf into a new two-child node; after that,
 * empty groups are folded out of the tree and the dock layout is rebuilt. RefreshTick raises
 * change notifications for accounts and rows, recomputes the Summary from the filtered positions,
 * and compares a privacy signature so that OnPrivacyChanged runs only when an account's hide flags
 * change. Equity curve panes keep their scope and series toggles in an "account|flags" string
 * stored with the layout.
 */
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

    public partial class BrokeragePlusV2View : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The group's drag state travels on the element's Tag; leaving the group hides both the
        /// zone overlay and the strip insert marker.
        /// </summary>
        private void GroupRoot_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            var runtime = (GroupDragState)((FrameworkElement)sender).Tag;
            runtime.Overlay.Visibility = Visibility.Collapsed;
            runtime.StripIndicator.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both indicators are hidden before the data check, so they disappear even when the
        /// dropped data is not a pane.
        /// </summary>
        private void GroupRoot_Drop(object sender, System.Windows.DragEventArgs e)
        {
            var runtime = (GroupDragState)((FrameworkElement)sender).Tag;
            runtime.Overlay.Visibility = Visibility.Collapsed;
            runtime.StripIndicator.Visibility = Visibility.Collapsed;
            if (!e.Data.GetDataPresent(PaneDragFormat)) return;
            var payload = (PaneDragPayload)e.Data.GetData(PaneDragFormat);
            // A drop over the tab strip always joins the stack at insertIndex; anywhere else, the
            // zone comes from where the pointer sits inside the content host.
            var overStrip = TryGetStripInsertIndex(runtime, e, out var insertIndex);
            var zone = overStrip ? DockZone.Center : ComputeZone(runtime.ContentHost, e);
            HandleDrop(payload, runtime.Group, zone, overStrip, insertIndex);
        }

        /// <summary>A split whose group emptied collapses, so its sibling takes its space.</summary>
        private void NormalizeGroups()
        {
            // The root itself can be replaced, for example when a root split has an empty side, so
            // the result is assigned back.
            _root = Normalize(_root);
        }

        /// <summary>
        /// Works post-order, so children collapse before their parent is checked. Example: Split(A
        /// empty, Split(B, C empty)) first turns the inner split into B, then the outer returns B.
        /// A null node or a leaf comes back unchanged, so an empty leaf that is the whole tree
        /// stays.
        /// </summary>
        private static DockNode Normalize(DockNode node)
        {
            if (node == null || node.IsLeaf) return node;
            node.First = Normalize(node.First);
            node.Second = Normalize(node.Second);
            // When both sides are empty leaves, this returns the empty Second leaf.
            if (node.First.IsLeaf && node.First.Leaf.Tabs.Count == 0) return node.Second;
            if (node.Second.IsLeaf && node.Second.Leaf.Tabs.Count == 0) return node.First;
            return node;
        }

        /// <summary>
        /// Depth-first search by reference, First side before Second; returns null when the group
        /// is in no leaf.
        /// </summary>
        private static DockNode FindLeafNode(DockNode node, PaneGroup group)
        {
            if (node == null) return null;
            if (node.IsLeaf) return node.Leaf == group ? node : null;
            return FindLeafNode(node.First, group) ?? FindLeafNode(node.Second, group);
        }

        /// <summary>
        /// Matches by reference and rewrites split children in place. When the node passed in is
        /// the target, the replacement itself is returned, so the caller must keep the result.
        /// </summary>
        private static DockNode ReplaceNode(DockNode node, DockNode target, DockNode replacement)
        {
            if (node == target) return replacement;
            if (node.IsLeaf) return node;
            node.First = ReplaceNode(node.First, target, replacement);
            node.Second = ReplaceNode(node.Second, target, replacement);
            return node;
        }

        /// <summary>Implements the drop zones: Center joins the tab stack, any other zone splits.</summary>
        private void HandleDrop(PaneDragPayload payload, PaneGroup targetGroup, DockZone zone, bool overStrip, int insertIndex)
        {
            // Center drops only reorder or move tabs; every other zone builds a new split around
            // the target leaf.
            var source = payload.Source;
            var instance = payload.Instance;
            if (zone == DockZone.Center)
            {
                if (source == targetGroup)
                {
                    // Reorder within the stack.
                    var currentIndex = source.Tabs.IndexOf(instance);
                    // Example: tabs [A,B,C,D], B (index 1) dropped at strip index 3 (before D).
                    // Because 3 > 1 the target becomes 2, removing B leaves [A,C,D], and inserting
                    // at 2 gives [A,C,B,D]. Without the decrement, B would land after D. A drop
                    // off the strip moves the tab to the front.
                    var targetIndex = overStrip ? insertIndex : 0;
                    if (targetIndex > currentIndex) targetIndex--;
                    // Count − 1 is the last valid insert position once the tab has been removed.
                    targetIndex = Math.Max(0, Math.Min(targetIndex, source.Tabs.Count - 1));
                    source.Tabs.RemoveAt(currentIndex);
                    source.Tabs.Insert(targetIndex, instance);
                    source.Active = instance;
                }
                else
                {
                    // If the moved tab was active, the first remaining tab becomes active. A
                    // source that ends up empty keeps its old Active, and NormalizeGroups then
                    // drops its leaf.
                    source.Tabs.Remove(instance);
                    if (source.Tabs.Count > 0 && source.Active == instance) source.Active = source.Tabs[0];
                    // The Contains check stops the instance from being listed twice in the target
                    // stack.
                    if (!targetGroup.Tabs.Contains(instance))
                    {
                        // Min clamps a strip index past the end to an append.
                        var index = overStrip ? Math.Min(insertIndex, targetGroup.Tabs.Count) : 0;
                        targetGroup.Tabs.Insert(index, instance);
                    }
                    targetGroup.Active = instance;
                    // Only a cross-group move can empty a group, so only this branch normalizes.
                    NormalizeGroups();
                }
                RebuildDockLayout();
                return;
            }
            // Splitting a stack onto itself with only its active tab would change nothing - and
            // would strand the instance - so ignore it.
            if (source == targetGroup && source.Tabs.Count <= 1) return;
            // The target leaf is found before the source is touched, so a group missing from the
            // tree changes nothing.
            var leaf = FindLeafNode(_root, targetGroup);
            if (leaf == null) return;
            source.Tabs.Remove(instance);
            if (source.Tabs.Count > 0 && source.Active == instance) source.Active = source.Tabs[0];
            // The dragged instance gets its own new group, where it is the only tab and the active
            // one.
            var dropped = DockNode.ForGroup(new PaneGroup { Active = instance, Tabs = { instance } });
            // Left and Right drops place panes side by side (Horizontal); Top and Bottom drops
            // stack them (Vertical).
            var split = new DockNode
            {
                Orientation = zone == DockZone.Left || zone == DockZone.Right
                    ? Orientation.Horizontal : Orientation.Vertical,
            };
            // Left and Top drops put the new leaf first; Right and Bottom drops put it second.
            var dropBefore = zone == DockZone.Left || zone == DockZone.Top;
            split.First = dropBefore ? dropped : leaf;
            split.Second = dropBefore ? leaf : dropped;
            // When the target leaf is the root, the split becomes the new root. Normalizing
            // afterwards removes the source's leaf if this move emptied it.
            _root = _root == leaf ? split : ReplaceNode(_root, leaf, split);
            NormalizeGroups();
            RebuildDockLayout();
        }

        /// <summary>
        /// The market status text is updated before the HostForm check, so it refreshes even when
        /// there is no host form.
        /// </summary>
        private void UpdateWindowTitle()
        {
            MarketStatusText = ShortMarketStatus(GuiEnvironment.GetMarketStatus());
            if (HostForm == null) return;
            // A fixed title: the account lives in the account rail, never the window title bar.
            var title = "Brokerage Plus ver2";
            // The title is written only when it differs, which avoids a redundant assignment on
            // every tick.
            if (HostForm.Text != title) HostForm.Text = title;
        }

        /// <summary>No "one"s in the status line: "1 hour" reads "1h", "2 hours" reads "2h".</summary>
        private static string ShortMarketStatus(string status)
        {
            // Worked example: "an hour and 5 minutes" → "1 hour and 5 minutes" → "1h and 5
            // minutes" → "1h and 5m" → "1h 5m". Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(status)) return status;
            // The word boundaries and the lookahead (one space, then a unit word) keep the letter
            // "a" inside other words, or before non-units, from being touched.
            var text = Regex.Replace(status, @"\b(one|an|a)\b(?= (hour|min|minute|sec|second|day))", "1");
            text = Regex.Replace(text, @"(\d+) hours?\b", "$1h");
            text = Regex.Replace(text, @"(\d+) min(ute)?s?\b", "$1m");
            text = Regex.Replace(text, @"(\d+) sec(ond)?s?\b", "$1s");
            text = Regex.Replace(text, @"(\d+) days?\b", "$1d");
            // Only the joiner after hours is dropped, so "5m and 3s" keeps its "and".
            return text.Replace("h and ", "h ");
        }

        /// <summary>Once a second: one timer keeps every account's values live alongside its P&amp;L.</summary>
        private void RefreshTick()
        {
            RefreshPoppedTitles();
            // The counter rises on every tick. Sparklines refresh on counts 1, 6, 11 and so on
            // (every fifth tick), and grids are fitted on even counts.
            if (++_sparklineTick % 5 == 1) RefreshSparklines();
            if (_sparklineTick % 2 == 0) FitAllGrids();
            if (_robot != null) EnsureDefaultFocus();
            RefreshFocusCharts(false);
            UpdateFocusMarkers();
            foreach (var account in Accounts)
            {
                // The money-machine state is copied from the model before RaiseAll, so bindings
                // read the fresh values.
                account.MoneyMachineRunning = MoneyMachineRunningOn(account.Model);
                account.MoneyMachineStrategy = MoneyMachineStrategyOn(account.Model);
                account.RaiseAll();
            }
            RefreshRailSelection();
            foreach (var row in Positions) row.RaiseAll();
            foreach (var pane in _extraPositionsPanes.Values)
            {
                foreach (var row in pane.Positions)
                {
                    row.RaiseAll();
                    if (_robot != null)
                        row.WorkingStopPrice = _robot.WorkingStops(row.Model).FirstOrDefault()?.StopPrice;
                    row.MoneyMachineStopPrice = MoneyMachineStopFor(row.Model);
                }
                // Closed rows are raised only when the pane's status mode is not Open.
                if (pane.StatusMode != PositionsStatusMode.Open)
                    foreach (var row in pane.ClosedPositions) row.RaiseAll();
            }
            // A second pass runs after every pane's rows are updated, so bars and chips read the
            // current values.
            foreach (var pane in _extraPositionsPanes.Values)
            {
                RefreshPositionBars(pane);
                UpdateExtraMoneyMachineChip(pane);
            }
            foreach (var row in Brokers) row.Refresh();
            RefreshMoneyMachine();
            AnyAccountConnected = Accounts.Any(a => a.IsConnected);
            RecomputeConnectionStatus();
            RefreshSummaryAccountChoices();
            // The choices are refreshed before the recompute, and SummaryPositions reads
            // _summaryAccount directly.
            Summary.Recompute(SummaryPositions());
            // Raised every tick because SummaryAccounts can follow the tracked Positions tab,
            // which may change without a filter event.
            OnPropertyChanged(nameof(SummaryPrivacyEffect));
            OnPropertyChanged(nameof(SummaryPrivacyStrongEffect));
            // Catches hide changes made anywhere. OnPrivacyChanged stores the new signature, so
            // the full privacy refresh runs once per change and not on every tick.
            var privacySignature = PrivacySignature();
            if (privacySignature != _privacySignature)
                OnPrivacyChanged();
            RecomputeHero();
            UpdateWindowTitle();
            RefreshAllPositionsTickers();
            // Unrealized values are recomputed from quotes before trailing stops run, and today's
            // profit is updated only for positions the engine reports as ready.
            _robot.RecomputeUnrealizedFromQuotes();
            _robot.RunTrailingStops();
            foreach (var p in _robot.PositionsList)
            {
                if (BrokeragePlusV2Engine.TodayProfitReady(p)) p.UpdateProfitFromLast();
            }
            // The charts update last, so they draw the values updated above.
            UpdateEquityCurves();
            UpdatePnlDetailChart();
        }

        private void InitializePnlCharts()
        {
            // The detail chart is built once, placed in paneDetailCurve, and redrawn whenever its
            // layout is invalidated.
            _detailChart = new PnlCurveChart { EmptyStateText = "Click a symbol in a Positions tab" };
            _detailChart.LayoutInvalidated += UpdatePnlDetailChart;
            paneDetailCurve.Children.Add(_detailChart.Root);
        }

        /// <summary>The Summary filters are the Positions totals' sidebar: they re-cut the same running ledger,
        /// so hiding an account shows its ticker with the blur - never a portfolio with that account missing.</summary>
        public Effect SummaryPrivacyEffect => _robot == null ? null : Privacy.EffectFor(SummaryAccounts());

        /// <summary>Matches the cut <see cref="SummaryPositions"/> applies — the Equity Curve's tab for Linked,
        /// all accounts for All.</summary>
        private List<Account> SummaryAccounts()
        {
            // Linked takes the accounts of the Positions tab that the Equity Curve tracks.
            if (_summaryAccount == SummaryLinked)
                return AccountsForPositionsInstance(_equityCurveTrackedInstanceId).Select(a => a.Model).ToList();
            var all = _robot?.AccountsList.ToList() ?? new List<Account>();
            // A null or empty filter means all accounts.
            if (string.IsNullOrEmpty(_summaryAccount)) return all;
            var named = all.Where(a => a.Name == _summaryAccount).ToList();
            // A saved name that matches no account falls back to all accounts. Example: filter "X"
            // with accounts [A,B] gives [A,B]. With no accounts at all, the result is an empty
            // list.
            return named.Count > 0 || all.Count == 0 ? named : all;
        }

        private string SummaryLinkedLabel() =>
            "Linked · " + LabelForPositionsInstance(_equityCurveTrackedInstanceId);

        /// <summary>The ledger Summary totals: the filtered accounts' positions, cut by side.</summary>
        private IEnumerable<Position> SummaryPositions()
        {
            // A set gives one lookup per position.
            var accounts = new HashSet<Account>(SummaryAccounts());
            // This flag tests the raw filter string, so Linked and any named filter always go
            // through the account set, even when the set fell back to all accounts.
            var all = string.IsNullOrEmpty(_summaryAccount);
            // ToList snapshots the positions; the Where stays deferred until Recompute enumerates
            // it. Long keeps MostRecentShares > 0; any other side except All keeps shares ≤ 0,
            // flat positions included.
            return _robot.PositionsList.ToList().Where(p =>
                (all || accounts.Contains(p.Account)) &&
                (_summarySide == "All" || (_summarySide == "Long") == (p.MostRecentShares > 0)));
        }

        private void RefreshSummaryAccountChoices()
        {
            var names = Accounts.Select(a => a.Name).ToList();
            // A saved account name that is no longer present stays in the list, so the selection
            // survives.
            if (!string.IsNullOrEmpty(_summaryAccount) && _summaryAccount != SummaryLinked && !names.Contains(_summaryAccount))
                names.Add(_summaryAccount);
            // Items 0 and 1 are Linked and All accounts; the rest carry the real account names as
            // tags and are compared in order with the current names.
            var fileOrder = summaryAccountCombo.Items.OfType<ComboBoxItem>().Skip(2).Select(i => (string)i.Tag).ToList();
            if (summaryAccountCombo.Items.Count > 0 && fileOrder.SequenceEqual(names))
            {
                // The Linked label names the tracked tab, which can change while the account list stays.
                if (summaryAccountCombo.Items[0] is ComboBoxItem linked)
                {
                    var label = SummaryLinkedLabel();
                    // The selection is cleared and set again so the box re-reads the changed
                    // label; the flag stops SummaryFilter_Changed from treating this as a user
                    // change.
                    if (!Equals(linked.Content, label))
                    {
                        linked.Content = label;
                        if (summaryAccountCombo.SelectedItem == linked)
                        {
                            _syncingSummaryFilters = true;
                            summaryAccountCombo.SelectedItem = null;
                            summaryAccountCombo.SelectedItem = linked;
                            _syncingSummaryFilters = false;
                        }
                    }
                }
                return;
            }
            // Clear and the selection set below both raise SelectionChanged, so the flag guards
            // the whole rebuild.
            _syncingSummaryFilters = true;
            summaryAccountCombo.Items.Clear();
            summaryAccountCombo.Items.Add(new ComboBoxItem
            {
                Content = SummaryLinkedLabel(), Tag = SummaryLinked,
                ToolTip = "Follow the active Positions tab's accounts - the same tab the Equity Curve follows",
            });
            summaryAccountCombo.Items.Add(new ComboBoxItem { Content = "All accounts", Tag = "" });
            foreach (var name in names)
                summaryAccountCombo.Items.Add(new ComboBoxItem { Content = Privacy.ShownName(name), Tag = name });
            // A null filter matches the All tag ""; if nothing matches, Items[1] (All accounts) is
            // selected.
            summaryAccountCombo.SelectedItem = summaryAccountCombo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == (_summaryAccount ?? "")) ?? summaryAccountCombo.Items[1];
            _syncingSummaryFilters = false;
        }

        private void SummaryFilter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Skips programmatic selection changes and any event that fires before both combos
            // exist.
            if (_syncingSummaryFilters || summaryAccountCombo == null || summarySideCombo == null) return;
            // The tag is "" for All, SummaryLinked for Linked, and otherwise the account's real
            // name.
            _summaryAccount = (summaryAccountCombo.SelectedItem as ComboBoxItem)?.Tag as string; // "" = All accounts
            _summarySide = (summarySideCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "All";
            // The filters are saved on every change, even when no _robot exists yet.
            BrokeragePlusV2Settings.Instance.SummaryAccount = _summaryAccount ?? "";
            BrokeragePlusV2Settings.Instance.SummarySide = _summarySide;
            BrokeragePlusV2Settings.Instance.Save();
            if (_robot == null) return;
            Summary.Recompute(SummaryPositions());
            OnPropertyChanged(nameof(SummaryPrivacyEffect));
            OnPropertyChanged(nameof(SummaryPrivacyStrongEffect));
        }

        /// <summary>The stronger blur, for what names the account itself.</summary>
        public Effect SummaryPrivacyStrongEffect =>
            SummaryPrivacyEffect == null ? null : Privacy.StrongBlur;

        /// <summary>Stamps one binding per private column, so every grid in the workspace blurs exactly
        /// what it shows for a hidden account.</summary>
        private static void MarkPrivateColumns(IEnumerable<(DataGridColumn Column, string Header)> columns)
        {
            // Only template columns whose header is in PrivateColumnLabels get the binding.
            foreach (var (column, header) in columns)
            {
                var tree = (column as DataGridTemplateColumn)?.CellTemplate?.VisualTree;
                if (!PrivateColumnLabels.Contains(header)) continue;
                // Binding the template's root factory to the row's PrivacyEffect makes each
                // generated cell blur according to its own row's account.
                tree?.SetBinding(UIElement.EffectProperty, new Binding(nameof(PositionRowViewModel.PrivacyEffect)));
            }
        }

        private void PrivacyPopup_Closed(object sender, EventArgs e)
        {
            // Runs the dock rebuild that OnPrivacyChanged held back while the popup was open.
            if (!_privacyLayoutPending) return;
            _privacyLayoutPending = false;
            RebuildDockLayout();
        }

        /// <summary>Changes whenever an account's values or name are hidden or shown.</summary>
        private int PrivacySignature()
        {
            // Seed 17, with each flagged account mixed in by ×31. The flags are 1 for hidden
            // values, 2 for a hidden name and 3 for both. Accounts with no flags add nothing, so
            // when every account is shown the result is 17. Example: one account with hidden
            // values gives 17×31 + 7 + the hash of its name.
            var signature = 17;
            foreach (var account in Accounts)
            {
                var flags = (Privacy.IsHidden(account.Model) ? 1 : 0) + (Privacy.IsNameHidden(account.Model) ? 2 : 0);
                if (flags != 0) signature = signature * 31 + flags * 7 + account.Name.GetHashCode();
            }
            return signature;
        }

        private void OnPrivacyChanged()
        {
            // Stored first, so the next tick's comparison sees no change.
            _privacySignature = PrivacySignature();
            foreach (var account in Accounts) account.RaisePrivacyChanged();
            foreach (var row in Positions) row.RaisePrivacyChanged();
            foreach (var row in Orders) row.RaisePrivacyChanged();
            foreach (var row in Executions) row.RaisePrivacyChanged();
            foreach (var row in _moneyMachineRows) row.RaiseAll();
            ordersAccountCombo.Items.Refresh();
            executionsAccountCombo.Items.Refresh();
            _mmAccount?.Items.Refresh();
            SyncOrdersFilterUi();
            RebuildMoneyMachineJournal();
            // Clearing under the flag makes RefreshSummaryAccountChoices fail its item-count test
            // and take the full rebuild, which writes the new shown names.
            _syncingSummaryFilters = true;
            summaryAccountCombo.Items.Clear();
            _syncingSummaryFilters = false;
            RefreshSummaryAccountChoices();
            if (_robot != null)
            {
                // Stored messages are rewritten in place from a snapshot of the list, then
                // redisplayed.
                foreach (var message in _robot.MessagesList.ToList())
                    if (message != null) message.Message = Privacy.Scrub(message.Message);
                RebuildMessages();
            }
            foreach (var runtime in _extraPositionsPanes.Values)
            {
                foreach (var row in runtime.Positions) row.RaisePrivacyChanged();
                foreach (var row in runtime.ClosedPositions) row.RaisePrivacyChanged();
            }
            OnPropertyChanged(nameof(SummaryPrivacyEffect));
            OnPropertyChanged(nameof(SummaryPrivacyStrongEffect));
            foreach (var runtime in _extraPositionsPanes.Values)
                if (runtime.AccountToggle != null) runtime.AccountToggle.Content = AccountFilterContent(runtime);
            // Pane titles render at layout time, so the dock is rebuilt - but not under an open popup,
            // whose anchor the rebuild would move; closing the popup rebuilds instead.
            if (privacyPopup.IsOpen)
                _privacyLayoutPending = true;
            else
                RebuildDockLayout();
            UpdateEquityCurves();
            UpdatePnlDetailChart();
            UpdatePrivacyIcon();
        }

        private object AccountFilterContent(ExtraPositionsPane runtime)
        {
            // The label is recomputed first, so the toggle shows current privacy-aware content.
            RecomputeExtraAccountLabel(runtime);
            return runtime.AccountLabel;
        }

        private void SetPaneTitle(TextBlock target, PaneInstance instance)
        {
            // For a Positions pane, the pane's account label is refreshed before the title text is
            // built.
            if (instance.Kind == PaneKind.Positions &&
                _extraPositionsPanes.TryGetValue(instance.InstanceId ?? "", out var titlePositions))
                RecomputeExtraAccountLabel(titlePositions);
            target.Text = PaneInstanceTitle(instance);
        }

        /// <summary>The privacy icon always shows; only the slash, which says "some account is hidden",
        /// toggles with it. The tooltip carries the wording.</summary>
        private void UpdatePrivacyIcon()
        {
            // True when any account hides its values or its name; with no _robot, the slash stays
            // hidden.
            var hidden = _robot != null &&
                (Privacy.AnyHidden(_robot.AccountsList.ToList()) ||
                 Privacy.AnyNameHidden(_robot.AccountsList.ToList()));
            privacyEyeSlash.Visibility = hidden ? Visibility.Visible : Visibility.Collapsed;
            privacyToggle.ToolTip = hidden
                ? "Privacy - some accounts' values are hidden"
                : "Privacy - hide an account's values";
        }

        private void PrivacyPopup_Opened(object sender, EventArgs e)
        {
            // The list is rebuilt from scratch on each open and after Hide all or Show all.
            privacyAccountList.Children.Clear();
            if (_robot == null) return;
            var accounts = _robot.AccountsList.ToList(); // file order
            if (accounts.Count == 0)
            {
                var none = new TextBlock { Text = "No accounts yet", FontSize = NumberNeeds };
                none.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                privacyAccountList.Children.Add(none);
                return;
            }
            // The theme checkbox style is optional; when the resource is missing, the default look
            // is used.
            var check = TryFindResource("ThemeCheck") as Style;
            // Account | Name | Values | Chart columns, so an account can hide its values but keep its chart.
            var grid = new Grid();
            // A star-sized name column plus three fixed 52-pixel toggle columns.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });
            TextBlock Header(string text)
            {
                var header = new TextBlock { Text = text, FontSize = 10, HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 4) };
                header.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                return header;
            }
            void AddAt(UIElement element, int gridRow, int gridColumn)
            {
                // Auto-height rows are added on demand up to the requested index.
                while (grid.RowDefinitions.Count <= gridRow)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(element, gridRow);
                Grid.SetColumn(element, gridColumn);
                grid.Children.Add(element);
            }
            // Headers go in row 0, and the column above the names stays empty.
            AddAt(Header("Name"), 0, 1);
            AddAt(Header("Values"), 0, 2);
            AddAt(Header("Chart"), 0, 3);
            // The list of name blocks lets one name toggle rewrite every label in the popup.
            var names = new List<(TextBlock Block, Account Account)>(); // refreshed on every popup open
            void RefreshNames()
            {
                foreach (var (block, named) in names)
                    block.Text = Privacy.ShownName(named);
            }
            var row = 1;
            foreach (var account in accounts)
            {
                var nameBlock = new TextBlock
                {
                    Text = Privacy.ShownName(account),
                    FontSize = TightTitleRow,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(0, 3, 8, 3),
                };
                nameBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                AddAt(nameBlock, row, 0);
                names.Add((nameBlock, account));

                // Each IsChecked is set in its initializer before any handler is attached, so
                // building or rebuilding the popup never calls the privacy setters.
                var nameToggle = new CheckBox
                {
                    IsChecked = Privacy.IsNameHidden(account),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = "Show this account as its broker (E*TRADE Live) - never its number",
                };
                var toggle = new CheckBox
                {
                    IsChecked = Privacy.IsHidden(account),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = "Blur this account's P&L, values and quantities",
                };
                var chartToggle = new CheckBox
                {
                    IsChecked = Privacy.IsChartHidden(account),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = "Keep this account off the chart - position, orders and executions",
                };
                if (check != null) { nameToggle.Style = check; toggle.Style = check; chartToggle.Style = check; }
                // A name toggle changes the names this list shows, so they are written again.
                nameToggle.Checked += (s, ev) => { SetNameHidden(account, true); RefreshNames(); };
                nameToggle.Unchecked += (s, ev) => { SetNameHidden(account, false); RefreshNames(); };
                toggle.Checked += (s, ev) => SetHidden(account, true);
                toggle.Unchecked += (s, ev) => SetHidden(account, false);
                chartToggle.Checked += (s, ev) => SetChartHidden(account, true);
                chartToggle.Unchecked += (s, ev) => SetChartHidden(account, false);
                AddAt(nameToggle, row, 1);
                AddAt(toggle, row, 2);
                AddAt(chartToggle, row, 3);
                row++;
            }
            privacyAccountList.Children.Add(grid);
        }

        private void PrivacyHideAll_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null) return;
            var accounts = _robot.AccountsList.ToList();
            // All three flags are set for every account in the robot's list.
            Privacy.SetNameHidden(accounts, true);
            Privacy.SetHidden(accounts, true);
            Privacy.SetChartHidden(accounts, true);
            // Rebuild the popup so its checkboxes show the new state.
            PrivacyPopup_Opened(null, EventArgs.Empty);
        }

        private void PrivacyShowAll_Click(object sender, RoutedEventArgs e)
        {
            // Shows everything again: clears all three flags for every account, then rebuilds the
            // popup.
            if (_robot == null) return;
            var accounts = _robot.AccountsList.ToList();
            Privacy.SetNameHidden(accounts, false);
            Privacy.SetHidden(accounts, false);
            Privacy.SetChartHidden(accounts, false);
            PrivacyPopup_Opened(null, EventArgs.Empty);
        }

        private FrameworkElement BuildEquityCurvePane(PaneInstance instance)
        {
            var settings = BrokeragePlusV2Settings.Instance;

            // Starts from the saved settings; a present pane or the persisted layout overrides them.
            var pane = new EquityCurvePane
            {
                InstanceId = instance.InstanceId,
                AccountOverride = string.IsNullOrEmpty(settings.EquityCurveAccount) ? null : settings.EquityCurveAccount,
                ShowTotal = settings.EquityCurveShowTotal,
                ShowPremarket = settings.EquityCurveShowPremarket,
            };
            // Only a new pane without a persisted curve copies the first existing pane's scope and
            // toggles.
            if (_equityCurves.Count > 0 && string.IsNullOrEmpty(instance.PersistedCurve))
            {
                // A new pane copies scope and toggles from the present ones, so the two always agree.
                var first = _equityCurves.Values.First();
                pane.AccountOverride = first.AccountOverride;
                pane.ShowTotal = first.ShowTotal;
                pane.ShowPremarket = first.ShowPremarket;
            }
            // Runs after the defaults and the copy, so a persisted string overrides both.
            DecodeEquityCurve(instance.PersistedCurve, pane);
            // Registered by instance id, replacing any earlier pane with the same id.
            _equityCurves[instance.InstanceId] = pane;
            pane.Chart = new PnlCurveChart { ScopePickerEnabled = true };
            pane.Chart.LayoutInvalidated += () => UpdateEquityCurve(pane);
            pane.Chart.ScopeMenuRequested += anchor => ShowEquityCurveScopeMenu(pane, anchor);
            pane.Chart.AlertLevelPicked += level => EquityAlertPicked(pane, level);
            pane.Chart.HeadlineToggleEnabled = true; // the headline toggles the total
            // Flips the total series, saves it as the default for new panes, saves the layout, and
            // redraws this pane.
            pane.Chart.HeadlineToggleRequested += () =>
            {
                pane.ShowTotal = !pane.ShowTotal;
                settings.EquityCurveShowTotal = pane.ShowTotal; // new panes and restarts open this way
                settings.Save();
                SaveDockLayout();
                UpdateEquityCurve(pane); // instant feedback on this pane; the tick keeps it current
            };
            var root = new Grid();
            root.Children.Add(pane.Chart.Root);
            // A pane that becomes visible again redraws at once.
            root.IsVisibleChanged += (s, ev) => { if (root.IsVisible) UpdateEquityCurve(pane); };
            return root;
        }

        // Layout state beyond the dock: a pane's account scope plus which curve series it charts.
        private string EncodeEquityCurve(string instanceId)
        {
            // Format: account + "|" + total flag + premarket flag. Example: account "IRA" with
            // total on and premarket off gives "IRA|10". An unknown id gives "|00", meaning no
            // override and both series off.
            if (!_equityCurves.TryGetValue(instanceId, out var pane)) return "|00";
            return (pane.AccountOverride ?? "") + "|" + (pane.ShowTotal ? "1" : "0")
                + (pane.ShowPremarket ? "1" : "0");
        }

        private static void DecodeEquityCurve(string encoded, EquityCurvePane pane)
        {
            if (string.IsNullOrEmpty(encoded)) return;
            // Splitting at the last bar keeps account names that contain '|'. Example: "A|B|11"
            // gives account "A|B" and legs "11".
            var bar = encoded.LastIndexOf('|');
            if (bar < 0) return;
            var account = encoded.Substring(0, bar);
            var legs = encoded.Substring(bar + 1);
            pane.AccountOverride = string.IsNullOrEmpty(account) ? null : account;
            // With fewer than two flag characters, the account is still applied but the toggles
            // keep their earlier values.
            if (legs.Length < 2) return; // an older layout: the settings toggles stand
            pane.ShowTotal = legs[0] == '1';
            pane.ShowPremarket = legs[1] == '1';
        }
    }
}
