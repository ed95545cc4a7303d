/*
 * Builds each pane's visual tree in code and stores it in _paneContent under the pane kind's name,
 * then fills the header pickers and the account rail, which are not pane contents. Item templates
 * are assembled with FrameworkElementFactory from a few shared helpers (bound text, card borders,
 * card buttons, detail lists); most builders fill controls already held in fields and add them to
 * a host grid one row at a time through AddRow, whose call order is the top-to-bottom order.
 * Click, check, drag and tooltip handlers are attached to the factories, so every generated item
 * carries them. Several panes stay current through bindings or events: the orders pane's empty
 * notice follows the Orders count, the selection bar follows HasSelectedOrders, and the Money
 * Machine pane refreshes whenever it becomes visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Each pane kind's own content, built in code and put in _paneContent under the kind's id
    /// before the dock tree is drawn, so EnsurePaneContent finds it there: the named pane parts
    /// (orders, executions, messages, accounts, summary, the detail curve) placed in their
    /// trees, the strategies grid, the Money Machine pane and its journal. The handlers the
    /// markup's item styles hooked (order and execution cards, account columns and rail tiles,
    /// the broker picker's rows, the account filter's tick-boxes, the positions rows) are
    /// hooked here, where their elements are built.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Keys are the enum names, so PaneKind.Orders is stored under "Orders"; the detail curve
        /// control goes in as it is, with no builder.
        /// </summary>
        private void RegisterPaneContent()
        {
            // Each builder returns the control it filled or created, and that control is what gets
            // stored.
            _paneContent[PaneKind.Orders.ToString()] = BuildOrdersPane();
            _paneContent[PaneKind.Executions.ToString()] = BuildExecutionsPane();
            _paneContent[PaneKind.Messages.ToString()] = BuildMessagesPane();
            _paneContent[PaneKind.Accounts.ToString()] = BuildAccountsPane();
            _paneContent[PaneKind.Summary.ToString()] = BuildSummaryPane();
            _paneContent[PaneKind.PnlDetail.ToString()] = paneDetailCurve;
            _paneContent[PaneKind.Strategies.ToString()] = BuildStrategiesPane();
            _paneContent[PaneKind.MoneyMachine.ToString()] = BuildMoneyMachinePane();
            _paneContent[PaneKind.Journal.ToString()] = BuildMoneyMachineJournal();
            // The header pickers and the account rail go into the header and the rail, so they
            // have no key in _paneContent.
            BuildHeaderPickers();
            BuildAccountRail();
        }

        // ---- small builders ----

        private static FrameworkElementFactory BoundText(string path, double size = 12, string brush = "TextBrush", Binding binding = null)
        {
            // Defaults give 12-point text with an 8-unit right margin, centred vertically; a
            // binding passed in replaces the plain path binding, so the path is then unused.
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, binding ?? new Binding(path));
            text.SetValue(TextBlock.FontSizeProperty, size);
            text.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            // A resource reference rather than a fixed brush, so the text follows a change of
            // theme resources.
            text.SetResourceReference(TextBlock.ForegroundProperty, brush);
            return text;
        }

        /// <summary>
        /// A null text leaves Content unset so the caller can bind it instead, as the broker row's
        /// connect button does.
        /// </summary>
        private static FrameworkElementFactory CardButton(string text, RoutedEventHandler click, Dock dock)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            if (text != null)
                button.SetValue(ContentControl.ContentProperty, text);
            button.SetValue(Control.PaddingProperty, new Thickness(8, 1, 8, 2));
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            button.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            // The dock setting takes effect only when the button sits in a DockPanel, as in the
            // cards built below.
            button.SetValue(DockPanel.DockProperty, dock);
            button.SetResourceReference(FrameworkElement.StyleProperty, "FlatButton");
            // The handler is attached to the factory, so every button built from this template
            // raises it.
            button.AddHandler(ButtonBase.ClickEvent, click);
            return button;
        }

        /// <summary>
        /// One shared card frame with rounded corners; its fill and edge use theme brush
        /// references.
        /// </summary>
        private static FrameworkElementFactory CardBorder()
        {
            var card = new FrameworkElementFactory(typeof(Border));
            card.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            card.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
            card.SetValue(Border.PaddingProperty, new Thickness(8, 5, 8, 5));
            card.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 3, 6, 3));
            card.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return card;
        }

        /// <summary>The label and value rows of a card's detail, shown while the card is expanded.</summary>
        private static FrameworkElementFactory DetailList(string path)
        {
            // Each detail entry is expected to expose Label and Value; the label is drawn muted
            // and both at 10.5 points.
            var pair = new FrameworkElementFactory(typeof(StackPanel));
            pair.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            pair.AppendChild(BoundText("Label", 10.5, "TextMutedBrush"));
            pair.AppendChild(BoundText("Value", 10.5));
            var list = new FrameworkElementFactory(typeof(ItemsControl));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path));
            // Visibility binds to DetailVisibility on the card's own item, because the list's data
            // context is the card item, not a detail entry, so the whole list shows or hides
            // together.
            list.SetBinding(UIElement.VisibilityProperty, new Binding("DetailVisibility"));
            list.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = pair });
            return list;
        }

        /// <summary>The symbol of an order or execution card; a click links it to the ticket and the panes.</summary>
        private FrameworkElementFactory SymbolLink()
        {
            // 13-point semibold with a hand cursor, so the symbol reads as a link apart from the
            // rest of the line.
            var symbol = BoundText("Symbol", 13);
            symbol.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            symbol.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
            symbol.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(SymbolLink_MouseLeftButtonDown));
            return symbol;
        }

        /// <summary>
        /// Sets the width and right margin on the combo passed in and returns the same combo, so it
        /// can be added inline.
        /// </summary>
        private ComboBox FilterCombo(ComboBox combo, double width)
        {
            combo.Width = width;
            combo.Margin = new Thickness(0, 0, 6, 0);
            combo.VerticalAlignment = VerticalAlignment.Center;
            return combo;
        }

        /// <summary>
        /// The box gets a fixed width of 110; the hint sits over it in the same grid cell.
        /// </summary>
        private static Grid WatermarkedBox(TextBox box, TextBlock watermark, string hint)
        {
            box.Width = 110;
            watermark.Text = hint;
            // Hit testing is off so clicks pass through the hint to the text box under it.
            watermark.IsHitTestVisible = false;
            watermark.Margin = new Thickness(5, 0, 0, 0);
            watermark.VerticalAlignment = VerticalAlignment.Center;
            watermark.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            // The hint is shown while the box is empty and hidden once it has text, checked on
            // every text change.
            box.TextChanged += (s, e) => watermark.Visibility = box.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            var host = new Grid { Margin = new Thickness(0, 0, 6, 0) };
            host.Children.Add(box);
            host.Children.Add(watermark);
            return host;
        }

        /// <summary>
        /// Each extra element is docked right in the order given, so the first listed sits
        /// rightmost; the title, added last, fills what is left. For the accounts heading, "Add
        /// Account" sits at the far right with "Add Position" to its left.
        /// </summary>
        private static Border Heading(Border heading, string title, params UIElement[] right)
        {
            var row = new DockPanel();
            foreach (UIElement element in right)
            {
                DockPanel.SetDock(element, Dock.Right);
                row.Children.Add(element);
            }
            var text = new TextBlock { Text = title, FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            row.Children.Add(text);
            // Replaces whatever child the heading border had, and draws only a bottom rule under
            // it.
            heading.Child = row;
            heading.Padding = new Thickness(10, 4, 8, 4);
            heading.BorderThickness = new Thickness(0, 0, 0, 1);
            heading.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return heading;
        }

        private Button PaneButton(string text, RoutedEventHandler click)
        {
            // Styled like the popup buttons, with the click handler added afterwards.
            Button button = PopupButton(new Button(), text);
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Adds a row definition and puts the element in the newest row; for example, the third
        /// call on an empty grid adds row 2.
        /// </summary>
        private static void AddRow(Grid grid, UIElement element, GridLength height)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = height });
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            grid.Children.Add(element);
        }

        // ---- orders ----

        private FrameworkElement BuildOrdersPane()
        {
            var bar = new WrapPanel { Margin = new Thickness(8, 4, 8, 4) };
            // One radio button per group filter; Tag carries the filter's name for the change
            // handler.
            foreach (OrdersGroupFilter group in new[] { OrdersGroupFilter.All, OrdersGroupFilter.Working, OrdersGroupFilter.Completed })
            {
                var radio = new RadioButton
                {
                    Content = group.ToString(),
                    Tag = group.ToString(),
                    GroupName = "OrdersGroup",
                    IsChecked = group == OrdersGroupFilter.All,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                radio.Checked += OrdersGroupFilter_Changed;
                bar.Children.Add(radio);
            }
            ordersAccountChip.Content = ordersAccountChipText;
            ordersAccountChip.Margin = new Thickness(0, 0, 10, 0);
            bar.Children.Add(ordersAccountChip);
            ordersListViewButton.Content = "List";
            ordersMatrixViewButton.Content = "Matrix";
            // Both view buttons share one group, so choosing List or Matrix unchecks the other.
            ordersListViewButton.GroupName = ordersMatrixViewButton.GroupName = "OrdersView";
            ordersMatrixViewButton.Margin = new Thickness(0, 0, 10, 0);
            bar.Children.Add(ordersListViewButton);
            bar.Children.Add(ordersMatrixViewButton);
            ordersFiltersToggle.Content = "Filters";
            bar.Children.Add(ordersFiltersToggle);

            var filters = new StackPanel { Margin = new Thickness(8, 2, 8, 4) };
            var fields = new WrapPanel();
            fields.Children.Add(WatermarkedBox(ordersSymbolFilterBox, ordersSymbolFilterWatermark, "Symbol"));
            fields.Children.Add(FilterCombo(ordersAccountCombo, 130));
            fields.Children.Add(FilterCombo(ordersTypeFilterCombo, 100));
            fields.Children.Add(FilterCombo(ordersStatusFilterCombo, 100));
            fields.Children.Add(FilterCombo(ordersStrategyFilterCombo, 120));
            filters.Children.Add(fields);
            filters.Children.Add(ordersTypeChips);
            filters.Children.Add(ordersStatusChips);
            ordersStrategyChipsRow.Children.Add(ordersStrategyChips);
            filters.Children.Add(ordersStrategyChipsRow);
            ordersFiltersPanel.Child = filters;
            // The filter fields stay collapsed until they are shown.
            ordersFiltersPanel.Visibility = Visibility.Collapsed;

            // Each order is drawn as a card from OrderCardTemplate, over the Orders collection.
            ordersCardsHost.Content = new ItemsControl
            {
                ItemsSource = Orders,
                ItemTemplate = new DataTemplate { VisualTree = OrderCardTemplate() },
            };
            ordersCardsHost.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ordersTableHost.Children.Add(ordersCardsHost);
            var lists = new Grid();
            lists.Children.Add(ordersTableHost);
            // The card list and the matrix share one grid cell; the matrix starts collapsed, so
            // the list shows first.
            ordersMatrixHost.Visibility = Visibility.Collapsed;
            lists.Children.Add(ordersMatrixHost);
            // With no orders the list says so and offers the ticket.
            var empty = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var none = new TextBlock { Text = "No orders", HorizontalAlignment = HorizontalAlignment.Center };
            none.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            empty.Children.Add(none);
            empty.Children.Add(PaneButton("Trade", OrdersEmptyTrade_Click));
            // Added to the table host after the cards, so the notice is drawn over the list.
            ordersTableHost.Children.Add(empty);
            // The notice shows while Orders is empty and hides otherwise, checked again on every
            // collection change.
            Orders.CollectionChanged += (s, e) => empty.Visibility = Orders.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            var selection = new DockPanel { Margin = new Thickness(8, 4, 8, 4) };
            var cancel = PaneButton("Cancel selected", CancelSelectedOrders_Click);
            var clear = PaneButton("Clear", ClearOrderSelection_Click);
            // Both buttons dock right: Cancel, added first, sits rightmost with Clear to its left,
            // and the count fills the rest.
            DockPanel.SetDock(cancel, Dock.Right);
            DockPanel.SetDock(clear, Dock.Right);
            selection.Children.Add(cancel);
            selection.Children.Add(clear);
            var count = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            // Binds to the view itself, so 3 selected orders reads "3 selected".
            count.SetBinding(TextBlock.TextProperty, new Binding(nameof(SelectedOrdersCount)) { Source = this, StringFormat = "{0} selected" });
            selection.Children.Add(count);
            ordersSelectionBar.Child = selection;
            // The bar shows only while HasSelectedOrders is true; the converter turns false into
            // Collapsed.
            ordersSelectionBar.SetBinding(VisibilityProperty, new Binding(nameof(HasSelectedOrders)) { Source = this, Converter = new BooleanToVisibilityConverter() });

            // Row order: the bar, the active filter chips, the filter fields, the lists taking the
            // remaining height, then the selection bar.
            AddRow(paneOrders, bar, GridLength.Auto);
            AddRow(paneOrders, ordersActiveChips, GridLength.Auto);
            AddRow(paneOrders, ordersFiltersPanel, GridLength.Auto);
            AddRow(paneOrders, lists, new GridLength(1, GridUnitType.Star));
            AddRow(paneOrders, ordersSelectionBar, GridLength.Auto);
            // With no robot the mover answers "Not connected" instead of moving; otherwise it
            // returns what the robot's MoveLimitPrice returns.
            _matrixMover = (order, limit, why) => _robot == null ? "Not connected" : _robot.MoveLimitPrice(order, limit, why);
            return paneOrders;
        }

        /// <summary>
        /// An order card: its check mark, symbol, side, size, status and prices, the cancel and
        /// detail buttons, and the detail trail beneath. A click elsewhere on the card toggles it.
        /// </summary>
        private FrameworkElementFactory OrderCardTemplate()
        {
            // The click handler is on the whole card border, so it gets clicks from anywhere on
            // it.
            var card = CardBorder();
            card.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OrderCard_MouseLeftButtonDown));
            var row = new FrameworkElementFactory(typeof(DockPanel));
            var check = new FrameworkElementFactory(typeof(CheckBox));
            // The check box writes back to the order's IsSelected and also raises the shared
            // change handler on both check and uncheck.
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            // Orders that are not selectable have both the check box and Cancel disabled, from the
            // same IsSelectable value.
            check.SetBinding(UIElement.IsEnabledProperty, new Binding("IsSelectable"));
            check.SetValue(DockPanel.DockProperty, Dock.Left);
            check.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 2, 8, 0));
            check.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OrderSelectCheck_Changed));
            check.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OrderSelectCheck_Changed));
            row.AppendChild(check);
            // Cancel is docked right before Details, so Cancel sits at the far right.
            var cancel = CardButton("Cancel", CancelSingleOrder_Click, Dock.Right);
            cancel.SetBinding(UIElement.IsEnabledProperty, new Binding("IsSelectable"));
            row.AppendChild(cancel);
            row.AppendChild(CardButton("Details", OrderDetailToggle_Click, Dock.Right));
            var body = new FrameworkElementFactory(typeof(StackPanel));
            var line = new FrameworkElementFactory(typeof(StackPanel));
            line.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            line.AppendChild(SymbolLink());
            line.AppendChild(BoundText("Side"));
            line.AppendChild(BoundText("Shares"));
            line.AppendChild(BoundText("LimitText"));
            line.AppendChild(BoundText("Status", 12, "TextMutedBrush"));
            body.AppendChild(line);
            body.AppendChild(BoundText("MetaText", 10.5, "TextMutedBrush"));
            // The expanded trail under the main line, hidden while the card is not expanded.
            body.AppendChild(DetailList("ExpandedDetail"));
            // The body is added last, so it fills the space the check box and buttons leave.
            row.AppendChild(body);
            card.AppendChild(row);
            return card;
        }

        // ---- executions and messages ----

        private FrameworkElement BuildExecutionsPane()
        {
            // Filters for executions sit in one always-visible bar, with no collapsible panel as
            // the orders pane has.
            var bar = new WrapPanel { Margin = new Thickness(8, 4, 8, 4) };
            bar.Children.Add(FilterCombo(executionsAccountCombo, 130));
            bar.Children.Add(WatermarkedBox(executionsSymbolFilterBox, executionsSymbolFilterWatermark, "Symbol"));
            bar.Children.Add(FilterCombo(executionsSideFilterCombo, 90));
            bar.Children.Add(FilterCombo(executionsStrategyFilterCombo, 120));

            // An execution card has no check box and no click handler on the card; Details is its
            // only button.
            var card = CardBorder();
            var row = new FrameworkElementFactory(typeof(DockPanel));
            row.AppendChild(CardButton("Details", ExecutionDetailToggle_Click, Dock.Right));
            var body = new FrameworkElementFactory(typeof(StackPanel));
            var line = new FrameworkElementFactory(typeof(StackPanel));
            line.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            line.AppendChild(SymbolLink());
            line.AppendChild(BoundText("Side"));
            line.AppendChild(BoundText("SharesText"));
            line.AppendChild(BoundText("PriceText"));
            line.AppendChild(BoundText("FillTimeText", 12, "TextMutedBrush"));
            // The account name is shown on each execution line, muted like the fill time.
            line.AppendChild(BoundText("ShownAccountName", 12, "TextMutedBrush"));
            body.AppendChild(line);
            body.AppendChild(DetailList("DetailSegments"));
            row.AppendChild(body);
            card.AppendChild(row);
            // The one factory tree serves as the template for every execution card.
            execsCardsHost.Content = new ItemsControl { ItemsSource = Executions, ItemTemplate = new DataTemplate { VisualTree = card } };
            execsCardsHost.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            execsTableHost.Children.Add(execsCardsHost);

            AddRow(paneExecs, bar, GridLength.Auto);
            // Only two rows: the filter bar, then the card list taking the remaining height.
            AddRow(paneExecs, execsTableHost, new GridLength(1, GridUnitType.Star));
            return paneExecs;
        }

        private FrameworkElement BuildMessagesPane()
        {
            var line = new FrameworkElementFactory(typeof(StackPanel));
            line.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            // The explicit binding formats the time as 24-hour clock time, for example 14:05:09,
            // with no date.
            line.AppendChild(BoundText("TimeStamp", 11, "TextMutedBrush", new Binding("TimeStamp") { StringFormat = "HH:mm:ss" }));
            var text = BoundText("Message", 11.5);
            // Long messages wrap instead of widening the line.
            text.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            line.AppendChild(text);
            paneMsgs.Content = new ItemsControl
            {
                ItemsSource = Messages,
                ItemTemplate = new DataTemplate { VisualTree = line },
                Margin = new Thickness(8, 4, 8, 4),
            };
            paneMsgs.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            return paneMsgs;
        }

        // ---- accounts and summary ----

        private FrameworkElement BuildAccountsPane()
        {
            // The two buttons dock right, so Add Account is at the far right with Add Position to
            // its left.
            Heading(accountsOwnHeading, "Accounts",
                PaneButton("Add Account", AddAccount_Click), PaneButton("Add Position", AddPosition_Click));
            // If no Money converter resource is found this is null, and the amount columns then
            // show their raw values.
            var money = TryFindResource("Money") as IValueConverter;
            // Sets the header and cell template on a column already held in a field and adds it to
            // the accounts grid.
            void Column(DataGridTemplateColumn column, string header, FrameworkElementFactory cell)
            {
                column.Header = header;
                column.CellTemplate = new DataTemplate { VisualTree = cell };
                accountsGrid.Columns.Add(column);
            }
            // An amount cell: default text, bound through the money converter.
            FrameworkElementFactory Amount(string path) => BoundText(path, 12, "TextBrush", new Binding(path) { Converter = money });
            Column(colAcctName, "Account", BoundText("ShownName"));
            Column(colAcctValue, "Value", Amount("AccountValue"));
            Column(colAcctBuyingPower, "Buying Power", Amount("BuyingPower"));
            Column(colAcctAvailableFunds, "Available Funds", Amount("AvailableFunds"));
            Column(colAcctUnrealized, "Unrealized", Amount("UnrealizedProfit"));
            Column(colAcctRealized, "Realized", Amount("RealizedProfit"));
            Column(colAcctStatus, "Status", BoundText("RailActivityText", 12, "TextMutedBrush"));
            // Reset and Delete sit in unnamed columns and are enabled per account by CanReset and
            // CanDelete.
            var reset = CardButton("Reset", ResetAccount_Click, Dock.Left);
            reset.SetBinding(UIElement.IsEnabledProperty, new Binding("CanReset"));
            Column(colAcctReset, "", reset);
            var delete = CardButton("Delete", DeleteAccount_Click, Dock.Left);
            delete.SetBinding(UIElement.IsEnabledProperty, new Binding("CanDelete"));
            Column(colAcctDelete, "", delete);
            // Columns come only from the list above; the grid is read-only with no new-row line.
            accountsGrid.AutoGenerateColumns = false;
            accountsGrid.IsReadOnly = true;
            accountsGrid.CanUserAddRows = false;
            accountsGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
            accountsGrid.ItemsSource = Accounts;

            AddRow(paneAccounts, accountsOwnHeading, GridLength.Auto);
            AddRow(paneAccounts, accountsGrid, new GridLength(1, GridUnitType.Star));
            return paneAccounts;
        }

        private FrameworkElement BuildSummaryPane()
        {
            // The side combo keeps All, Long and Short as Tag, while All is shown as "Both sides";
            // each call appends three more items.
            foreach (string side in new[] { "All", "Long", "Short" })
                summarySideCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = side == "All" ? "Both sides" : side, Tag = side });
            // The side combo docks rightmost with the account combo to its left.
            Heading(summaryOwnHeading, "Summary", FilterCombo(summarySideCombo, 100), FilterCombo(summaryAccountCombo, 130));
            var money = TryFindResource("Money") as IValueConverter;
            // Two columns, and each figure adds a name then a value, so every pair fills one row:
            // ten figures give ten rows.
            var figures = new UniformGrid { Columns = 2, Margin = new Thickness(10, 6, 10, 6) };
            foreach (var (label, path, converter) in new (string, string, IValueConverter)[]
            {
                ("Total P&L", nameof(SummaryStats.ProfitTotal), money),
                ("Open P&L", nameof(SummaryStats.OpenProfitTotal), money),
                ("Closed P&L", nameof(SummaryStats.ClosedProfitTotal), money),
                ("Exposure", nameof(SummaryStats.ExposureText), null),
                ("Trades", nameof(SummaryStats.TradesTakenTotal), null),
                ("Shares traded", nameof(SummaryStats.SharesTradedTotal), null),
                ("Open positions", nameof(SummaryStats.OpenPositions), null),
                ("Win rate", nameof(SummaryStats.WinRateText), null),
                ("Profit factor", nameof(SummaryStats.ProfitFactorText), null),
                ("Avg win / loss", nameof(SummaryStats.AvgWinLossText), null),
            })
            {
                var name = new TextBlock { Text = label, Margin = new Thickness(0, 2, 8, 2) };
                name.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                var value = new TextBlock { Margin = new Thickness(0, 2, 0, 2) };
                // Bound to the Summary object itself rather than through the data context; money
                // figures go through the converter, the text figures as they are.
                value.SetBinding(TextBlock.TextProperty, new Binding(path) { Source = Summary, Converter = converter });
                figures.Children.Add(name);
                figures.Children.Add(value);
            }
            AddRow(paneSummary, summaryOwnHeading, GridLength.Auto);
            // The figures scroll when the pane is too short for all ten rows.
            AddRow(paneSummary, new ScrollViewer { Content = figures, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, new GridLength(1, GridUnitType.Star));
            return paneSummary;
        }

        // ---- strategies ----

        private FrameworkElement BuildStrategiesPane()
        {
            // Extended selection lets several strategy rows be selected at once.
            _strategiesGrid = new DataGrid
            {
                ItemsSource = _strategyRows,
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                SelectionMode = DataGridSelectionMode.Extended,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                BorderThickness = new Thickness(0),
            };
            _strategiesGrid.SetResourceReference(DataGrid.ColumnHeaderStyleProperty, "ColHeader");
            _strategiesGrid.SetResourceReference(DataGrid.CellStyleProperty, "Cell");
            _strategiesGrid.SetResourceReference(Control.BackgroundProperty, "BgBrush");
            _strategiesGrid.SetResourceReference(DataGrid.RowBackgroundProperty, "BgBrush");
            // Columns flagged right are also recorded in _strategiesRightColumns; here that is the
            // trade count and the three P&L columns.
            void Column(string header, string path, bool right)
            {
                var column = new DataGridTextColumn { Header = header, Binding = new Binding(path) };
                _strategiesGrid.Columns.Add(column);
                if (right)
                    _strategiesRightColumns.Add(column);
            }
            Column("Strategy", nameof(StrategyRowViewModel.Name), false);
            Column("Side", nameof(StrategyRowViewModel.SideText), false);
            Column("Status", nameof(StrategyRowViewModel.Status), false);
            Column("Account", nameof(StrategyRowViewModel.Account), false);
            Column("Last Signal", nameof(StrategyRowViewModel.LastSignal), false);
            Column("Trades Today", nameof(StrategyRowViewModel.TradesToday), true);
            Column("Open P&L", nameof(StrategyRowViewModel.OpenPnlText), true);
            Column("Closed P&L", nameof(StrategyRowViewModel.ClosedPnlText), true);
            Column("Total P&L", nameof(StrategyRowViewModel.TotalPnlText), true);
            // Runs after all nine columns exist.
            UpdateStrategiesMinWidths();
            // A right click opens the row's menu (or, off the rows, New and Load).
            _strategiesGrid.MouseRightButtonUp += (s, e) =>
            {
                DependencyObject source = e.OriginalSource as DependencyObject;
                // Walks up the visual tree from the clicked element to its row; a click off the
                // rows, or on a row whose item is not a strategy row, ends with null.
                while (source != null && !(source is DataGridRow))
                    source = VisualTreeHelper.GetParent(source);
                ShowStrategyMenu((source as DataGridRow)?.Item as StrategyRowViewModel);
                // Marks the click handled once the menu has been asked for.
                e.Handled = true;
            };
            return _strategiesGrid;
        }

        // ---- Money Machine ----

        /// <summary>
        /// The Money Machine pane: the status line (the fleet's note, Start and Profiles, Stop
        /// All), the start row with its settings, then the sessions. MmOutsidePlan reads the
        /// status line as child 0 and the settings as child 1; MmFitLayout sizes row 2.
        /// </summary>
        private FrameworkElement BuildMoneyMachinePane()
        {
            // A new fill grid each call; rows go in as status line, start row, then sessions,
            // which gives the child order the summary above relies on.
            _paneMoneyMachine = new MmFillGrid();
            var status = new DockPanel { Margin = new Thickness(10, 6, 8, 4) };
            // Stop All starts hidden and is kept in a field so other code can show it; it opens
            // the menu with no row.
            var stopAll = PaneButton("Stop All…", (s, e) => ShowMoneyMachineMenu(null));
            stopAll.Visibility = Visibility.Collapsed;
            _moneyMachineStopAll = stopAll;
            DockPanel.SetDock(stopAll, Dock.Right);
            status.Children.Add(stopAll);
            _moneyMachineNote = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
            _moneyMachineNote.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            // The status line is added as row 0 now, though its buttons and note are added below.
            AddRow(_paneMoneyMachine, status, GridLength.Auto);

            // This builds _mmStart, _mmImport and _mmIntentRow, so it must run before the loop
            // below uses them.
            AddRow(_paneMoneyMachine, BuildMoneyMachineStartRow(), GridLength.Auto);
            // Start and Profiles serve the numbered settings; the visual plan has its own start.
            foreach (Button button in new[] { _mmStart, _mmImport })
            {
                // Both buttons show and hide with the intent row, by binding to its Visibility.
                button.SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = _mmIntentRow });
                DockPanel.SetDock(button, Dock.Right);
                // Each insert goes at index 1: after Start the children are Stop All, Start; after
                // Profiles they are Stop All, Profiles, Start. Docked right in that order, Stop
                // All sits rightmost, then Profiles, then Start.
                status.Children.Insert(1, button);
            }
            // The note is added last, so it fills the space left of the buttons and trims with an
            // ellipsis.
            status.Children.Add(_moneyMachineNote);

            // Rows are HeroCardHeight tall, the same height as the account rail's tiles.
            var sessions = new DataGrid
            {
                ItemsSource = _moneyMachineRows,
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                ColumnHeaderHeight = 34,
                RowHeight = HeroCardHeight,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                BorderThickness = new Thickness(0),
            };
            sessions.SetResourceReference(DataGrid.ColumnHeaderStyleProperty, "ColHeader");
            sessions.SetResourceReference(DataGrid.CellStyleProperty, "Cell");
            sessions.SetResourceReference(Control.BackgroundProperty, "BgBrush");
            sessions.SetResourceReference(DataGrid.RowBackgroundProperty, "BgBrush");
            var stop = CardButton("Stop…", (s, e) =>
            {
                // The clicked button's data context is the session row; the stop choice is shown
                // against that button.
                if ((s as FrameworkElement)?.DataContext is MoneyMachineRowViewModel row)
                    ShowStopChoice(row, (FrameworkElement)s);
            }, Dock.Left);
            // Stop is enabled only while the session is running.
            stop.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(MoneyMachineRowViewModel.IsRunning)));
            sessions.Columns.Add(new DataGridTemplateColumn { Header = "", CellTemplate = new DataTemplate { VisualTree = stop } });
            foreach (var (header, path) in new[]
            {
                ("Account", nameof(MoneyMachineRowViewModel.ShownAccountName)),
                ("Strategy", nameof(MoneyMachineRowViewModel.StrategyName)),
                ("Status", nameof(MoneyMachineRowViewModel.StatusText)),
                ("Positions", nameof(MoneyMachineRowViewModel.PositionsText)),
                ("Today", nameof(MoneyMachineRowViewModel.TodayText)),
                ("Symbols", nameof(MoneyMachineRowViewModel.SymbolsText)),
            })
                sessions.Columns.Add(new DataGridTextColumn { Header = header, Binding = new Binding(path) });
            // A right click opens the Money Machine menu for the row under the pointer, if any,
            // and marks the click handled.
            sessions.MouseRightButtonUp += (s, e) =>
            {
                ShowMoneyMachineMenu(MoneyMachineRowUnder(e.OriginalSource as DependencyObject));
                e.Handled = true;
            };
            // The sessions grid sits inside _moneyMachineGrid, which becomes the star row 2.
            _moneyMachineGrid = new Grid();
            _moneyMachineGrid.Children.Add(sessions);
            AddRow(_paneMoneyMachine, _moneyMachineGrid, new GridLength(1, GridUnitType.Star));
            // Refreshes each time the pane becomes visible; becoming hidden does nothing.
            _paneMoneyMachine.IsVisibleChanged += (s, e) => { if (_paneMoneyMachine.IsVisible) RefreshMoneyMachine(); };
            return _paneMoneyMachine;
        }

        // ---- header pickers and the account rail ----

        /// <summary>
        /// The broker picker (each broker with its connect or disconnect button and its
        /// settings) and the account filter (a tick-box per account, Select All and None), each
        /// a toggle in the header with its popup.
        /// </summary>
        private void BuildHeaderPickers()
        {
            // A broker row: the connect button and Settings dock right, the name fills the rest.
            var broker = new FrameworkElementFactory(typeof(DockPanel));
            broker.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 3, 4, 3));
            // No text, so the content comes from the bound ActionText, enabled by CanToggle.
            var toggle = CardButton(null, BrokerToggle_Click, Dock.Right);
            toggle.SetBinding(ContentControl.ContentProperty, new Binding(nameof(BrokerRowViewModel.ActionText)));
            toggle.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(BrokerRowViewModel.CanToggle)));
            // An empty binding puts the whole broker row in Tag, so the click handlers can tell
            // which broker was clicked; Settings gets the same.
            toggle.SetBinding(FrameworkElement.TagProperty, new Binding());
            var settings = CardButton("Settings", BrokerSettings_Click, Dock.Right);
            settings.SetBinding(FrameworkElement.TagProperty, new Binding());
            // Settings shows or hides, and takes its tooltip, per broker.
            settings.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(BrokerRowViewModel.SettingsVisibility)));
            settings.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(BrokerRowViewModel.SettingsToolTip)));
            broker.AppendChild(toggle);
            broker.AppendChild(settings);
            broker.AppendChild(BoundText(nameof(BrokerRowViewModel.Name)));
            brokerPickerToggle.Content = "Brokers";
            HeaderPopup(brokerPickerToggle, new ItemsControl { ItemsSource = Brokers, ItemTemplate = new DataTemplate { VisualTree = broker } });

            // A tick-box per account, bound two-way to IsFilterSelected.
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding(nameof(AccountRowViewModel.ShownName)));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(AccountRowViewModel.IsFilterSelected)) { Mode = BindingMode.TwoWay });
            check.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 3, 4, 3));
            // Checked and Unchecked fire whenever IsChecked changes, including through the
            // binding, so the handler runs for both.
            check.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(AccountFilterCheck_Changed));
            check.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(AccountFilterCheck_Changed));
            var list = new StackPanel();
            // Select All and None sit above the list of tick-boxes.
            var all = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            all.Children.Add(PaneButton("Select All", AccountFilterSelectAll_Click));
            all.Children.Add(PaneButton("None", AccountFilterSelectNone_Click));
            list.Children.Add(all);
            list.Children.Add(new ItemsControl { ItemsSource = Accounts, ItemTemplate = new DataTemplate { VisualTree = check } });
            var filter = new ToggleButton { Margin = new Thickness(6, 4, 0, 4) };
            // The filter's caption comes from the view's AccountFilterLabel.
            filter.SetBinding(ContentControl.ContentProperty, new Binding(nameof(AccountFilterLabel)) { Source = this });
            HeaderPopup(filter, list);
        }

        /// <summary>
        /// Wraps the content in a popup card with 6 units of padding and at least 200 wide, then
        /// ties a new popup to the toggle.
        /// </summary>
        private void HeaderPopup(ToggleButton toggle, UIElement content)
        {
            Border card = PopupCard(content);
            card.Padding = new Thickness(6);
            card.MinWidth = 200;
            PopupToggle(toggle, new Popup(), card, false, Dock.Left);
        }

        /// <summary>
        /// The account rail's tiles: a click makes the account the ticket's, the grip on the
        /// left drags the tile to another place on the rail.
        /// </summary>
        private void BuildAccountRail()
        {
            // The rail tile is a card frame fixed at HeroCardHeight and at least 140 wide.
            var tile = CardBorder();
            tile.SetValue(FrameworkElement.HeightProperty, HeroCardHeight);
            tile.SetValue(FrameworkElement.MinWidthProperty, 140.0);
            tile.SetValue(UIElement.AllowDropProperty, true);
            // An empty binding puts the account row in Tag, so the click and drop handlers can
            // tell which account the tile is.
            tile.SetBinding(FrameworkElement.TagProperty, new Binding());
            // The margin comes from the view's RailTileMargin, shared by every tile.
            tile.SetBinding(FrameworkElement.MarginProperty, new Binding(nameof(RailTileMargin)) { Source = this });
            // Opacity follows IsRailMuted through the converter below.
            tile.SetBinding(UIElement.OpacityProperty, new Binding(nameof(AccountRowViewModel.IsRailMuted)) { Converter = new RailMutedOpacity() });
            tile.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
            tile.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(AccountRailTile_Click));
            // Tiles accept drops, so a dragged tile can be dropped on another to reorder the rail.
            tile.AddHandler(UIElement.DragOverEvent, new DragEventHandler(AccountRailTile_DragOver));
            tile.AddHandler(UIElement.DropEvent, new DragEventHandler(AccountRailTile_Drop));
            var row = new FrameworkElementFactory(typeof(DockPanel));
            var grip = new FrameworkElementFactory(typeof(TextBlock));
            grip.SetValue(TextBlock.TextProperty, "⋮⋮");
            grip.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
            grip.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            grip.SetValue(DockPanel.DockProperty, Dock.Left);
            grip.SetValue(FrameworkElement.CursorProperty, Cursors.SizeAll);
            grip.SetValue(TextBlock.BackgroundProperty, Brushes.Transparent);
            // The grip also carries the account row in Tag, for the drag handlers.
            grip.SetBinding(FrameworkElement.TagProperty, new Binding());
            // Press, move and release on the grip drive the drag; as preview events they reach the
            // grip before the tile's own click handler.
            grip.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(AccountRailGrab_PreviewMouseLeftButtonDown));
            grip.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(AccountRailGrab_PreviewMouseMove));
            grip.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(AccountRailGrab_PreviewMouseLeftButtonUp));
            row.AppendChild(grip);
            var body = new FrameworkElementFactory(typeof(StackPanel));
            var name = BoundText(nameof(AccountRowViewModel.ShownName), 12);
            name.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            body.AppendChild(name);
            body.AppendChild(BoundText(nameof(AccountRowViewModel.EquityShortText), 11.5));
            body.AppendChild(BoundText(nameof(AccountRowViewModel.TodayPercentText), 11, "TextMutedBrush"));
            body.AppendChild(BoundText(nameof(AccountRowViewModel.RailActivityText), 10.5, "TextDimBrush"));
            row.AppendChild(body);
            tile.AppendChild(row);
            // Every rail tile is built from this template over RailAccounts.
            heroItems.ItemTemplate = new DataTemplate { VisualTree = tile };
            heroItems.ItemsSource = RailAccounts;
        }

        /// <summary>A muted rail tile (another account is the one viewed) is drawn faded.</summary>
        private sealed class RailMutedOpacity : IValueConverter
        {
            /// <summary>
            /// True gives 0.55; false, null or any value that is not a bool gives 1.0.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => value is bool muted && muted ? 0.55 : 1.0;

            /// <summary>
            /// One-way only: converting back always throws.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => throw new NotSupportedException();
        }

        /// <summary>Each positions row tells its story in a tooltip, written when the tooltip opens.</summary>
        private void HookPositionRows(DataGrid grid)
        {
            // The new style is based on the row style found for DataGridRow, if any, so the shared
            // row look stays.
            var style = new Style(typeof(DataGridRow), TryFindResource(typeof(DataGridRow)) as Style);
            // A non-empty tooltip value is needed for ToolTipOpening to be raised at all; the
            // handler then writes the row's text.
            style.Setters.Add(new Setter(ToolTipProperty, ""));
            style.Setters.Add(new EventSetter(ToolTipOpeningEvent, new ToolTipEventHandler(PositionRow_ToolTipOpening)));
            // Replaces any row style the grid had before.
            grid.RowStyle = style;
        }
    }
}
