using System;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ModernTheme;
using CyleNia.TIProGUI.SymbolLinkingV2;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Shapes;
using FontStretch = System.Windows.FontStretch;
using FontStyle = System.Windows.FontStyle;
using FontFamily = System.Windows.Media.FontFamily;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using CyleNia.TIProGUI;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using ComboBox = System.Windows.Controls.ComboBox;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

    /// <summary>The BrokeragePlus view, hosted in <see cref="BrokeragePlusV2Window"/>.</summary>
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        internal void RefreshLinkChannelChoices()
        {
            if (linkChannelCombo == null)
                return;
            var current = (HostForm as BrokeragePlusV2Window)?.LinkChannel ?? SymbolLinkChannels.DefaultLinkChannel;
            var wanted = new List<string> { SymbolLinkChannels.DefaultLinkChannel };
            // "All" always comes first; the dock-window channel is offered only while the host is
            // docked, so the list's content depends on docking as well as on the channel table.
            wanted.AddRange(SymbolLinkChannels.Channels.Keys.Where(k =>
                k != SymbolLinkChannels.DefaultLinkChannel && (_hostDocked || k != SymbolLinkChannels.DockWindowChannel)));
            // The flag is raised before touching the selection so the SelectionChanged handler
            // doesn't write the programmatic choice back to the window; every exit path below
            // clears it again.
            _syncingSettingsControls = true;
            var items = linkChannelCombo.Items.OfType<ComboBoxItem>().ToList();
            // When the offered channels are unchanged, only the selection is refreshed, so an open
            // dropdown isn't torn down and rebuilt.
            if (items.Select(i => (string)i.Tag).SequenceEqual(wanted))
            {
                // If the current channel is no longer offered, nothing ends up selected.
                linkChannelCombo.SelectedItem = items.FirstOrDefault(i => (string)i.Tag == current);
                _syncingSettingsControls = false;
                return;
            }
            linkChannelCombo.Items.Clear();
            foreach (var channel in wanted)
            {
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                // A channel with no colour entry, such as the default one, gets no swatch, only
                // its label.
                if (SymbolLinkChannels.Channels.TryGetValue(channel, out var color))
                {
                    panel.Children.Add(new Border
                    {
                        Width = 10,
                        Height = 10,
                        CornerRadius = new CornerRadius(2),
                        Background = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B)),
                        Margin = new Thickness(0, 0, 8, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }
                panel.Children.Add(new TextBlock
                {
                    Text = channel == SymbolLinkChannels.DefaultLinkChannel ? "All" : channel,
                    VerticalAlignment = VerticalAlignment.Center
                });
                var item = new ComboBoxItem
                {
                    Content = panel,
                    Tag = channel,
                    ToolTip = channel == SymbolLinkChannels.DefaultLinkChannel
                        ? "Send to and receive from every linked window"
                        : "Only link with windows on the " + channel + " channel (and Link to All windows)"
                };
                linkChannelCombo.Items.Add(item);
                if (channel == current)
                    linkChannelCombo.SelectedItem = item;
            }
            _syncingSettingsControls = false;
        }

        private void LinkChannelCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes made while the list is being refilled or resynced.
            if (_syncingSettingsControls)
                return;
            if ((linkChannelCombo.SelectedItem as ComboBoxItem)?.Tag is string channel
                && HostForm is BrokeragePlusV2Window window)
            {
                window.SetLinkChannel(channel);
            }
        }

        private void ManageLinkChannels_Click(object sender, RoutedEventArgs e)
        {
            // Closes the settings popup first so it doesn't stay open over the groups window.
            configureToggle.IsChecked = false;
            if (HostForm == null)
                return;
            SymbolLinkingGroupsWindow.ShowOrClassic(OwnerWindow, OwnerWindow);
        }

        /// <summary>Pushes the chosen shading mode onto the tables' own banding.</summary>
        private void ApplyRowShading()
        {
            // Striped mode uses the alternate-row brush; plain mode sets the alternate rows to the
            // normal background, so banding disappears without turning alternation off.
            var resource = _rowShadingStriped ? "AltRowBrush" : "BgBrush";
            accountsGrid.SetResourceReference(DataGrid.AlternatingRowBackgroundProperty, resource);
            foreach (var pane in _extraPositionsPanes.Values)
                pane.Grid.SetResourceReference(DataGrid.AlternatingRowBackgroundProperty, resource);
        }

        /// <summary>Rebuilds the order cards from the shared order book, newest first, restricted to the
        /// chosen account and filters — redone from scratch so repeated rebuilds don't duplicate rows. The
        /// checkboxes the trader has ticked are kept across such a rebuild.</summary>
        private void RebuildOrders()
        {
            // Capture which orders are checked (keyed by OrderId) so the rebuild can restore them —
            // otherwise any incoming fill or cancel event would silently clear the trader's selection.
            var previouslySelected = new HashSet<string>(Orders
                .Where(o => o.IsSelected && !string.IsNullOrEmpty(o.Model?.OrderId))
                .Select(o => o.Model.OrderId));
            // Unhooks and detaches the old row models before clearing so discarded rows stop
            // raising count updates and release what they hold.
            foreach (var vm in Orders)
            {
                vm.PropertyChanged -= OrderRow_PropertyChanged;
                vm.Detach();
            }
            Orders.Clear();

            // Only live brokers' orders, newest first.
            IEnumerable<TradeOrder> orders = _robot.OrdersList.Where(o => BrokerIsLive(o.Account)).OrderByDescending(o => o.Created);
            // Filter by the chosen account, then the group, symbol, type and status filters, then the strategy.
            orders = ByChosenAccount(orders, ordersAccountCombo, o => o.Account);
            if (_ordersGroupFilter == OrdersGroupFilter.Working)
                orders = orders.Where(o => o.IsLive);
            else if (_ordersGroupFilter == OrdersGroupFilter.Completed)
                orders = orders.Where(o => !o.IsLive);
            if (!string.IsNullOrWhiteSpace(_ordersSymbolFilter))
                orders = orders.Where(o => o.Symbol != null && o.Symbol.IndexOf(_ordersSymbolFilter, StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrEmpty(_ordersTypeFilter))
                orders = orders.Where(o => TypeLabelFor(o.TradeType) == _ordersTypeFilter);
            if (!string.IsNullOrEmpty(_ordersStatusFilter))
                orders = orders.Where(o => FriendlyStatusFor(o.Status) == _ordersStatusFilter);
            var displayed = orders.ToList();
            // The strategy choices are gathered from the rows left after the other filters, and a
            // choice no longer present is dropped before it is applied.
            _ordersStrategyFilter = SyncStrategyFilter(ordersStrategyFilterCombo, displayed.Select(StrategyNameOf), _ordersStrategyFilter);
            if (!string.IsNullOrEmpty(_ordersStrategyFilter))
                displayed = displayed.Where(o => StrategyNameOf(o) == _ordersStrategyFilter).ToList();
            foreach (var o in displayed)
            {
                var vm = new OrderRowViewModel(o);
                // Orders without an id can't be matched across rebuilds, so they always come back
                // unchecked.
                if (!string.IsNullOrEmpty(o.OrderId) && previouslySelected.Contains(o.OrderId))
                    vm.IsSelected = true;
                vm.PropertyChanged += OrderRow_PropertyChanged;
                Orders.Add(vm);
            }
            // Recounted after restoring, because restored rows don't all stay visible under the
            // new filters.
            SelectedOrdersCount = Orders.Count(o => o.IsSelected);
            HasNoOrders = Orders.Count == 0;
            OrdersCountText = $"{Orders.Count} {(1 == Orders.Count ? "order" : "orders")} · Latest update first";
            // Any earlier cancel notice is cleared on every rebuild.
            OrdersNotice = "";
            UpdateOrdersLook();
        }

        /// <summary>A readable name for an order's type, for the Type filter.</summary>
        private static string TypeLabelFor(TradeType type)
        {
            if (type == TradeType.Market) return "Market";
            if (type == TradeType.Limit) return "Limit";
            if (type == TradeType.Stop) return "Stop";
            if (type == TradeType.StopLimit) return "Stop Limit";
            if (type == TradeType.TrailingStop) return "Trailing Stop";
            return "Unknown";
        }

        /// <summary>Folds an order's status into the five values the filter offers.</summary>
        private static string FriendlyStatusFor(TradeOrderStatus status)
        {
            switch (status)
            {
                case TradeOrderStatus.Filled: return "Filled";
                case TradeOrderStatus.PartiallyFilled: return "Partial";
                case TradeOrderStatus.Canceled:
                case TradeOrderStatus.PendingCancel: return "Canceled";
                case TradeOrderStatus.Rejected: return "Rejected";
                // Every status not listed, including unknown future ones, is shown and filtered as
                // Working.
                default: return "Working";
            }
        }

        /// <summary>A click switched the working/completed group radios.</summary>
        private void OrdersGroupFilter_Changed(object sender, RoutedEventArgs e)
        {
            if (_robot == null || !(sender is RadioButton radio))
                return;
            // The radio's Tag must be the exact name of an OrdersGroupFilter value, or Enum.Parse
            // throws.
            _ordersGroupFilter = (OrdersGroupFilter)Enum.Parse(typeof(OrdersGroupFilter), (string)radio.Tag);
            RebuildOrders();
        }

        /// <summary>Shows or hides the symbol and field filters.</summary>
        private void OrdersFiltersToggle_Click(object sender, RoutedEventArgs e)
        {
            ordersFiltersPanel.Visibility = ordersFiltersPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>A keystroke — re-filter the orders and keep the watermark right.</summary>
        private void OrdersSymbolFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            ordersSymbolFilterWatermark.Visibility = ordersSymbolFilterBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (_robot == null)
                return;
            // Trimmed so leading or trailing spaces don't stop a symbol from matching.
            _ordersSymbolFilter = ordersSymbolFilterBox.Text?.Trim() ?? "";
            RebuildOrders();
        }

        /// <summary>(Re)fills the Type dropdown with the order types, keeping the choice.</summary>
        private void PopulateOrdersTypeFilter()
        {
            var previous = ordersTypeFilterCombo.SelectedItem;
            ordersTypeFilterCombo.Items.Clear();
            ordersTypeFilterCombo.Items.Add("All types");
            foreach (var type in new[] { TradeType.Market, TradeType.Limit, TradeType.Stop, TradeType.StopLimit, TradeType.TrailingStop })
                ordersTypeFilterCombo.Items.Add(TypeLabelFor(type));
            // Keeps the earlier choice only if it's still offered, else returns to "All types";
            // clearing the items fires the selection handler, which may rebuild before this line.
            ordersTypeFilterCombo.SelectedItem = previous != null && ordersTypeFilterCombo.Items.Contains(previous) ? previous : "All types";
        }

        /// <summary>(Re)fills the Status dropdown with the five friendly values, keeping the choice.</summary>
        private void PopulateOrdersStatusFilter()
        {
            var previous = ordersStatusFilterCombo.SelectedItem;
            ordersStatusFilterCombo.Items.Clear();
            ordersStatusFilterCombo.Items.Add("All statuses");
            foreach (var status in new[] { "Working", "Partial", "Filled", "Canceled", "Rejected" })
                ordersStatusFilterCombo.Items.Add(status);
            ordersStatusFilterCombo.SelectedItem = previous != null && ordersStatusFilterCombo.Items.Contains(previous) ? previous : "All statuses";
        }

        private void OrdersTypeFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_robot == null)
                return;
            var choice = ordersTypeFilterCombo.SelectedItem as string;
            // The "All" entry and no selection both mean no filter.
            _ordersTypeFilter = choice == null || choice == "All types" ? null : choice;
            RebuildOrders();
        }

        private void OrdersStatusFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_robot == null)
                return;
            var choice = ordersStatusFilterCombo.SelectedItem as string;
            _ordersStatusFilter = choice == null || choice == "All statuses" ? null : choice;
            RebuildOrders();
        }

        private void OrderSelectCheck_Changed(object sender, RoutedEventArgs e)
        {
            SelectedOrdersCount = Orders.Count(o => o.IsSelected);
        }

        /// <summary>Recounts the checked orders when any one card's selection flag shifts — Shift-range
        /// select fans out across several rows in one go, so syncing from the click alone undercounts.</summary>
        private void OrderRow_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SelectedOrdersCount = Orders.Count(o => o.IsSelected);
        }

        /// <summary>Clicking a card anywhere but its checkbox toggles that card's checkbox, like toggling a
        /// row checkbox in a table. Shift+click checks every card between the last one clicked and this one.</summary>
        private void OrderCard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The card is bound to its OrderRowViewModel; clicking anywhere in it toggles that order's
            // check mark.
            if (!(((FrameworkElement)sender).DataContext is OrderRowViewModel row))
                return;
            if (!(e.OriginalSource is DependencyObject source))
                return;
            // A click on the checkbox, a button or a part tagged "NoSelect" isn't a toggle click — those
            // have their own behaviour.
            if (IsWithinOrderCardNoSelectZone(source))
                return;
            // Orders that can't be selected leave the click alone.
            if (!row.IsSelectable)
                return;
            SelectOrderRow(row);
            e.Handled = true;
        }

        /// <summary>Toggles the given row the way the other panes toggle a row, plus Shift-range support.</summary>
        private void SelectOrderRow(OrderRowViewModel row)
        {
            // A Shift range only checks rows and never unchecks them, and it keeps the old anchor,
            // so successive Shift-clicks all extend from the same card.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && _lastClickedOrder != null)
            {
                int anchor = Orders.IndexOf(_lastClickedOrder);
                int current = Orders.IndexOf(row);
                // Either card may have left the list in a rebuild, in which case the Shift-click
                // does nothing.
                if (anchor >= 0 && current >= 0)
                {
                    for (int i = Math.Min(anchor, current); i <= Math.Max(anchor, current); i++)
                    {
                        // Orders that can't be selected stay unchecked even inside a Shift range.
                        if (Orders[i].IsSelectable)
                            Orders[i].IsSelected = true;
                    }
                }
            }
            else
            {
                row.IsSelected = !row.IsSelected;
                _lastClickedOrder = row;
            }
            SelectedOrdersCount = Orders.Count(o => o.IsSelected);

            // Companion-panel following is keyed on the row's symbol either way.
            FollowCard("Orders", row.Symbol, () => FocusSymbol(row.Symbol, row.Model.Account));
        }

        /// <summary>True if a mouse press at this visual/logical element shouldn't toggle its card's
        /// order check mark — it's a checkbox, a button, a part tagged "NoSelect", or anything nested
        /// inside one of those.</summary>
        private static bool IsWithinOrderCardNoSelectZone(DependencyObject source)
        {
            while (source != null)
            {
                if (source is CheckBox)
                    return true;
                if (source is FrameworkElement fe && "NoSelect".Equals(fe.Tag as string))
                    return true;
                if (source is Button)
                    return true;
                // Walks the visual tree where possible and falls back to the logical tree for
                // elements such as text runs that aren't visuals.
                source = source is Visual || source is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(source)
                    : LogicalTreeHelper.GetParent(source);
            }
            return false;
        }

        private void CancelSelectedOrders_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null)
                return;
            var selected = Orders.Where(o => o.IsSelected).ToList();
            if (selected.Count == 0)
                return;
            // Sends one cancel per checked order without waiting for replies; the notice only
            // reports how many were sent.
            foreach (var row in selected)
                _robot.SendCancel(row.Model, TradeOrderSource.User);
            OrdersNotice = $"Canceling {selected.Count} order(s)...";
        }

        private void CancelSingleOrder_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null || !(((FrameworkElement)sender).DataContext is OrderRowViewModel row))
                return;
            // Only orders that can still be selected can be canceled.
            if (!row.IsSelectable)
            {
                OrdersNotice = $"Can't cancel {row.Symbol}: the order is {row.FriendlyStatus}";
                return;
            }
            _robot.SendCancel(row.Model, TradeOrderSource.User);
            OrdersNotice = $"Canceling {row.Symbol}...";
        }

        /// <summary>Expands or collapses a card's technical trail one level.</summary>
        private void OrderDetailToggle_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is OrderRowViewModel row)
                row.IsDetailExpanded = !row.IsDetailExpanded;
        }

        // ----- Executions -----

        /// <summary>Rebuilds the execution cards from the shared execution book, newest first, restricted to
        /// the chosen account and filters — redone from scratch each time.</summary>
        private void RebuildExecutions()
        {
            foreach (var vm in Executions)
                vm.Detach();
            Executions.Clear();
            // Same shared book, so limit it to the brokers this app is currently set to trade live with.
            IEnumerable<TradeExecution> executions = _robot.ExecutionsList.Where(x => BrokerIsLive(x.Account)).OrderByDescending(x => x.FillTime);
            // Chosen account first, then the filters.
            executions = ByChosenAccount(executions, executionsAccountCombo, x => x.Account);
            if (!string.IsNullOrWhiteSpace(_executionsSymbolFilter))
                executions = executions.Where(x => x.Symbol != null && x.Symbol.IndexOf(_executionsSymbolFilter, StringComparison.OrdinalIgnoreCase) >= 0);
            if (_executionsSideFilter.HasValue)
                executions = executions.Where(x => x.IsBuy == _executionsSideFilter.Value);
            var displayed = executions.ToList();
            // The Strategy dropdown gathers the strategies present and drops a selection that left the account.
            _executionsStrategyFilter = SyncStrategyFilter(executionsStrategyFilterCombo, displayed.Select(StrategyNameOf), _executionsStrategyFilter);
            if (!string.IsNullOrEmpty(_executionsStrategyFilter))
                displayed = displayed.Where(x => StrategyNameOf(x) == _executionsStrategyFilter).ToList();
            foreach (var x in displayed)
                Executions.Add(new ExecutionRowViewModel(x));
            HasNoExecutions = Executions.Count == 0;
            ExecutionsCountText = $"{Executions.Count} {(1 == Executions.Count ? "execution" : "executions")}";
        }

        /// <summary>A keystroke — re-filter the executions and keep the watermark right.</summary>
        private void ExecutionsSymbolFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            executionsSymbolFilterWatermark.Visibility = executionsSymbolFilterBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (_robot == null)
                return;
            _executionsSymbolFilter = executionsSymbolFilterBox.Text?.Trim() ?? "";
            RebuildExecutions();
        }

        /// <summary>(Re)fills the Side dropdown with Buy and Sell, keeping the choice.</summary>
        private void PopulateExecutionsSideFilter()
        {
            var previous = executionsSideFilterCombo.SelectedItem;
            executionsSideFilterCombo.Items.Clear();
            executionsSideFilterCombo.Items.Add("All sides");
            executionsSideFilterCombo.Items.Add("Buy");
            executionsSideFilterCombo.Items.Add("Sell");
            executionsSideFilterCombo.SelectedItem = (previous != null && executionsSideFilterCombo.Items.Contains(previous)) ? previous : "All sides";
        }

        private void ExecutionsSideFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_robot == null)
                return;
            var choice = executionsSideFilterCombo.SelectedItem as string;
            // Null means both sides; Buy maps to true, Sell to false, matching IsBuy.
            _executionsSideFilter = choice == "Buy" ? true : (choice == "Sell" ? (bool?)false : null);
            RebuildExecutions();
        }

        /// <summary>Expands or collapses an execution card's technical trail one level.</summary>
        private void ExecutionDetailToggle_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ExecutionRowViewModel row)
                row.IsDetailExpanded = !row.IsDetailExpanded;
        }

        /// <summary>True when no executions are on screen at all.</summary>
        public bool HasNoExecutions
        {
            get { return _hasNoExecutions; }
            private set
            {
                if (_hasNoExecutions == value)
                    return;
                _hasNoExecutions = value;
                OnPropertyChanged(nameof(HasNoExecutions));
            }
        }

        /// <summary>The number of executions on screen, as shown over the cards.</summary>
        public string ExecutionsCountText
        {
            get { return _executionsCountText; }
            private set
            {
                if (_executionsCountText == value)
                    return;
                _executionsCountText = value;
                OnPropertyChanged(nameof(ExecutionsCountText));
            }
        }

        /// <summary>Rebuilds the message cards from the shared message log, newest first, capped at
        /// <see cref="MessagesShown"/>.</summary>
        private void RebuildMessages()
        {
            Messages.Clear();
            // Only the newest MessagesShown messages are kept; older ones never show.
            foreach (var message in _robot.MessagesList.OrderByDescending(m => m.TimeStamp).Take(MessagesShown))
                Messages.Add(message);
        }

        // ----- Persistence -----

        /// <summary>The saved zone of the rapid panel, Bottom when none or an unknown one was saved.</summary>
        private static DockZone LoadedRapidZone()
        {
            DockZone zone;
            // Both an unreadable saved value and the absence of one fall back to Bottom.
            if (!Enum.TryParse(BrokeragePlusV2Settings.Instance.RapidZone, out zone))
                return DockZone.Bottom;
            return zone;
        }

        private static void SaveRapidZone(DockZone zone)
        {
            BrokeragePlusV2Settings.Instance.RapidZone = zone.ToString();
            BrokeragePlusV2Settings.Instance.Save();
        }

        /// <summary>Encodes an account choice: "*" for all accounts, "!" for none, else the names joined by '|'.</summary>
        private static string EncodeAccounts(HashSet<string> selected)
        {
            // Null and the empty set mean opposite things, all accounts versus none, so they get
            // distinct markers instead of both becoming an empty string.
            if (selected == null)
                return "*";
            if (selected.Count == 0)
                return "!";
            return string.Join("|", selected);
        }

        /// <summary>Decodes what <see cref="EncodeAccounts"/> wrote; null means all accounts.</summary>
        private static HashSet<string> DecodeAccounts(string encoded)
        {
            // An empty or missing saved value reads back as all accounts.
            if (string.IsNullOrEmpty(encoded) || encoded == "*")
                return null;
            if (encoded == "!")
                return new HashSet<string>();
            // An account name containing '|' would split into several names, since the separator
            // isn't escaped.
            return new HashSet<string>(encoded.Split(new[] { '|' }));
        }

        /// <summary>Encodes a positions pane's status mode, type switches, rapid visibility, view and
        /// today-bars switch as one short string of digits.</summary>
        private static string EncodeType(ExtraPositionsPane pane)
        {
            // Each part is one character, so this only round-trips while the status mode and view
            // enum values stay in 0–9; a two-digit value would shift every later position and fail
            // the length check on decode.
            return ((int)pane.StatusMode).ToString()
                + (pane.TypeShowLong ? "1" : "0")
                + (pane.TypeShowShort ? "1" : "0")
                + (pane.RapidVisible ? "1" : "0")
                + ((int)pane.View).ToString()
                + (pane.BarsShowToday ? "1" : "0");
        }

        /// <summary>Decodes what <see cref="EncodeType"/> wrote onto the pane; shorter older values keep
        /// the defaults for the parts they lack, and an unreadable value resets the pane.</summary>
        private static void DecodeType(string encoded, ExtraPositionsPane pane)
        {
            int mode;
            // A readable value is 3 to 6 digits long with a defined status mode first; anything
            // else resets every part of the pane rather than decoding it piecemeal.
            if (string.IsNullOrEmpty(encoded) || encoded.Length < 3 || encoded.Length > 6
                || !int.TryParse(encoded[0].ToString(), out mode) || !Enum.IsDefined(typeof(PositionsStatusMode), mode))
            {
                pane.StatusMode = PositionsStatusMode.Open;
                pane.AutoStatusPending = true;
                pane.TypeShowLong = true;
                pane.TypeShowShort = true;
                pane.RapidVisible = true;
                pane.View = PositionsView.Table;
                pane.BarsShowToday = false;
                return;
            }
            pane.StatusMode = (PositionsStatusMode)mode;
            // Only the Open mode is marked for automatic status, whether it was read or reset.
            pane.AutoStatusPending = pane.StatusMode == PositionsStatusMode.Open;
            pane.TypeShowLong = encoded[1] == '1';
            pane.TypeShowShort = encoded[2] == '1';
            // A 3-character value carries no rapid flag, so the rapid panel stays visible for it.
            pane.RapidVisible = encoded.Length < 4 || encoded[3] == '1';
            int view;
            // A missing or undefined view digit falls back to the enum's default view, while the
            // reset branch above always picks Table.
            pane.View = encoded.Length > 4 && int.TryParse(encoded[4].ToString(), out view) && Enum.IsDefined(typeof(PositionsView), view)
                ? (PositionsView)view
                : default(PositionsView);
            // Only a 6-character value can switch today-bars on; shorter ones leave it off.
            pane.BarsShowToday = encoded.Length > 5 && encoded[5] == '1';
        }

        // ----- Theme -----

        /// <summary>Writes the current palette and the accent brushes into the given resources.</summary>
        private void ApplyThemeResources(ResourceDictionary target)
        {
            ThemePalette.Current.ApplyTo(target);
            var accent = _accentColor;
            bool light = ThemePalette.Current.IsLight;
            target["AccentBrush"] = FreezeBrush(accent);
            target["AccentBrushBorder"] = FreezeBrush(Color.FromArgb(140, accent.R, accent.G, accent.B));
            target["AccentBrushOverlay"] = FreezeBrush(Color.FromArgb(85, accent.R, accent.G, accent.B));
            // The soft accent's alpha differs between light and dark palettes so the tint stays
            // visible on either background.
            target["AccentBrushSoft"] = FreezeBrush(Color.FromArgb(light ? (byte)31 : (byte)MaxStraysReported, accent.R, accent.G, accent.B));
            target["AccentBrushSelect"] = FreezeBrush(Color.FromArgb(light ? (byte)82 : (byte)74, accent.R, accent.G, accent.B));
            target["AccentFgBrush"] = FreezeBrush(ModernPalette.InkOn(accent));
            // Records what the view's own resources were built from, so ApplyThemeEverywhere can
            // skip rewriting them when nothing changed.
            if (target == Resources)
            {
                _resourcesPalette = ThemePalette.Current;
                _resourcesAccent = accent;
                _resourcesPill = ThemePalette.PillState;
            }
        }

        /// <summary>Reads a saved accent stored as one ARGB number.</summary>
        private static bool TryParseAccent(string saved, out Color color)
        {
            color = default(Color);
            uint argb;
            // Anything that isn't a plain unsigned decimal, including an empty or missing value,
            // fails here and leaves the colour at its default.
            if (!uint.TryParse(saved, out argb))
                return false;
            // The saved number packs alpha in the top byte, then red, green and blue; each shift
            // and byte cast keeps the low 8 bits, so 0xFF336699 gives A=255, R=0x33, G=0x66,
            // B=0x99.
            color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            return true;
        }

        /// <summary>Brings every themed part of the view up to the current palette and accent.</summary>
        private void ApplyThemeEverywhere()
        {
            // Rewrites the view's resources only when the palette, accent or pill state differs
            // from what they were last built with.
            if (_resourcesPalette != ThemePalette.Current || _resourcesAccent != _accentColor || _resourcesPill != ThemePalette.PillState)
                ApplyThemeResources(Resources);
            _fillActionsFloating?.RefreshTheme();
            ApplyMomentumTheme();
            ApplyTicketStatusLook();
            ApplyTitleBar();
            BrokeragePlusV2PanelWindow.RetintCaptions();
        }

        /// <summary>Colours the host form's title bar, waiting for its handle when it has none yet.</summary>
        private void ApplyTitleBar()
        {
            var host = HostForm;
            if (host == null)
                return;
            // Moves the handle-created hook to a new host form so a recreated or replaced form
            // still gets coloured, and the old form is unhooked.
            if (_titleBarHost != host)
            {
                if (_titleBarHost != null)
                    _titleBarHost.HandleCreated -= TitleBarHandleCreated;
                _titleBarHost = host;
                host.HandleCreated += TitleBarHandleCreated;
            }
            // Without a handle the title bar can't be coloured yet; the hook above calls this
            // again once the handle exists.
            if (!host.IsHandleCreated)
                return;
            var palette = ThemePalette.Current;
            if (palette == null)
                return;
            ModernTitleBar.Apply(host, !palette.IsLight, Ver2Caption.For(palette), Ver2Caption.TextFor(palette), Ver2Caption.BorderFor(palette));
        }

        private void TitleBarHandleCreated(object sender, EventArgs e)
        {
            ApplyTitleBar();
        }

        private void SetAccentColor(Color c)
        {
            _accentColor = c;
            ApplyThemeEverywhere();
            UpdateSwatchSelection();
        }
    }
}
