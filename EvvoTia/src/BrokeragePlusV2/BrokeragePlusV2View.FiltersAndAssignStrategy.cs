using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.BrokeragePlusV2
{
	public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
	{
		#region 4.0.0.5 --- Orders tab filters
		// The account picker: one button that says what it points at, and what is in it.
		private void OrdersAccountChip_Click(object sender, RoutedEventArgs e)
		{
			// StaysOpen false closes the popup on any click outside it, so the menu needs no
			// explicit dismissal.
			var popup = new Popup
			{
				PlacementTarget = ordersAccountChip,
				Placement = PlacementMode.Bottom,
				VerticalOffset = 4,
				StaysOpen = false,
				AllowsTransparency = true
			};

			var list = new StackPanel();
			var current = ordersAccountCombo.SelectedItem as string;

			// Anonymised for video shows the name the user asked for; the account itself is still
			// chosen by what was picked, not by whatever happens to be visible.
			var followAccounts = FollowedAccounts();
			var followTitle = OrdersHeaderText.AccountLabel(FollowPositionsLabel, followAccounts, AllAccountsLabel, FollowPositionsLabel);
			// The visible title goes through ShownName, but the value stored is the follow label,
			// so anonymising never changes which account is chosen.
			AddAccountMenuItem(list, $"Same as Positions  ·  {Privacy.ShownName(followTitle)}", "Whatever the Positions tab in front is showing - it follows you between tabs", FollowPositionsLabel, current, popup);
			AddAccountMenuItem(list, "All accounts", "Every connected account's orders", AllAccountsLabel, current, popup);

			// The two synthetic entries and blanks are removed so they are not listed a second
			// time as accounts.
			var accounts = ordersAccountCombo.Items.Cast<object>()
				.Select(i => i as string)
				.Where(n => !string.IsNullOrEmpty(n) && n != AllAccountsLabel && n != FollowPositionsLabel)
				.ToList();
			// Separator above the real accounts, so the two synthetic rows read as modes rather
			// than accounts that happen to start with "Same as".
			if (accounts.Count > 0)
				list.Children.Add(new Separator());
			foreach (var name in accounts)
				AddAccountMenuItem(list, Privacy.ShownName(name), null, name, current, popup);

			var border = new Border
			{
				BorderThickness = new Thickness(1),
				CornerRadius = new CornerRadius(6),
				Padding = new Thickness(4),
				MinWidth = 200,
				Child = list
			};
			border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
			border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
			popup.Child = border;
			popup.IsOpen = true;
		}

		private void SyncOrdersFilterUi()
		{
			// Nothing to sync until the filter widgets exist.
			if (ordersAccountChipText == null)
				return;

			var shown = Privacy.ShownName(OrdersHeaderText.AccountLabel(
				ordersAccountCombo.SelectedItem as string, FollowedAccounts(), AllAccountsLabel, FollowPositionsLabel));
			ordersAccountChipText.Text = shown;

			// The chart is rebuilt per account, so losing the old history is the point: an account
			// switch must not leave the previous account's orders underneath the new account's.
			// Only when the scope actually moved - SourceLabel is set on every filter pass, and on
			// Follow Positions a tab switch does not move it, so clearing unconditionally wiped
			// the history every time orders re-arrived on a different tab.
			if (_ordersMatrix != null)
			{
				// SourceLabel is refreshed on every pass, but the history is cleared only when the
				// title differs from the last scope that cleared it.
				var newScope = OrdersHeaderText.MatrixTitle(shown);
				_ordersMatrix.SourceLabel = newScope;
				// The scope only counts as moved once the combo has a selection, so the first pass
				// with nothing selected does not record a scope or clear the history.
				if (ordersAccountCombo.SelectedItem != null && _ordersScopeShown != newScope)
				{
					_ordersScopeShown = newScope;
					_ordersMatrix.ClearHistory();
				}
			}

			// The dropdowns remain the source of truth; chips are a view onto them.
			SyncChips(ordersTypeChips, ordersTypeFilterCombo, "OrdersTypeChip");
			SyncChips(ordersStatusChips, ordersStatusFilterCombo, "OrdersStatusChip");
			SyncChips(ordersStrategyChips, ordersStrategyFilterCombo, "OrdersStrategyChip");
			// The whole second line appears only when there is a strategy to filter by.
			ordersStrategyChipsRow.Visibility = ordersStrategyFilterCombo.Visibility;

			SyncActiveChips();
		}

		// Rebuilds a chip row only when its combo's items have changed - status and Type
		// columns are text, so their distinct values are only known once orders arrive.
		// Presses just move the combo; the combo's own handler does the filtering.
		private void SyncChips(WrapPanel panel, ComboBox combo, string group)
		{
			var items = combo.Items.Cast<object>().Select(i => i as string).ToList();
			var existing = panel.Children.OfType<RadioButton>().Select(b => b.Tag as string).ToList();
			// Rebuilding is skipped when the combo holds the same values in the same order as the
			// chips' Tags, so existing buttons keep their state and handlers.
			if (!items.SequenceEqual(existing))
			{
				panel.Children.Clear();
				foreach (var value in items)
				{
					var chip = new RadioButton
					{
						Tag = value,
						Content = OrdersHeaderText.ChipText(value),
						GroupName = group,
						Style = (Style)FindResource("FilterChip")
					};
					// The chip captures its own value and combo, so the press selects exactly the
					// item it was built for even after the row is rebuilt.
					chip.Checked += (s, e) => { if (!_syncingChips) combo.SelectedItem = value; };
					panel.Children.Add(chip);
				}
			}
			// The flag stops the Checked handlers from writing back into the combo while IsChecked
			// is set here; without it, setting the state would re-select the combo and re-run its
			// filtering on every sync pass.
			_syncingChips = true;
			try
			{
				foreach (var chip in panel.Children.OfType<RadioButton>())
					chip.IsChecked = Equals(chip.Tag, combo.SelectedItem);
			}
			finally
			{
				_syncingChips = false;
			}
		}

		private void SyncActiveChips()
		{
			// Only when the set changes - re-added on every pass, the buttons would never take
			// an animation and could never be clicked between filter passes.
			var chips = OrdersHeaderText.ActiveFilters(_ordersSymbolFilter, _ordersTypeFilter, _ordersStatusFilter, _ordersStrategyFilter);
			var shown = string.Join("\n", chips.Select(c => c.Key + "=" + c.Label));
			// The joined key=label text is the identity of the chip set; the same filters in the
			// same order produce the same string, so the row is left untouched and its buttons
			// stay clickable.
			if (shown == _activeChipsShown)
				return;
			_activeChipsShown = shown;

			ordersActiveChips.Children.Clear();
			foreach (var chip in chips)
				ordersActiveChips.Children.Add(ActiveChip(chip));
			// The active-chip row collapses when no filter is set.
			ordersActiveChips.Visibility = chips.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		private FrameworkElement ActiveChip(OrdersFilterChip chip)
		{
			var label = new TextBlock
			{
				Text = chip.Label,
				FontSize = NumberNeeds,
				VerticalAlignment = VerticalAlignment.Center
			};
			label.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");

			var close = new Button
			{
				Cursor = Cursors.Hand,
				ToolTip = "Clear this filter",
				Margin = new Thickness(6, 0, 0, 0),
				Focusable = false
			};
			close.Template = (ControlTemplate)XamlReader.Parse(
				"<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>" +
				"<Border Background='Transparent' Padding='2'><Path Data='M0,0 L7,7 M7,0 L0,7' StrokeThickness='1.4' Stroke='{DynamicResource TextMutedBrush}' /></Border>" +
				"</ControlTemplate>");
			close.Click += (s, e) => ClearOrdersFilter(chip.Key);

			var content = new StackPanel { Orientation = Orientation.Horizontal };
			content.Children.Add(label);
			content.Children.Add(close);

			var border = new Border
			{
				CornerRadius = new CornerRadius(NumberNeeds),
				BorderThickness = new Thickness(1),
				Padding = new Thickness(9, 2, 6, 2),
				Margin = new Thickness(0, 0, 5, 5),
				Child = content
			};
			border.SetResourceReference(Border.BackgroundProperty, "TabActiveBrush");
			border.SetResourceReference(Border.BorderBrushProperty, "AccentBrush");
			return border;
		}

		private void ClearOrdersFilter(string key)
		{
			// Unknown keys are ignored; the combo and text-box handlers do the actual refiltering.
			switch (key)
			{
				case "symbol": ordersSymbolFilterBox.Text = ""; break;
				case "type": ordersTypeFilterCombo.SelectedItem = "All types"; break;
				case "status": ordersStatusFilterCombo.SelectedItem = "All statuses"; break;
				case "strategy": ordersStrategyFilterCombo.SelectedItem = AllStrategiesLabel; break;
			}
		}
		#endregion

		#region 4.0.0.3 --- Strategy filters on Orders and Executions
		// Repopulates a strategy filter from the names actually present. A blank name is no
		// choice. A strategy still being filtered on is kept in the list even when no row
		// carries it any more, so the filter stays reachable.
		private string SyncStrategyFilter(ComboBox combo, IEnumerable<string> names, string current)
		{
			if (combo == null) return current;
			var distinct = names.Where(name => !string.IsNullOrWhiteSpace(name)).Distinct().OrderBy(name => name).ToList();
			bool wasFiltering = !string.IsNullOrEmpty(current);
			// With no names and no active filter the control is hidden; an active filter keeps it
			// visible even when nothing carries a strategy any more.
			if (distinct.Count == 0 && !wasFiltering)
			{
				// No row has a strategy - the control has nothing to say.
				combo.Visibility = Visibility.Collapsed;
				// Hidden means no filter, so an empty string is returned in place of the previous
				// value.
				return "";
			}
			combo.Visibility = Visibility.Visible;
			// A strategy still filtered on but carried by no row is put first so the combo can
			// still show it as selected.
			if (wasFiltering && !distinct.Contains(current))
				distinct.Insert(0, current);

			var items = new List<string> { AllStrategiesLabel };
			items.AddRange(distinct);
			// Items already matching means no refill is needed, so the selection is set without
			// the sync flag and may still fire the handler if it actually changes.
			if (combo.Items.Count == items.Count && Enumerable.SequenceEqual(combo.Items.Cast<object>().Select(item => item as string), items))
			{
				combo.SelectedItem = wasFiltering ? current : AllStrategiesLabel;
				return current;
			}
			// Clearing and refilling the combo raises SelectionChanged; the flag keeps those
			// handlers from treating the refill as a user pick and rebuilding the grids.
			_syncingStrategyFilters = true;
			try
			{
				combo.Items.Clear();
				foreach (var item in items) combo.Items.Add(item);
				combo.SelectedItem = wasFiltering ? current : AllStrategiesLabel;
			}
			finally
			{
				_syncingStrategyFilters = false;
			}
			return current;
		}

		private void OrdersStrategyFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_syncingStrategyFilters || _robot == null) return;
			var picked = ordersStrategyFilterCombo.SelectedItem as string;
			// The "all" entry and no selection both map to an empty filter string, which is how
			// the rest of the view reads "not filtering".
			_ordersStrategyFilter = picked == null || picked == AllStrategiesLabel ? "" : picked;
			RebuildOrders();
		}

		private void ExecutionsStrategyFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_syncingStrategyFilters || _robot == null) return;
			var picked = executionsStrategyFilterCombo.SelectedItem as string;
			_executionsStrategyFilter = picked == null || picked == AllStrategiesLabel ? "" : picked;
			RebuildExecutions();
		}

		// A name missing from an order or a fill is the position's, read by symbol and account.
		private string StrategyNameOf(TradeOrder order)
		{
			if (order == null) return "";
			var name = order.TradingStrategy?.Name;
			return string.IsNullOrWhiteSpace(name) ? PositionStrategyName(order.Symbol, order.Account?.Name) : name;
		}

		private string StrategyNameOf(TradeExecution execution)
		{
			if (execution == null) return "";
			var name = execution.StrategyName;
			return string.IsNullOrWhiteSpace(name) ? PositionStrategyName(execution.Symbol, execution.Account?.Name) : name;
		}

		// The strategy a symbol is filed under by its open position, for rows that were never
		// given one. Matched on account too, because the same symbol can be held (and traded)
		// at several brokerages.
		private string PositionStrategyName(string symbol, string account)
		{
			if (string.IsNullOrEmpty(symbol) || _robot == null) return "";
			// The list is copied first so the loop does not enumerate the robot's live collection
			// while it might change.
			foreach (var position in _robot.PositionsList.ToList())
			{
				if (position.Symbol != symbol) continue;
				// A missing account on either side matches any account, so a row without one takes
				// the first position with that symbol that has a group.
				if (account != null && position.Account != null && position.Account.Name != account) continue;
				var shown = PositionLabels.GroupOf(position);
				if (!string.IsNullOrWhiteSpace(shown)) return shown;
			}
			return "";
		}
		#endregion

		#region 4.0.1.1 --- assigning a strategy from the Positions grid
		// Wires the right-click menu onto a Positions DataGrid. The menu is rebuilt on each
		// right-click from the live StrategyStore list, so strategies created or deleted after
		// the grid was built show up without a restart.
		private void AttachAssignStrategyMenu(DataGrid grid, ExtraPositionsPane runtime)
		{
			// Right-click does not select the row that was right-clicked - the ContextMenu is
			// built from whatever is selected. So pick the row under the pointer on right-down,
			// and only when it is not already inside the selection: right-clicking inside a
			// multi-selection keeps the whole selection.
			grid.PreviewMouseRightButtonDown += (s, e) =>
			{
				var row = PositionRowUnder(e.OriginalSource as DependencyObject);
				// Right-clicking a row already in the selection leaves a multi-selection intact; a
				// row outside it replaces the selection.
				if (row != null && !grid.SelectedItems.Contains(row))
					grid.SelectedItem = row;
				var picked = grid.SelectedItems.OfType<PositionRowViewModel>().ToList();
				// The menu is rebuilt on each right-down so it reflects the current selection and
				// strategy list; with no position rows it is null.
				grid.ContextMenu = picked.Count == 0 ? null : BuildAssignStrategyMenu(picked, runtime);
			};
			// With nothing selected there is no menu; suppress any other one by hand.
			grid.ContextMenuOpening += (s, e) =>
			{
				// Handled here stops any other context menu from opening when no position is
				// selected.
				if (grid.ContextMenu == null)
					e.Handled = true;
			};
		}

		private static PositionRowViewModel PositionRowUnder(DependencyObject source)
		{
			// Walks up the visual tree from the clicked element; a click outside any row returns
			// null.
			while (source != null && !(source is DataGridRow))
				source = VisualTreeHelper.GetParent(source);
			return (source as DataGridRow)?.Item as PositionRowViewModel;
		}

		private ContextMenu BuildAssignStrategyMenu(List<PositionRowViewModel> rows, ExtraPositionsPane runtime)
		{
			var menu = new ContextMenu();
			menu.SetResourceReference(BackgroundProperty, "ChromeBrush");
			menu.SetResourceReference(ForegroundProperty, "TextBrush");

			var subject = rows.Count == 1 ? rows[0].Symbol : rows.Count + " positions";
			var labelRoot = new MenuItem { Header = "Label " + subject };
			menu.Items.Add(labelRoot);

			var symbols = rows.Select(row => row.Symbol).Where(sym => !string.IsNullOrWhiteSpace(sym)).Distinct().ToList();
			foreach (var label in PositionLabels.All())
			{
				var chosenLabel = label;
				var labelItem = new MenuItem
				{
					Header = label,
					IsCheckable = true,
					// Checked only when every selected symbol already carries this label, so a
					// mixed selection reads as unchecked rather than as one of its members.
					IsChecked = symbols.Count > 0 && symbols.All(sym => PositionLabels.For(sym) == chosenLabel)
				};
				labelItem.Click += (s, e) => AssignLabel(rows, symbols, chosenLabel, runtime);
				labelRoot.Items.Add(labelItem);
			}
			if (labelRoot.Items.Count > 0)
				labelRoot.Items.Add(new Separator());
			var newLabel = new MenuItem { Header = "New label…" };
			newLabel.Click += (s, e) => AskForLabel(rows, symbols, runtime);
			labelRoot.Items.Add(newLabel);
			// Only offered when something would actually change - clearing a label nothing
			// carries is a menu item that does nothing with an "OK" feel to it.
			if (symbols.Any(sym => PositionLabels.For(sym).Length > 0))
			{
				var clearLabel = new MenuItem { Header = "Clear label" };
				clearLabel.Click += (s, e) => AssignLabel(rows, symbols, null, runtime);
				labelRoot.Items.Add(clearLabel);
			}

			var root = new MenuItem { Header = "Assign strategy to " + subject };
			menu.Items.Add(root);

			var strategies = Store?.Strategies?.ToList() ?? new List<TradingStrategy>();
			if (strategies.Count == 0)
			{
				root.Items.Add(new MenuItem { Header = "No strategies defined", IsEnabled = false });
			}
			else
			{
				foreach (var strategy in strategies)
				{
					var chosen = strategy;
					var item = new MenuItem
					{
						Header = strategy.Name,
						IsCheckable = true,
						// Checked only when every selected row already shows this strategy, so a
						// mixed selection reads as unchecked rather than as one of its members.
						IsChecked = rows.All(row => ReferenceEquals(row.Model.Strategy, chosen))
					};
					item.Click += (s, e) => AssignStrategy(rows, chosen, runtime);
					root.Items.Add(item);
				}
			}

			// Clear strategy appears only when at least one selected row has a strategy to remove.
			if (rows.Any(row => row.Model.Strategy != null))
			{
				menu.Items.Add(new Separator());
				var clear = new MenuItem { Header = "Clear strategy" };
				clear.Click += (s, e) => AssignStrategy(rows, null, runtime);
				menu.Items.Add(clear);
			}

			return menu;
		}

		// 4.0.0.2 --- a label is written onto the symbol, not remembered per grid row. Every
		// pane that could be showing one of these rows is refreshed, because the group string
		// lives on the row.
		private void AssignLabel(List<PositionRowViewModel> rows, List<string> symbols, string label, ExtraPositionsPane runtime)
		{
			foreach (var symbol in symbols)
				PositionLabels.Set(symbol, label);
			// Labels live on the symbol, so every pane is refreshed, not just the one clicked in;
			// rows in other panes with the same symbol show the new label too.
			foreach (var pane in _extraPositionsPanes.Values)
			{
				foreach (var row in pane.Positions.Concat(pane.ClosedPositions))
					if (symbols.Contains(row.Symbol))
						row.RaiseAll();
				RefreshStrategyNames(pane);
				UpdateExtraStrategyVisibility(pane);
				UpdatePositionsLook(pane);
			}
			RebuildOrders();
			RebuildExecutions();
			UpdateEquityCurves();
		}

		private void AskForLabel(List<PositionRowViewModel> rows, List<string> symbols, ExtraPositionsPane runtime)
		{
			// The prompt starts from the first non-empty label among the symbols, or empty when
			// none has one.
			var current = symbols.Select(PositionLabels.For).FirstOrDefault(l => l.Length > 0) ?? "";
			var name = PromptForText("Label", "A name to group these positions under. It goes on the symbol, so it stays with " + (symbols.Count == 1 ? symbols[0] : "each of them") + " when the position closes and when you take it again.", current);
			// A blank or cancelled answer changes nothing; clearing is done through Clear label
			// instead.
			if (string.IsNullOrWhiteSpace(name))
				return;
			AssignLabel(rows, symbols, name.Trim(), runtime);
		}

		// Writes one strategy across every selected row, then refreshes the Orders/Executions
		// filters and the pane this click could have changed.
		private void AssignStrategy(List<PositionRowViewModel> rows, TradingStrategy strategy, ExtraPositionsPane runtime)
		{
			foreach (var row in rows)
			{
				// Rows without a model are skipped rather than failing the whole assignment.
				if (row?.Model == null) continue;
				row.Model.Strategy = strategy;
				row.RaiseAll();
			}
			RebuildOrders();
			RebuildExecutions();
			RefreshStrategyNames(runtime);
			UpdateExtraStrategyVisibility(runtime);
			UpdatePositionsLook(runtime);
		}

		// Gathers the group names shown on a pane's open and closed rows.
		private static void RefreshStrategyNames(ExtraPositionsPane runtime)
		{
			if (runtime == null) return;
			runtime.StrategyNames.Clear();
			runtime.StrategyNames.AddRange(runtime.Positions.Concat(runtime.ClosedPositions)
				.Select(row => row.GroupName)
				.Where(name => !string.IsNullOrWhiteSpace(name))
				.Distinct().OrderBy(name => name));
		}
		#endregion

		#region 4.0.1.1 --- position management from the Positions tab
		// The open positions selected in the pane's grid.
		private List<Position> SelectedPositionsIn(ExtraPositionsPane runtime)
		{
			return runtime?.Grid == null ? new List<Position>() :
				runtime.Grid.SelectedItems.OfType<PositionRowViewModel>().Select(r => r.Model).Where(p => p != null && decimal.Zero != p.Shares).ToList();
		}

		private List<Position> TrailedInPane(ExtraPositionsPane runtime)
		{
			if (_robot == null) return new List<Position>();
			var scope = AccountsForPane(runtime);
			// A null scope means all accounts; a position without an account matches only a scope
			// holding the empty name.
			return _robot.TrailedPositions().Where(p => scope == null || scope.Contains(p.Account?.Name ?? "")).ToList();
		}

		// The Positions pane active in a pane group, or null when that group shows something else.
		private ExtraPositionsPane PositionsPaneOf(PaneGroup group)
		{
			var id = group?.Active?.Kind == PaneKind.Positions ? group.Active.InstanceId : null;
			return id != null && _extraPositionsPanes.TryGetValue(id, out var pane) ? pane : null;
		}

		// Positions that need a stop - nothing already working against them. Nothing selected
		// in the grid means every open position in the pane's accounts.
		private List<Position> UnprotectedPositions(ExtraPositionsPane runtime)
		{
			if (_robot == null) return new List<Position>();
			var positions = SelectedPositionsIn(runtime);
			// An empty selection widens the action to every open position in the pane's accounts.
			if (positions.Count == 0)
			{
				var scope = AccountsForPane(runtime);
				positions = _robot.PositionsList.ToList().Where(p => p != null && decimal.Zero != p.Shares && (scope == null || scope.Contains(p.Account?.Name ?? ""))).ToList();
			}
			// A position with any working stop is left out, so the action never stacks a second
			// stop on it.
			return positions.Where(p => _robot.WorkingStops(p).Count == 0).ToList();
		}

		// Which accounts the action applies to. Null means "all of them" rather than an empty
		// set, because an empty set is how "nothing matches" and that must not be mistaken for
		// "do everything everywhere".
		private HashSet<string> AccountsForPane(ExtraPositionsPane runtime)
		{
			return EffectiveAccounts(runtime);
		}

		// The price a Money Machine stop starts at. A smart stop price found for the symbol
		// wins when it computes a valid stop; otherwise the percentage buffer applies.
		private decimal? MoneyMachineStopFor(Position position, MoneyMachineSettingsClass settings,
			Dictionary<string, double> smartStopDollars)
		{
			if (position == null || settings == null || decimal.Zero == position.Shares) return null;
			var isLong = position.Shares > decimal.Zero;
			var average = position.AverageCost;
			// Falls back to the last price when there is no average cost; with neither positive
			// there is no stop.
			if (average <= decimal.Zero) average = position.Last;
			if (average <= decimal.Zero) return null;
			if (!string.IsNullOrWhiteSpace(settings.CustomStopFilterCode) && smartStopDollars != null)
			{
				// The smart stop is used only when the custom filter is set and a positive dollar
				// amount exists for this symbol; otherwise the percentage buffer decides.
				if (smartStopDollars.TryGetValue(position.Symbol ?? "", out var freeDollars) && freeDollars > 0)
				{
					var smart = SmartStopLookup.StopPriceFor(isLong, average, freeDollars);
					if (smart != null) return smart;
				}
			}
			var buffer = settings.ForcedPriceDropBufferPercent;
			// A zero or negative buffer yields no stop rather than a stop at the average price.
			if (buffer <= decimal.Zero) return null;
			// For example, an average of 50 with a 4 percent buffer gives 48 for a long and 52 for
			// a short.
			var price = isLong ? average * (decimal.One - buffer / 100m) : average * (decimal.One + buffer / 100m);
			return price > decimal.Zero ? price : (decimal?)null;
		}

		private void ManageByMoneyMachine(ExtraPositionsPane runtime)
		{
			var positions = UnprotectedPositions(runtime);
			if (positions.Count == 0) return;
			// Nothing is placed when no settings are available.
			var settings = Ver2MoneyMachineSettingsOrDefaults;
			if (settings == null) return;
			// With a custom filter, the stops are placed only in the Fetch callback once dollars
			// arrive, so this method returns without placing anything itself.
			if (!string.IsNullOrWhiteSpace(settings.CustomStopFilterCode))
			{
				SmartStopLookup.Fetch(Dispatcher, positions.Select(p => p.Symbol),
					dollars => PlaceMoneyMachineStops(positions, settings, dollars), 6d);
				return;
			}
			PlaceMoneyMachineStops(positions, settings, null);
		}
		#endregion
	}
}
