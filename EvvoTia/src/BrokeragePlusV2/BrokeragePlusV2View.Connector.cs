/*
 * Binds the named elements of the BrokeragePlusV2View markup to the fields the rest of the class
 * uses, and subscribes the view's event handlers to them. The WPF loader calls Connect once per
 * connection id while the markup loads, passing the element it just created as target. The switch
 * casts that element to the expected control type, stores it in a field when other code needs to
 * reach it, and attaches handlers for the events the view reacts to. A field stays null until
 * loading has reached its element, so code that runs earlier cannot use it. Many handlers serve
 * several controls, and ids with no case fall to the default branch.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Called with one element per call, so each case handles exactly one element. A target
        /// whose runtime type differs from the cast in its case throws InvalidCastException during
        /// loading, which aborts the view's construction. If Connect were called twice for the same
        /// id, the handler would be attached twice and would then run twice per event, because
        /// nothing here removes an earlier subscription.
        /// </summary>
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // The numbering has gaps, for example 1, 2, 11, 12, 64, 97 to 100, 114, 115, 129 and
            // 131. Those ids are not handled by any case and land in the default branch, so adding
            // a new named element means adding a case with a matching id and cast.
            switch (connectionId)
            {
                // Header row and privacy popup
                case 3:
                    // Stored without a handler. Any reaction to this toggle has to come from
                    // bindings or triggers in markup, or from other code that reads the field,
                    // such as its IsChecked state.
                    configureToggle = (ToggleButton)target;
                    break;
                case 4:
                    privacyToggle = (ToggleButton)target;
                    break;
                case 5:
                    // The eye icon and the eye-slash icon are kept as separate Path fields, so
                    // code can show, hide or restyle each one independently, for example to
                    // reflect the privacy toggle's state.
                    privacyEyeIcon = (Path)target;
                    break;
                case 6:
                    privacyEyeSlash = (Path)target;
                    break;
                case 7:
                    privacyPopup = (Popup)target;
                    // The Opened and Closed handlers form a pair. Work begun when the popup opens
                    // can be matched by work done when it closes, whether the popup was dismissed
                    // by the user or closed from code.
                    privacyPopup.Opened += PrivacyPopup_Opened;
                    privacyPopup.Closed += PrivacyPopup_Closed;
                    break;
                case 8:
                    // Kept as a StackPanel field so code can reach its Children collection, the
                    // list the privacy popup presents for accounts.
                    privacyAccountList = (StackPanel)target;
                    break;
                case 9:
                    ((Button)target).Click += PrivacyHideAll_Click;
                    break;
                case 10:
                    ((Button)target).Click += PrivacyShowAll_Click;
                    break;

                // Settings popup
                case 13:
                    settingsPopup = (Popup)target;
                    // Only Closed is handled for the settings popup, unlike the privacy popup,
                    // which also handles Opened. Cleanup or persistence tied to dismissing
                    // settings therefore runs on every close, whatever caused it.
                    settingsPopup.Closed += SettingsPopup_Closed;
                    break;
                case 14:
                    ((Button)target).Click += SettingsClose_Click;
                    break;
                case 15:
                    themeDark = (RadioButton)target;
                    // All five theme radio buttons share Theme_Click, so that one method can tell
                    // them apart only through its sender or by checking the stored fields. Click
                    // fires on user action but not when IsChecked is set from code, so code can
                    // restore a saved theme into these buttons without re-running the handler.
                    themeDark.Click += Theme_Click;
                    break;
                case 16:
                    themeCoolDark = (RadioButton)target;
                    themeCoolDark.Click += Theme_Click;
                    break;
                case 17:
                    themeLight = (RadioButton)target;
                    themeLight.Click += Theme_Click;
                    break;
                case 18:
                    themeSoftLight = (RadioButton)target;
                    themeSoftLight.Click += Theme_Click;
                    break;
                case 19:
                    themeClassic = (RadioButton)target;
                    themeClassic.Click += Theme_Click;
                    break;
                case 20:
                    // The color-lock, up/down and buy/sell rows are stored with no handlers. Code
                    // can show, hide or repopulate each row, for instance depending on the chosen
                    // theme, while the row's own child controls are connected elsewhere or bound
                    // in markup.
                    colorLockRow = (DockPanel)target;
                    break;
                case 21:
                    upDownRow = (DockPanel)target;
                    break;
                case 22:
                    buySellRow = (DockPanel)target;
                    break;
                case 23:
                    accentSwatchPanel = (StackPanel)target;
                    break;
                case 24:
                    densityCombo = (ComboBox)target;
                    // SelectionChanged fires whenever the selection changes, including when
                    // SelectedIndex or SelectedItem is set from code. Code that seeds the combo's
                    // initial value after this subscription will therefore run
                    // DensityCombo_SelectionChanged.
                    densityCombo.SelectionChanged += DensityCombo_SelectionChanged;
                    break;
                case 25:
                    tickerModeCombo = (ComboBox)target;
                    tickerModeCombo.SelectionChanged += TickerModeCombo_SelectionChanged;
                    break;
                case 26:
                    // The custom ticker panel, link box and status text are stored separately. The
                    // apply handler can read the text the user typed and report its outcome in
                    // tickerCustomStatus, and the panel can be shown only for the matching ticker
                    // mode.
                    tickerCustomPanel = (StackPanel)target;
                    break;
                case 27:
                    tickerCustomLink = (TextBox)target;
                    break;
                case 28:
                    ((Button)target).Click += TickerCustomApply_Click;
                    break;
                case 29:
                    tickerCustomStatus = (TextBlock)target;
                    break;
                case 30:
                    afterHoursPricingCombo = (ComboBox)target;
                    // Like the other settings combos, this one reacts through SelectionChanged.
                    // That event also runs when code sets the selection, not only when the user
                    // picks an item.
                    afterHoursPricingCombo.SelectionChanged += AfterHoursPricingCombo_SelectionChanged;
                    break;
                case 31:
                    ticketStyleClassic = (RadioButton)target;
                    // The classic and new ticket-style radios share TicketStyle_Click. The
                    // column-sizing pair below follows the same pattern with ColumnSizing_Click,
                    // so each handler has to work out from its sender or the fields which option
                    // was picked.
                    ticketStyleClassic.Click += TicketStyle_Click;
                    break;
                case 32:
                    ticketStyleNew = (RadioButton)target;
                    ticketStyleNew.Click += TicketStyle_Click;
                    break;
                case 33:
                    columnSizingFill = (RadioButton)target;
                    columnSizingFill.Click += ColumnSizing_Click;
                    break;
                case 34:
                    columnSizingFixed = (RadioButton)target;
                    columnSizingFixed.Click += ColumnSizing_Click;
                    break;
                case 35:
                    stripedRowsSwitch = (CheckBox)target;
                    // These switches are CheckBoxes subscribed to Click rather than Checked or
                    // Unchecked. One handler sees both directions of the change, but setting
                    // IsChecked from code does not invoke it.
                    stripedRowsSwitch.Click += StripedRows_Click;
                    break;
                case 36:
                    flashPricesSwitch = (CheckBox)target;
                    flashPricesSwitch.Click += FlashPrices_Click;
                    break;
                case 37:
                    heroSwitch = (CheckBox)target;
                    // heroSwitch turns the hero strip on or off through HeroSwitch_Click.
                    // heroEdgeButtons is kept so the edge choices can be enabled or hidden as a
                    // group.
                    heroSwitch.Click += HeroSwitch_Click;
                    break;
                case 38:
                    heroEdgeButtons = (StackPanel)target;
                    break;
                case 39:
                case 40:
                case 41:
                case 42:
                    ((RadioButton)target).Click += HeroEdge_Click;
                    break;
                case 43:
                    // fillActionsButton is stored as well as handled, and fillActionsSummary is a
                    // separate text field. Code can rewrite the summary without touching the
                    // button's own content.
                    fillActionsButton = (Button)target;
                    fillActionsButton.Click += FillActions_Click;
                    break;
                case 44:
                    fillActionsSummary = (TextBlock)target;
                    break;
                case 45:
                    ((Button)target).Click += DockToggle_Click;
                    break;
                case 46:
                    dockToggleLabel = (TextBlock)target;
                    break;
                case 47:
                    ((Button)target).Click += SavedWindowMenu_Click;
                    break;
                case 48:
                    linkChannelCombo = (ComboBox)target;
                    // linkChannelCombo is stored and reacts through SelectionChanged. The manage
                    // and reset buttons that follow are only subscribed, not stored.
                    linkChannelCombo.SelectionChanged += LinkChannelCombo_SelectionChanged;
                    break;
                case 49:
                    ((Button)target).Click += ManageLinkChannels_Click;
                    break;
                case 50:
                    ((Button)target).Click += ResetToDefaults_Click;
                    break;
                case 51:
                    settingsNotice = (StackPanel)target;
                    break;
                case 52:
                    settingsNoticeText = (TextBlock)target;
                    break;
                case 53:
                    settingsUndoButton = (Button)target;
                    settingsUndoButton.Click += UndoReset_Click;
                    break;
                case 54:
                    // Stored with no handler attached here, so its checked state drives the picker
                    // only through markup or through code that reads the field.
                    brokerPickerToggle = (ToggleButton)target;
                    break;

                // Live-down band and position strips
                case 55:
                    // The live-down band and its rows panel are stored. Code can fill liveDownRows
                    // and toggle the band's visibility independently of each other.
                    liveDownBand = (Border)target;
                    break;
                case 56:
                    liveDownRows = (StackPanel)target;
                    break;
                case 57:
                    heroBar = (Border)target;
                    break;
                case 58:
                    heroHeader = (Border)target;
                    break;
                case 59:
                    heroHeaderHost = (DockPanel)target;
                    break;
                case 60:
                    heroMoveGrip = (Thumb)target;
                    // The move grip subscribes only to DragCompleted. Nothing here tracks the drag
                    // while it is in progress, so any repositioning is processed once, when the
                    // user releases the grip.
                    heroMoveGrip.DragCompleted += HeroMove_DragCompleted;
                    break;
                case 61:
                    heroScroll = (ScrollViewer)target;
                    break;
                case 62:
                    heroItems = (ItemsControl)target;
                    break;
                case 63:
                    // Holding the ScaleTransform lets code change ScaleX and ScaleY directly,
                    // resizing the hero content's rendering without rebuilding the items.
                    heroScale = (ScaleTransform)target;
                    break;
                case 65:
                    momentumHost = (Border)target;
                    break;
                case 66:
                    heroMenuButton = (Button)target;
                    heroMenuButton.Click += HeroMenu_Click;
                    break;
                case 67:
                    heroResizeGrip = (Thumb)target;
                    // The resize grip handles the full drag lifecycle, from start through each
                    // delta to completion, so size can follow the pointer live.
                    // PreviewMouseLeftButtonDown tunnels and therefore runs before the Thumb's own
                    // mouse-down handling starts a drag.
                    heroResizeGrip.DragStarted += HeroResize_DragStarted;
                    heroResizeGrip.DragDelta += HeroResize_DragDelta;
                    heroResizeGrip.DragCompleted += HeroResize_DragCompleted;
                    heroResizeGrip.PreviewMouseLeftButtonDown += HeroResize_PreviewMouseLeftButtonDown;
                    break;

                // Dock layout and panes
                case 68:
                    // A ColumnDefinition is not a visual element but can still be named and
                    // connected. Storing it lets code change the ticket column's Width, for
                    // example when the ticket is docked or removed from the layout.
                    ticketColumnDef = (ColumnDefinition)target;
                    break;
                case 69:
                    dockRoot = (Grid)target;
                    break;
                case 70:
                    ticketEdgeTab = (Button)target;
                    // The edge tab is stored and handled. Code can show it as the way to bring the
                    // ticket back, and react when it is clicked.
                    ticketEdgeTab.Click += TicketEdgeTab_Click;
                    break;
                case 71:
                    ticketDockSlot = (Grid)target;
                    break;
                case 72:
                    ticketSlideSlot = (Grid)target;
                    break;
                case 73:
                    // Keeping the TranslateTransform lets code shift the slide slot by changing X
                    // or Y, for example when animating the ticket in and out.
                    ticketSlideTransform = (TranslateTransform)target;
                    break;
                case 74:
                    // paneStaging and the pane grids that follow are stored as fields. Code can
                    // then move panes between hosts inside dockRoot by working with these
                    // references instead of searching the visual tree.
                    paneStaging = (Grid)target;
                    break;

                // Orders pane
                case 75:
                    paneOrders = (Grid)target;
                    break;
                case 76:
                case 77:
                case 78:
                    ((RadioButton)target).Checked += OrdersGroupFilter_Changed;
                    break;
                case 79:
                    ordersAccountChip = (Button)target;
                    ordersAccountChip.Click += OrdersAccountChip_Click;
                    break;
                case 80:
                    ordersAccountChipText = (TextBlock)target;
                    break;
                case 81:
                    ordersListViewButton = (RadioButton)target;
                    // The list and matrix view radios share OrdersViewMode_Changed through
                    // Checked. Only the newly checked radio raises the event, so the handler runs
                    // once per switch.
                    ordersListViewButton.Checked += OrdersViewMode_Changed;
                    break;
                case 82:
                    ordersMatrixViewButton = (RadioButton)target;
                    ordersMatrixViewButton.Checked += OrdersViewMode_Changed;
                    break;
                case 83:
                    ordersFiltersToggle = (ToggleButton)target;
                    // Unlike the view-mode radios, the filters toggle reacts to Click. Changing
                    // IsChecked from code to open or close the filters panel does not call
                    // OrdersFiltersToggle_Click.
                    ordersFiltersToggle.Click += OrdersFiltersToggle_Click;
                    break;
                case 84:
                    ordersActiveChips = (WrapPanel)target;
                    break;
                case 85:
                    ordersFiltersPanel = (Border)target;
                    break;
                case 86:
                    ordersSymbolFilterBox = (TextBox)target;
                    // TextChanged fires on every edit, keystroke by keystroke, and also when Text
                    // is set from code. The watermark TextBlock is stored so it can be hidden
                    // whenever the box has text.
                    ordersSymbolFilterBox.TextChanged += OrdersSymbolFilter_TextChanged;
                    break;
                case 87:
                    ordersSymbolFilterWatermark = (TextBlock)target;
                    break;
                case 88:
                    // The type, status and strategy chip panels are WrapPanels, so chips flow onto
                    // new lines as they are added. The strategy row is stored separately so it can
                    // be hidden as a whole.
                    ordersTypeChips = (WrapPanel)target;
                    break;
                case 89:
                    ordersStatusChips = (WrapPanel)target;
                    break;
                case 90:
                    ordersStrategyChipsRow = (StackPanel)target;
                    break;
                case 91:
                    ordersStrategyChips = (WrapPanel)target;
                    break;
                case 92:
                    ordersAccountCombo = (ComboBox)target;
                    // Each orders filter combo has its own SelectionChanged handler, so a change
                    // in one filter is handled without running the others' handlers.
                    ordersAccountCombo.SelectionChanged += OrdersAccountCombo_SelectionChanged;
                    break;
                case 93:
                    ordersTypeFilterCombo = (ComboBox)target;
                    ordersTypeFilterCombo.SelectionChanged += OrdersTypeFilterCombo_SelectionChanged;
                    break;
                case 94:
                    ordersStatusFilterCombo = (ComboBox)target;
                    ordersStatusFilterCombo.SelectionChanged += OrdersStatusFilterCombo_SelectionChanged;
                    break;
                case 95:
                    ordersStrategyFilterCombo = (ComboBox)target;
                    ordersStrategyFilterCombo.SelectionChanged += OrdersStrategyFilterCombo_SelectionChanged;
                    break;
                case 96:
                    ordersCardsHost = (ScrollViewer)target;
                    break;
                // The ids jump from 96 to 101. The ids in between have no case and fall to the
                // default branch if they are passed here.
                case 101:
                    ordersTableHost = (Grid)target;
                    break;
                case 102:
                    ordersMatrixHost = (Grid)target;
                    break;
                case 103:
                    ((Button)target).Click += OrdersEmptyTrade_Click;
                    break;
                case 104:
                    // The selection bar is stored so code can show it while orders are selected.
                    // Its clear and cancel buttons are handled but not stored.
                    ordersSelectionBar = (Border)target;
                    break;
                case 105:
                    ((Button)target).Click += ClearOrderSelection_Click;
                    break;
                case 106:
                    ((Button)target).Click += CancelSelectedOrders_Click;
                    break;

                // Executions and messages panes
                case 107:
                    paneExecs = (Grid)target;
                    break;
                case 108:
                    executionsAccountCombo = (ComboBox)target;
                    executionsAccountCombo.SelectionChanged += ExecutionsAccountCombo_SelectionChanged;
                    break;
                case 109:
                    executionsSymbolFilterBox = (TextBox)target;
                    // The executions filters mirror the orders filters: a TextChanged box with its
                    // own watermark field, and separate SelectionChanged handlers for the account,
                    // side and strategy combos.
                    executionsSymbolFilterBox.TextChanged += ExecutionsSymbolFilter_TextChanged;
                    break;
                case 110:
                    executionsSymbolFilterWatermark = (TextBlock)target;
                    break;
                case 111:
                    executionsSideFilterCombo = (ComboBox)target;
                    executionsSideFilterCombo.SelectionChanged += ExecutionsSideFilterCombo_SelectionChanged;
                    break;
                case 112:
                    executionsStrategyFilterCombo = (ComboBox)target;
                    executionsStrategyFilterCombo.SelectionChanged += ExecutionsStrategyFilterCombo_SelectionChanged;
                    break;
                case 113:
                    execsCardsHost = (ScrollViewer)target;
                    break;
                case 116:
                    execsTableHost = (Grid)target;
                    break;
                case 117:
                    // Unlike the other panes, which are Grids, the messages pane is connected as a
                    // ScrollViewer. Code that moves or measures panes must allow for that type.
                    paneMsgs = (ScrollViewer)target;
                    break;

                // Accounts pane
                case 118:
                    paneAccounts = (Grid)target;
                    break;
                case 119:
                    accountsOwnHeading = (Border)target;
                    break;
                case 120:
                    accountsGrid = (DataGrid)target;
                    // PreviewMouseLeftButtonUp tunnels from the grid down to the cell, so this
                    // handler sees the button release before the DataGrid or the controls inside
                    // its cells handle it.
                    accountsGrid.PreviewMouseLeftButtonUp += AccountsGrid_PreviewMouseLeftButtonUp;
                    break;
                case 121:
                    // DataGrid columns are not part of the visual tree but can still be connected.
                    // Storing each template column lets code change its Visibility or Width later.
                    colAcctName = (DataGridTemplateColumn)target;
                    break;
                case 122:
                    colAcctValue = (DataGridTemplateColumn)target;
                    break;
                case 123:
                    colAcctBuyingPower = (DataGridTemplateColumn)target;
                    break;
                case 124:
                    colAcctAvailableFunds = (DataGridTemplateColumn)target;
                    break;
                case 125:
                    colAcctUnrealized = (DataGridTemplateColumn)target;
                    break;
                case 126:
                    colAcctRealized = (DataGridTemplateColumn)target;
                    break;
                case 127:
                    colAcctStatus = (DataGridTemplateColumn)target;
                    break;
                case 128:
                    colAcctReset = (DataGridTemplateColumn)target;
                    break;
                // The ids jump from 128 to 130 and again to 132. Ids 129 and 131 have no case
                // here.
                case 130:
                    colAcctDelete = (DataGridTemplateColumn)target;
                    break;
                case 132:
                    ((Button)target).Click += AddAccount_Click;
                    break;

                // Summary and detail panes
                case 133:
                    paneSummary = (Grid)target;
                    break;
                case 134:
                    summaryOwnHeading = (Border)target;
                    break;
                case 135:
                    summaryAccountCombo = (ComboBox)target;
                    // The account and side combos both call SummaryFilter_Changed, so one
                    // recomputation runs whichever filter changes.
                    summaryAccountCombo.SelectionChanged += SummaryFilter_Changed;
                    break;
                case 136:
                    summarySideCombo = (ComboBox)target;
                    summarySideCombo.SelectionChanged += SummaryFilter_Changed;
                    break;
                case 137:
                    paneDetailCurve = (Grid)target;
                    break;

                // Order ticket
                case 138:
                    ticketPanel = (Border)target;
                    break;
                case 139:
                    ticketHeaderRow = (DockPanel)target;
                    break;
                case 140:
                    ticketFloatBtn = (Button)target;
                    // The float, slide, dock and collapse buttons all call TicketMode_Click. That
                    // handler can distinguish the requested mode only by sender or by comparing it
                    // with these stored fields. Each button's label is stored separately so its
                    // text can change.
                    ticketFloatBtn.Click += TicketMode_Click;
                    break;
                case 141:
                    ticketFloatBtnLabel = (TextBlock)target;
                    break;
                case 142:
                    ticketSlideBtn = (Button)target;
                    ticketSlideBtn.Click += TicketMode_Click;
                    break;
                case 143:
                    ticketSlideBtnLabel = (TextBlock)target;
                    break;
                case 144:
                    ticketDockBtn = (Button)target;
                    ticketDockBtn.Click += TicketMode_Click;
                    break;
                case 145:
                    ticketDockBtnLabel = (TextBlock)target;
                    break;
                case 146:
                    ticketCollapseBtn = (Button)target;
                    ticketCollapseBtn.Click += TicketMode_Click;
                    break;
                case 147:
                    ticketHideBtnLabel = (TextBlock)target;
                    break;
                case 148:
                    // The hide label and its chevron are separate TextBlocks, so code can change
                    // the label's wording and the chevron's direction independently.
                    ticketHideChevron = (TextBlock)target;
                    break;
                case 149:
                    ticketClassicScroll = (ScrollViewer)target;
                    break;
                case 150:
                    ticketBidChip = (Border)target;
                    // A Border has no Click event, so the bid and ask chips react to
                    // MouseLeftButtonUp instead. That event fires on release over the chip, even
                    // if the press started elsewhere.
                    ticketBidChip.MouseLeftButtonUp += TicketBidChip_Click;
                    break;
                case 151:
                    ticketSymbolBox = (TextBox)target;
                    // The symbol box handles KeyDown, which lets a key such as Enter commit a
                    // symbol, and GotFocus, which runs each time the box receives keyboard focus.
                    ticketSymbolBox.KeyDown += TicketSymbolBox_KeyDown;
                    ticketSymbolBox.GotFocus += TicketSymbolBox_GotFocus;
                    break;
                case 152:
                    ((TextBlock)target).MouseLeftButtonUp += TicketChange_Click;
                    break;
                case 153:
                    ticketAskChip = (Border)target;
                    ticketAskChip.MouseLeftButtonUp += TicketAskChip_Click;
                    break;
                case 154:
                case 155:
                case 156:
                    ((Button)target).Click += QuickQuantity_Click;
                    break;
                case 157:
                    ((Button)target).Click += SellBid_Click;
                    break;
                case 158:
                    ((Button)target).Click += BuyAsk_Click;
                    break;
                case 159:
                    ((Button)target).Click += JoinBid_Click;
                    break;
                case 160:
                    ((Button)target).Click += JoinAsk_Click;
                    break;
                case 161:
                    ((Button)target).Click += SellMarket_Click;
                    break;
                case 162:
                    ((Button)target).Click += BuyMarket_Click;
                    break;
                case 163:
                    ((Button)target).Click += CancelOrder_Click;
                    break;
                case 164:
                    ((Button)target).Click += CancelMenuArrow_Click;
                    break;
                case 165:
                    ((Button)target).Click += LimitOrder_Click;
                    break;
                case 166:
                    ((Button)target).Click += BuyButton_Click;
                    break;
                case 167:
                    ((Button)target).Click += SellButton_Click;
                    break;
                case 168:
                    ticketLimitPriceBox = (TextBox)target;
                    break;
                case 169:
                case 170:
                    ((Button)target).Click += LimitPriceStep_Click;
                    break;
                case 171:
                    ((Button)target).Click += SubmitLimitOrder_Click;
                    break;
                case 172:
                    // ticketStatusBox and ticketStatus are stored as a pair, so code can show or
                    // restyle the border and set the message text separately.
                    ticketStatusBox = (Border)target;
                    break;
                case 173:
                    ticketStatus = (TextBlock)target;
                    break;
                case 174:
                    // ticketNewHost is the container for the new ticket style. It sits beside
                    // ticketClassicScroll, so code can show whichever host matches the selected
                    // ticket style.
                    ticketNewHost = (Grid)target;
                    break;

                // Single stop editor
                case 175:
                    // No Opened or Closed handlers are attached to the stop editor popup. Opening
                    // and closing it are driven by the close button and other code setting IsOpen.
                    stopEditorPopup = (Popup)target;
                    break;
                case 176:
                    ((Button)target).Click += StopEditorClose_Click;
                    break;
                case 177:
                    stopEditorTitle = (TextBlock)target;
                    break;
                case 178:
                    stopEditorLast = (TextBlock)target;
                    break;
                case 179:
                    stopEditorPosition = (TextBlock)target;
                    break;
                case 180:
                    stopEditorExisting = (Border)target;
                    break;
                case 181:
                    stopEditorExistingText = (TextBlock)target;
                    break;
                case 182:
                    stopModeEdit = (RadioButton)target;
                    // The edit and tighten radios share StopMode_Click. stopEditorFields and
                    // stopEditorTightenPanel are stored so code can show the panel that matches
                    // the selected mode.
                    stopModeEdit.Click += StopMode_Click;
                    break;
                case 183:
                    stopModeTighten = (RadioButton)target;
                    stopModeTighten.Click += StopMode_Click;
                    break;
                case 184:
                    ((Button)target).Click += StopEditorCancelStop_Click;
                    break;
                case 185:
                    stopEditorTimo = (Border)target;
                    break;
                case 186:
                    stopEditorTimoText = (TextBlock)target;
                    break;
                case 187:
                    ((Button)target).Click += StopEditorCancelTimoStop_Click;
                    break;
                case 188:
                    stopEditorTightenPanel = (StackPanel)target;
                    break;
                case 189:
                    stopTighten25 = (RadioButton)target;
                    // All four tighten-percent radios, including custom, share
                    // StopTightenPct_Click. The custom row is stored separately so it can be shown
                    // only when the custom option is picked.
                    stopTighten25.Click += StopTightenPct_Click;
                    break;
                case 190:
                    stopTighten50 = (RadioButton)target;
                    stopTighten50.Click += StopTightenPct_Click;
                    break;
                case 191:
                    stopTighten75 = (RadioButton)target;
                    stopTighten75.Click += StopTightenPct_Click;
                    break;
                case 192:
                    stopTightenCustom = (RadioButton)target;
                    stopTightenCustom.Click += StopTightenPct_Click;
                    break;
                case 193:
                    stopTightenCustomRow = (DockPanel)target;
                    break;
                case 194:
                    stopTightenCustomPct = (TextBox)target;
                    // The custom percent box gets both TextChanged, so the current and new stop
                    // previews can update as the user types, and the shared
                    // StopEditorField_KeyDown used by the editor's other input boxes.
                    stopTightenCustomPct.TextChanged += StopTightenCustomPct_TextChanged;
                    stopTightenCustomPct.KeyDown += StopEditorField_KeyDown;
                    break;
                case 195:
                    stopTightenCurrent = (TextBlock)target;
                    break;
                case 196:
                    stopTightenNew = (TextBlock)target;
                    break;
                case 197:
                    stopTightenSummary = (TextBlock)target;
                    break;
                case 198:
                    stopEditorFields = (StackPanel)target;
                    break;
                case 199:
                    stopEditorType = (ComboBox)target;
                    // Changing the stop type can affect which inputs apply, which is why
                    // stopEditorLimitRow is stored as its own field further down.
                    stopEditorType.SelectionChanged += StopEditorType_SelectionChanged;
                    break;
                case 200:
                    stopEditorStopPrice = (TextBox)target;
                    // StopEditorField_KeyDown is shared by five boxes: custom percent, stop price,
                    // risk amount, limit price and quantity. A key such as Enter therefore behaves
                    // the same in each of them.
                    stopEditorStopPrice.KeyDown += StopEditorField_KeyDown;
                    break;
                case 201:
                    stopEditorSmartButton = (Button)target;
                    // The smart and risk buttons are stored together with their text or amount
                    // fields, so code can update their labels and read the risk amount the user
                    // entered.
                    stopEditorSmartButton.Click += StopEditorSmart_Click;
                    break;
                case 202:
                    stopEditorSmartText = (TextBlock)target;
                    break;
                case 203:
                    stopEditorRiskButton = (Button)target;
                    stopEditorRiskButton.Click += StopEditorRisk_Click;
                    break;
                case 204:
                    stopEditorRiskAmount = (TextBox)target;
                    stopEditorRiskAmount.KeyDown += StopEditorField_KeyDown;
                    break;
                case 205:
                    stopEditorLimitRow = (DockPanel)target;
                    break;
                case 206:
                    stopEditorLimitPrice = (TextBox)target;
                    stopEditorLimitPrice.KeyDown += StopEditorField_KeyDown;
                    break;
                case 207:
                    stopEditorQty = (TextBox)target;
                    stopEditorQty.KeyDown += StopEditorField_KeyDown;
                    break;
                case 208:
                    ((Button)target).Click += StopEditorAll_Click;
                    break;
                case 209:
                    // The time-in-force combo has no handler, so its selection is only read when
                    // needed, for example at submit.
                    stopEditorTif = (ComboBox)target;
                    break;
                case 210:
                    ((Button)target).Click += StopEditorSubmit_Click;
                    break;
                case 211:
                    stopEditorSubmitText = (TextBlock)target;
                    break;
                case 212:
                    stopEditorMessage = (TextBlock)target;
                    break;

                // Bulk stop editor
                case 213:
                    // As with the single editor, the bulk popup gets no Opened or Closed handlers,
                    // and its close button is wired separately.
                    stopBulkPopup = (Popup)target;
                    break;
                case 214:
                    ((Button)target).Click += StopBulkClose_Click;
                    break;
                case 215:
                    stopBulkTitle = (TextBlock)target;
                    break;
                case 216:
                    stopBulkSubtitle = (TextBlock)target;
                    break;
                case 217:
                    stopBulkModeTighten = (RadioButton)target;
                    // The tighten and add mode radios share StopBulkMode_Click. Each mode has its
                    // own stored panel, stopBulkTightenPanel and stopBulkAddPanel, for showing one
                    // at a time.
                    stopBulkModeTighten.Click += StopBulkMode_Click;
                    break;
                case 218:
                    stopBulkModeAdd = (RadioButton)target;
                    stopBulkModeAdd.Click += StopBulkMode_Click;
                    break;
                case 219:
                    stopBulkTightenPanel = (StackPanel)target;
                    break;
                case 220:
                    stopBulk25 = (RadioButton)target;
                    // The four bulk tighten radios share StopBulkPct_Click. Unlike the single
                    // editor's custom box, the bulk custom box below has no KeyDown handler, only
                    // TextChanged.
                    stopBulk25.Click += StopBulkPct_Click;
                    break;
                case 221:
                    stopBulk50 = (RadioButton)target;
                    stopBulk50.Click += StopBulkPct_Click;
                    break;
                case 222:
                    stopBulk75 = (RadioButton)target;
                    stopBulk75.Click += StopBulkPct_Click;
                    break;
                case 223:
                    stopBulkCustom = (RadioButton)target;
                    stopBulkCustom.Click += StopBulkPct_Click;
                    break;
                case 224:
                    stopBulkCustomRow = (DockPanel)target;
                    break;
                case 225:
                    stopBulkCustomPct = (TextBox)target;
                    stopBulkCustomPct.TextChanged += StopBulkCustomPct_TextChanged;
                    break;
                case 226:
                    stopBulkAddPanel = (StackPanel)target;
                    break;
                case 227:
                    stopBulkAddPercent = (RadioButton)target;
                    // The percent, smart and risk basis radios share StopBulkBasis_Click. The risk
                    // row and the add-percent row are stored so they can be shown to match the
                    // basis.
                    stopBulkAddPercent.Click += StopBulkBasis_Click;
                    break;
                case 228:
                    stopBulkAddSmart = (RadioButton)target;
                    stopBulkAddSmart.Click += StopBulkBasis_Click;
                    break;
                case 229:
                    stopBulkAddRisk = (RadioButton)target;
                    stopBulkAddRisk.Click += StopBulkBasis_Click;
                    break;
                case 230:
                    stopBulkAddReplace = (CheckBox)target;
                    // The replace option is a CheckBox handled by Click, so only user clicks reach
                    // StopBulkAddReplace_Click, and setting IsChecked from code does not.
                    stopBulkAddReplace.Click += StopBulkAddReplace_Click;
                    break;
                case 231:
                    stopBulkRiskRow = (StackPanel)target;
                    break;
                case 232:
                    stopBulkRiskAmount = (TextBox)target;
                    // The risk amount reacts on every text change, and the each and total radios
                    // share StopBulkRiskSpread_Click to choose how the amount is applied.
                    stopBulkRiskAmount.TextChanged += StopBulkRisk_TextChanged;
                    break;
                case 233:
                    stopBulkRiskEach = (RadioButton)target;
                    stopBulkRiskEach.Click += StopBulkRiskSpread_Click;
                    break;
                case 234:
                    stopBulkRiskTotal = (RadioButton)target;
                    stopBulkRiskTotal.Click += StopBulkRiskSpread_Click;
                    break;
                case 235:
                    stopBulkAddPctRow = (UniformGrid)target;
                    break;
                case 236:
                    stopBulkAdd1 = (RadioButton)target;
                    // The add-percent radios, including custom, share StopBulkAddPct_Click. The
                    // custom percent row and its TextChanged box mirror the tighten side.
                    stopBulkAdd1.Click += StopBulkAddPct_Click;
                    break;
                case 237:
                    stopBulkAdd2 = (RadioButton)target;
                    stopBulkAdd2.Click += StopBulkAddPct_Click;
                    break;
                case 238:
                    stopBulkAdd3 = (RadioButton)target;
                    stopBulkAdd3.Click += StopBulkAddPct_Click;
                    break;
                case 239:
                    stopBulkAddCustom = (RadioButton)target;
                    stopBulkAddCustom.Click += StopBulkAddPct_Click;
                    break;
                case 240:
                    stopBulkAddCustomRow = (DockPanel)target;
                    break;
                case 241:
                    stopBulkAddCustomPct = (TextBox)target;
                    stopBulkAddCustomPct.TextChanged += StopBulkAddCustomPct_TextChanged;
                    break;
                case 242:
                    stopBulkColCurrent = (TextBlock)target;
                    break;
                case 243:
                    // stopBulkList is the panel for the per-position rows, and stopBulkColCurrent
                    // is a header TextBlock that code can relabel.
                    stopBulkList = (StackPanel)target;
                    break;
                case 244:
                    stopBulkFootnote = (TextBlock)target;
                    break;
                case 245:
                    stopBulkTightenButton = (Button)target;
                    // Each of the three bulk action buttons is stored together with its label, so
                    // code can enable them and change their text independently. stopBulkMessage
                    // carries the result text.
                    stopBulkTightenButton.Click += StopBulkTighten_Click;
                    break;
                case 246:
                    stopBulkTightenText = (TextBlock)target;
                    break;
                case 247:
                    stopBulkAddButton = (Button)target;
                    stopBulkAddButton.Click += StopBulkAddStops_Click;
                    break;
                case 248:
                    stopBulkAddText = (TextBlock)target;
                    break;
                case 249:
                    stopBulkCancelButton = (Button)target;
                    stopBulkCancelButton.Click += StopBulkCancel_Click;
                    break;
                case 250:
                    stopBulkCancelText = (TextBlock)target;
                    break;
                case 251:
                    stopBulkMessage = (TextBlock)target;
                    break;

                // Overlays
                case 252:
                    // Each overlay is connected twice: the hosting Grid for showing or hiding, and
                    // the contained control cast to its own type, so code can call it directly.
                    collaborateOverlay = (Grid)target;
                    break;
                case 253:
                    collaborate = (CollaborateOverlay)target;
                    break;
                case 254:
                    strategyBuilderOverlay = (Grid)target;
                    break;
                case 255:
                    strategyBuilder = (StrategyBuilder)target;
                    break;

                // Limit-offset dialog
                case 256:
                    limitOutOverlay = (Grid)target;
                    // KeyDown on the overlay Grid bubbles up from whichever child has focus, so
                    // one handler sees keys typed anywhere inside the dialog.
                    limitOutOverlay.KeyDown += LimitOut_KeyDown;
                    break;
                case 257:
                    ((Border)target).MouseLeftButtonDown += LimitOutScrim_Click;
                    break;
                case 258:
                    limitOutCloseButton = (Button)target;
                    // The close button here and the cancel button further down both call
                    // LimitOutCancel_Click, so either one dismisses the dialog the same way.
                    limitOutCloseButton.Click += LimitOutCancel_Click;
                    break;
                case 259:
                    limitOutCount = (TextBlock)target;
                    break;
                case 260:
                    limitOutFromBid = (RadioButton)target;
                    // The bid, last and ask radios share LimitOutFrom_Click. The matching quote
                    // TextBlocks are stored so the chosen reference can be displayed next to its
                    // price.
                    limitOutFromBid.Click += LimitOutFrom_Click;
                    break;
                case 261:
                    limitOutFromLast = (RadioButton)target;
                    limitOutFromLast.Click += LimitOutFrom_Click;
                    break;
                case 262:
                    limitOutFromAsk = (RadioButton)target;
                    limitOutFromAsk.Click += LimitOutFrom_Click;
                    break;
                case 263:
                    limitOutQuotes = (UniformGrid)target;
                    break;
                case 264:
                    limitOutQuoteBid = (TextBlock)target;
                    break;
                case 265:
                    limitOutQuoteLast = (TextBlock)target;
                    break;
                case 266:
                    limitOutQuoteAsk = (TextBlock)target;
                    break;
                case 267:
                    limitOutUp = (RepeatButton)target;
                    // RepeatButton raises Click repeatedly while held down, so
                    // LimitOutStepUp_Click and LimitOutStepDown_Click can run many times during
                    // one press.
                    limitOutUp.Click += LimitOutStepUp_Click;
                    break;
                case 268:
                    limitOutDown = (RepeatButton)target;
                    limitOutDown.Click += LimitOutStepDown_Click;
                    break;
                case 269:
                    limitOutOffsetBox = (TextBox)target;
                    // The offset box reacts on every text change. That includes changes from code,
                    // such as the step buttons writing a new value, and keystrokes.
                    limitOutOffsetBox.TextChanged += LimitOutOffset_TextChanged;
                    break;
                case 270:
                    limitOutAppliedTo = (TextBlock)target;
                    break;
                case 271:
                    // The long and short rows each store the price, the reference it is taken
                    // from, the sign and the amount as separate TextBlocks, so each part can be
                    // updated alone. The divider is stored so it can be hidden when only one side
                    // shows.
                    limitOutLongRow = (DockPanel)target;
                    break;
                case 272:
                    limitOutLongPrice = (TextBlock)target;
                    break;
                case 273:
                    limitOutLongFrom = (TextBlock)target;
                    break;
                case 274:
                    limitOutLongSign = (TextBlock)target;
                    break;
                case 275:
                    limitOutLongAmount = (TextBlock)target;
                    break;
                case 276:
                    limitOutSideDivider = (Border)target;
                    break;
                case 277:
                    limitOutShortRow = (DockPanel)target;
                    break;
                case 278:
                    limitOutShortPrice = (TextBlock)target;
                    break;
                case 279:
                    limitOutShortFrom = (TextBlock)target;
                    break;
                case 280:
                    limitOutShortSign = (TextBlock)target;
                    break;
                case 281:
                    limitOutShortAmount = (TextBlock)target;
                    break;
                case 282:
                    limitOutCancelButton = (Button)target;
                    limitOutCancelButton.Click += LimitOutCancel_Click;
                    break;
                case 283:
                    limitOutSubmitButton = (Button)target;
                    // Submit has its own handler, while cancel shares LimitOutCancel_Click with
                    // the close button above.
                    limitOutSubmitButton.Click += LimitOutSubmit_Click;
                    break;

                default:
                    // Any connection id without a case arrives here, including the unnumbered ids
                    // in the gaps, and all it does is set _contentLoaded to true.
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
