/*
 * Saves and restores the Robot trading window from layout XML, and builds the widgets that show
 * its shared accounts, orders, positions, executions, messages and strategies. RegisterLayout adds
 * a restore rule to the LayoutManager. That rule creates a Robot only when none is open and the
 * ver2 engine does not own trading, then passes the XML to Restore. Restore and SaveLayout use the
 * same names (PINNED, PRIVACY_MODE, SHOW_PROFIT_CONTINUUM, TRADING_STRATEGIES, WIDGET_TABS,
 * ACTIVE_TAB_INDEX), so a change to one needs the same change in the other. StartWidget creates a
 * grid or chart for a widget type, points it at the Robot's collections, applies a default column
 * layout from disk and shows it in a tab or its own window.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Web;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Media;
using System.Timers;
using System.Windows.Forms.VisualStyles;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using CyleNia.XML;
using CyleNia.Logging;
using DalneVia.Clients.MarketData;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, CyleNia.Extensions.IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, CyleNia.TIProData.TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        #region Layount Management

        /// <summary>
        /// Registers the local Restore under FORM_TYPE, so the LayoutManager can hand it each saved
        /// element of this form type. Until this has run, the LayoutManager has no rule for Robot
        /// elements.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, Restore);

            // Runs for one saved Robot element. The connection is looked up by the element's
            // CONNECTION property, with an empty string when it is absent. When no connection
            // master matches, the element is skipped and no message is written.
            void Restore(System.Xml.XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
            {
                CyleNia.TIProData.Interfaces.IConnectionMaster connectTo = GuiEnvironment.FindConnectionMaster(CyleNia.XML.XmlHelper.Property(description, "CONNECTION", ""));
                if (connectTo != null)
                {
                    // When ver2 owns trading, the classic window is left out. The note is written
                    // only when a ver2 engine object exists, because Existing can be null while
                    // only a ver2 window is open.
                    if (BrokeragePlusV2OwnsTrading())
                    {
                        EvvoTia.BrokeragePlusV2.BrokeragePlusV2Engine.Existing?.Note(
                            "[Host] a classic Brokerage Plus window in the layout was NOT restored - ver2 is running and owns the brokers. "
                            + "Save the layout again from ver2 to stop it coming back.");
                        return;
                    }
                    // Only one Robot is restored. If any undisposed Robot form is already open,
                    // later Robot elements in the same layout are ignored.
                    if (!robotInstanceAvailable())
                    {
                        // The new Robot is built on the connection found above and then restores
                        // itself from the same XML node, including position and dock settings.
                        Robot child = new Robot(connectTo);
                        child.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                        child.Visible = true; // don't like this, but if the window is minimized, it's never visible
                    }
                }
            }
        }

        /// <summary>
        /// Adds one restored tab for a widget type. Non-Holly types always get a
        /// TITabPageWithSingleControl built from tabDefinition and added through AddTab. Holly gets
        /// a tab only when HollyAIAllowed returns true. Otherwise the last tab is closed, unless
        /// lastTabRemoved is true. Example: a Holly definition, Holly not allowed, lastTabRemoved
        /// false: no tab is created and CloseLastTab runs once.
        /// </summary>
        private void LoadTab(BrokerManagerWidget widgetType, XmlNode tabDefinition, bool lastTabRemoved = false)
        {
            // The same test as: any non-Holly type, or Holly when HollyAIAllowed returns true.
            if (widgetType != BrokerManagerWidget.Holly || (widgetType == BrokerManagerWidget.Holly && GuiEnvironment.HollyAIAllowed()))
            {
                TITabPageWithSingleControl tabPage = new TITabPageWithSingleControl(widgetType, ConnectionMaster);
                tabPage.Restore(tabDefinition);
                AddTab(tabPage);
            }
            else if (widgetType == BrokerManagerWidget.Holly && !GuiEnvironment.HollyAIAllowed() && !lastTabRemoved)
            {
                CloseLastTab();
            }
        }

        /// <summary>
        /// Applies a saved Robot element to this window. The order is: base form and dock layout,
        /// the three flags, strategies, tabs, active tab, window state, market data callbacks, and
        /// last the trade-requirement flags. UpdatePreRequirementsStatus runs last because it reads
        /// the strategies added here. ignorePosition, cascadePosition and the dock arguments are
        /// passed to LayoutManager.RestoreBase unchanged.
        /// </summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, null, true, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);

            _dockPanelMode = dockPanelMode;

            // The dock layout string is read from the BASE child node, not from description
            // itself. An empty or missing value leaves the current dock layout as it is.
            string dockPanelLayout = CyleNia.XML.XmlHelper.Property((XmlNode)CyleNia.XML.XmlHelper.Node(description, "BASE"), "DockPanelLayout", "");
            if (!String.IsNullOrEmpty(dockPanelLayout))
            {
                LoadDockPanelLayoutFromString(dockPanelLayout);
            }

            // Defaults apply when a property is absent: pinned true, privacy mode off, profit
            // continuum shown. These names match the ones SaveLayout writes.
            _pinned = CyleNia.XML.XmlHelper.Property(description, "PINNED", true);
            _privacyMode = CyleNia.XML.XmlHelper.Property(description, "PRIVACY_MODE", false);
            _showProfitContinuum = CyleNia.XML.XmlHelper.Property(description, "SHOW_PROFIT_CONTINUUM", true);

            // The profit continuum control may not exist yet. The flag is kept in
            // _showProfitContinuum either way, and only an existing control has its visibility
            // changed.
            if(_profitContinuum != null)
            {
                _profitContinuum.Visible = _showProfitContinuum;
            }

            // A minimized window is set to Normal while strategies and tabs load. It is minimized
            // again after the tab block, and wasMinimized carries the state across.
            bool wasMinimized = false;
            if (WindowState == FormWindowState.Minimized)
            {
                wasMinimized = true;
                WindowState = FormWindowState.Normal;
            }

            // Each child of TRADING_STRATEGIES becomes a new TradingStrategy on this window's
            // ConnectionMaster and is added through AddStrategy in file order.
            foreach (XmlNode strategyDefinition in CyleNia.XML.XmlHelper.Node(description, "TRADING_STRATEGIES").ChildNodes)
            {
                TradingStrategy loadingStrategy = new TradingStrategy(ConnectionMaster, strategyDefinition);

                AddStrategy(loadingStrategy);
            }

            // Tab loading runs inside a try. An exception stops any further tabs and skips setting
            // the active tab, but the window state, market data and requirement steps below still
            // run.
            try
            {
                foreach (XmlNode tabDefinition in CyleNia.XML.XmlHelper.Node(description, "WIDGET_TABS").ChildNodes)
                {
                    // A tab definition with no WIDGET_TYPE loads as a Positions tab.
                    BrokerManagerWidget widgetType = CyleNia.XML.XmlHelper.PropertyEnum<BrokerManagerWidget>(tabDefinition, "WIDGET_TYPE", BrokerManagerWidget.Positions);

                    // Calendar and Performance tabs in saved layouts are skipped and produce no
                    // tab. StartWidget can still open these types when asked directly.
                    if (widgetType == BrokerManagerWidget.Calendar || widgetType == BrokerManagerWidget.Performance)
                    {
                        //no longer displayed on the main robot
                    }
                    else if (widgetType != BrokerManagerWidget.Holly || (widgetType == BrokerManagerWidget.Holly && GuiEnvironment.ReceivedGlobalSettings))
                    {
                        LoadTab(widgetType, tabDefinition, false);
                    }
                    else if (widgetType == BrokerManagerWidget.Holly && !GuiEnvironment.ReceivedGlobalSettings)
                    {
                        // Before global settings arrive, a Holly definition is stored in
                        // _waitingHollyAiTabDefinition instead of being loaded, and CloseLastTab
                        // is called. If several Holly tabs appear, only the last definition stays
                        // in the field.
                        _waitingHollyAiTabDefinition = tabDefinition;
                        CloseLastTab();
                    }
                }

                // The saved index goes to SetDocumentFocus as a string, with 0 when missing.
                // SaveLayout writes the number from GetDocumentFocusID, so an ID of "2" is saved
                // as 2 and restored as "2".
                int activeIndex = CyleNia.XML.XmlHelper.Property(description, "ACTIVE_TAB_INDEX", 0);
                SetDocumentFocus(activeIndex.ToString());

            }
            catch (Exception ex)
            {
                string tmp = ex.ToString();
            }

            if (wasMinimized)
            {
                WindowState = FormWindowState.Minimized;
            }

                // If no MarketDataClient exists yet, one is created here and a warning is logged,
                // so that Instance has a client for the AddCallbacks call below.
                if (!MarketDataClient.Created)
                {
                    GuiEnvironment.CreateMarketDataClient();
                    TILogger.Warning("Creating MarketDataClient from the Robot...Why?");
                }

            // Registers OnTradeQuote and OnConnectionFailed with the shared market data client, so
            // this window gets its quotes and connection failures.
            MarketDataClient.Instance.AddCallbacks(OnTradeQuote, OnConnectionFailed);

            UpdatePreRequirementsStatus();
        }

        /// <summary>
        /// Publishes to GuiEnvironment.TradeRequirements whether chart trading can run. The long
        /// strategy is the first in _strategies with Long and ChartLongStrategy set. The short one
        /// is the first with Long false and ChartShortStrategy set. Later matches are ignored. An
        /// account counts only when its name is not null, empty or "None". Example: a chart long
        /// strategy with AccountName "None" gives ChartLongStrategyConfigured true,
        /// IsAccountLongConfigured false and an empty LongAccountName.
        /// </summary>
        private void UpdatePreRequirementsStatus()
        {
            // ToList builds a new list from _strategies, so the query runs on a copy rather than
            // the live collection.
            TradingStrategy chartLongStrategy = _strategies.ToList().Where(x => x.Long && x.ChartLongStrategy).FirstOrDefault();
            TradingStrategy chartShortStrategy = _strategies.ToList().Where(x => x.Long == false && x.ChartShortStrategy).FirstOrDefault();

            GuiEnvironment.TradeRequirements.ChartLongStrategyConfigured = chartLongStrategy != null;
            GuiEnvironment.TradeRequirements.ChartShortStrategyConfigured = chartShortStrategy != null;
            // IsBrokerConnected takes the current Connected value. It is not refreshed by this
            // method unless the method is called again.
            GuiEnvironment.TradeRequirements.IsBrokerConnected = Connected;
            GuiEnvironment.TradeRequirements.IsAccountLongConfigured = chartLongStrategy != null && !string.IsNullOrEmpty(chartLongStrategy?.AccountName) && chartLongStrategy?.AccountName != "None";
            GuiEnvironment.TradeRequirements.IsAccountShortConfigured = chartShortStrategy != null && !string.IsNullOrEmpty(chartShortStrategy?.AccountName) && chartShortStrategy?.AccountName != "None";
            GuiEnvironment.TradeRequirements.LongAccountName = GuiEnvironment.TradeRequirements.IsAccountLongConfigured ? chartLongStrategy.AccountName : string.Empty;
            GuiEnvironment.TradeRequirements.ShortAccountName = GuiEnvironment.TradeRequirements.IsAccountShortConfigured ? chartShortStrategy.AccountName : string.Empty;

            // Listeners are called only if ChartTradeRequirementsUpdated is set. The call comes
            // after every field above is written, so a listener reads the complete new state.
            if (GuiEnvironment.ChartTradeRequirementsUpdated != null)
            {
                GuiEnvironment.ChartTradeRequirementsUpdated();
            }
        }


        /// <summary>
        /// True when the in-process ver2 engine owns trading, so classic Brokerage Plus must always be disposed:
        /// either a BrokeragePlusV2Window is open and not disposed, or the ver2 engine already exists.
        /// </summary>
        public static bool BrokeragePlusV2OwnsTrading()
        {
            if (Application.OpenForms.OfType<EvvoTia.BrokeragePlusV2.BrokeragePlusV2Window>().Any(f => !f.IsDisposed))
            {
                return true;
            }

            // Reached only when no undisposed ver2 window is open. An existing engine with no
            // window still counts as owning trading.
            return EvvoTia.BrokeragePlusV2.BrokeragePlusV2Engine.Existing != null;
        }

        /// <summary>
        /// Returns true when any undisposed open form is a Robot, including this instance once it
        /// is open. The restore rule in RegisterLayout uses it to avoid a second Robot.
        /// </summary>
        public static bool robotInstanceAvailable()
        {
            bool result = false;

            // Disposed forms are filtered out first, so a closed Robot that is still listed does
            // not block a new one.
            List<Form> openForms = Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList();

            foreach (Form openForm in openForms)
            {
                if (openForm is Robot)
                {
                    result = true;
                    break;
                }
            }
            
            return result;
        }
        #endregion

        #region Misc Public Interface

        public bool Pinned
        {
            get { return _pinned; }
            set { _pinned = value; }
        }

        public string LinkChannel
        {
            get { return _linkChannel; }
            set { _linkChannel = value; }
        }

        public bool LinkEnabled
        {
            get { return true; }
            set { }//always allow link enabling
        }

        #endregion

        /// <summary>
        /// Writes this window into the layout under parent, using the names Restore reads back. The
        /// dock panel layout is captured first and handed to SaveBase, which returns the root node
        /// that the other properties and child nodes go under. Any exception stops the save at that
        /// step and is not passed to the caller.
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            try
            {
                string dockPanelLayout = SaveDockPanelLayout();
                XmlNode root = LayoutManager.SaveBase(parent, this, FORM_TYPE, null, dockPanelLayout);
                CyleNia.XML.XmlHelper.SetProperty(root, "PINNED", _pinned);
                CyleNia.XML.XmlHelper.SetProperty(root, "PRIVACY_MODE", _privacyMode);
                CyleNia.XML.XmlHelper.SetProperty(root, "SHOW_PROFIT_CONTINUUM", _showProfitContinuum);

                XmlNode strategies = CyleNia.XML.XmlHelper.NewNode(root, "TRADING_STRATEGIES");
                // The count logged here includes strategies that the filter below leaves out, so
                // it can be larger than the number actually saved.
                AddMessage("Going to save " + _strategies.Count + " strategies.", "fileonly", true);
                foreach (TradingStrategy strategy in _strategies.ToList())
                {                    
                    // Strategies with Id "1" or "-1" are never written, so Restore never recreates
                    // them from a layout file. Every other strategy writes itself under
                    // TRADING_STRATEGIES through its own Save.
                    if (strategy.Id != "1" && strategy.Id != "-1")
                    {
                        AddMessage("Saving strategy to layout file: " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "fileonly", true);
                        strategy.Save(strategies);
                    }
                }

                XmlNode newTab = CyleNia.XML.XmlHelper.NewNode(root, "WIDGET_TABS");
                int focusIndex = 0;
                int index = 0;
                // Tabs are saved in _childControls order. Null or disposed entries are skipped, so
                // they disappear from the saved layout.
                foreach (TITabPageWithSingleControl tab in _childControls)
                {
                    if (tab != null && !tab.IsDisposed)
                    {
                        tab.Save(newTab);
                    }

                    index++;
                }

                // The focused document ID is saved as a number, and an empty ID saves 0. A
                // non-numeric ID throws from Convert.ToInt32, the catch below takes it, and
                // ACTIVE_TAB_INDEX is then not written.
                var focusMonitor = GetDocumentFocusID();

                if (!String.IsNullOrEmpty(focusMonitor))
                {
                    focusIndex = Convert.ToInt32(focusMonitor);
                }

                CyleNia.XML.XmlHelper.SetProperty(root, "ACTIVE_TAB_INDEX", focusIndex);

            }
            catch (Exception ex)
            {
                string tmp = ex.ToString();
            }
        }

        #region Start Other Widget Types
        /// <summary>
        /// Handler for a positions grid's PositionSubmited event. The position is passed on only
        /// when the account and its broker exist and the broker's runtime type name is exactly
        /// "PaperManager". For any other broker the call does nothing.
        /// </summary>
        private void positionGrid_AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares)
        {
            if (account != null && account.Broker != null)
            {
                if (account.Broker.GetType().Name == "PaperManager")
                {
                    account.Broker.AddPosition(account, symbol, avgPrice, entryTime, isLong, shares);
                }
            }
        }

        /// <summary>
        /// Builds one widget for widgetType, connects it to this Robot's shared collections, and
        /// adds it as its own window when the start type is Window or as a tab for any other start
        /// type. Most grid branches follow one pattern: show a pinned option when windowed, assign
        /// collections, then apply a default column layout. A type with no branch, or Holly when
        /// not allowed, leaves newWidget null and nothing is shown.
        /// </summary>
        public void StartWidget(BrokerManagerWidget widgetType, BrokerManagerWidgetStartType widgetStartType, string accountName = null)
        {
            Control newWidget = null;
            bool   wantWindow = (widgetStartType == BrokerManagerWidgetStartType.Window);

            //Orders Grid
            if (widgetType == BrokerManagerWidget.Orders)
            {
                // The orders grid gets the shared orders, accounts and strategies. Broker is set
                // to null.
                OrdersGrid ordersGrid = new OrdersGrid(ConnectionMaster);
                if (wantWindow)
                    ordersGrid.UsingPinnedCheckBox = true;
                ordersGrid.Orders = _orders;
                ordersGrid.Accounts = _accounts;
                ordersGrid.Broker = null;
                ordersGrid.Strategies = _strategies;

                // The local default file in DataDirectory wins. The shared copy under
                // SharedDefaultsRoot\AppNameInternal is tried only when the local file is missing.
                // Example: with DataDirectory C:\Data, the first path is C:\Data\ plus the layout
                // file name. If neither file exists, or the XML loads as null, the grid keeps its
                // built-in layout.
                string defaultLayoutFilePath    = GuiEnvironment.DataDirectory + @"\" + DEFAULT_ORDERS_LAYOUT_FILE;
                string userSharedLayoutFolder   = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_ORDERS_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                        ordersGrid.Restore(layout);
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                        ordersGrid.Restore(layout);
                }
                newWidget = ordersGrid;
            }
            //Accounts Grid
            else if (widgetType == BrokerManagerWidget.Accounts)
            {
                // The accounts grid gets only the shared accounts. When windowed, its pinned
                // option is a menu item rather than a check box.
                AccountsGrid accountsGrid = new AccountsGrid(ConnectionMaster);
                if (wantWindow)
                    accountsGrid.UsingPinnedMenuItem = true;
                accountsGrid.Accounts = _accounts;
                string defaultLayoutFilePath    = GuiEnvironment.DataDirectory + @"\" + DEFAULT_ACCOUNTS_LAYOUT_FILE;
                string userSharedLayoutFolder   = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_ACCOUNTS_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                        accountsGrid.Restore(layout);
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                        accountsGrid.Restore(layout);
                }
                newWidget = accountsGrid;
            }
            //Executions Grid
            else if (widgetType == BrokerManagerWidget.Executions)
            {
                // The executions grid gets executions, accounts and strategies, then the same
                // two-step default layout lookup.
                ExecutionsGrid executionsGrid = new ExecutionsGrid(ConnectionMaster);
                if (wantWindow)
                    executionsGrid.UsingPinnedCheckBox = true;
                executionsGrid.Executions = _executions;
                executionsGrid.Accounts = _accounts;
                executionsGrid.Strategies = _strategies;
                string defaultLayoutFilePath    = GuiEnvironment.DataDirectory + @"\" + DEFAULT_EXECUTIONS_LAYOUT_FILE;
                string userSharedLayoutFolder   = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_EXECUTIONS_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                        executionsGrid.Restore(layout);
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                        executionsGrid.Restore(layout);
                }
                newWidget = executionsGrid;
            }
            //Messages Grid
            else if (widgetType == BrokerManagerWidget.Messages)
            {
                // The messages grid gets only _messages. Its default layout comes from the
                // messages layout file.
                MessagesGrid messagesGrid = new MessagesGrid(ConnectionMaster);
                if (wantWindow)
                    messagesGrid.UsingPinnedCheckBox = true;
                messagesGrid.Messages = _messages;
                string defaultLayoutFilePath    = GuiEnvironment.DataDirectory + @"\" + DEFAULT_MESSAGES_LAYOUT_FILE;
                string userSharedLayoutFolder   = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_MESSAGES_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                        messagesGrid.Restore(layout);
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                        messagesGrid.Restore(layout);
                }
                newWidget = messagesGrid;
            }
            //Money Machine Messages Grid
            else if (widgetType == BrokerManagerWidget.MoneyMachineMessages)
            {
                // The Money Machine messages grid gets _moneyMachineMessages and the shared
                // accounts.
                MoneyMachineMessagesGrid moneyMachineMessagesGrid = new MoneyMachineMessagesGrid(ConnectionMaster);
                if (wantWindow)
                    moneyMachineMessagesGrid.UsingPinnedCheckBox = true;
                moneyMachineMessagesGrid.Messages = _moneyMachineMessages;
                moneyMachineMessagesGrid.Accounts = _accounts;
                string defaultLayoutFilePath    = GuiEnvironment.DataDirectory + @"\" + DEFAULT_MONEY_MACHINE_MESSAGES_LAYOUT_FILE;
                string userSharedLayoutFolder   = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_MONEY_MACHINE_MESSAGES_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                        moneyMachineMessagesGrid.Restore(layout);
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                        moneyMachineMessagesGrid.Restore(layout);
                }
                newWidget = moneyMachineMessagesGrid;
            }
            //Money Machine Treemap Chart
            else if (widgetType == BrokerManagerWidget.MoneyMachineTreemapChart)
            {
                // The treemap has no pinned option and no default layout file. AccountName is set
                // only when the caller passes one; otherwise the control keeps its own value.
                MoneyMachineTreemapControl moneyMachineTreemapControl = new MoneyMachineTreemapControl();
                if (accountName != null)
                    moneyMachineTreemapControl.AccountName = accountName;
                newWidget = moneyMachineTreemapControl;
            }
            //Trading Summary
            else if (widgetType == BrokerManagerWidget.Summary)
            {
                // The trading summary gets positions and accounts, then the same default layout
                // lookup.
                TradingSummary tradingSummary = new TradingSummary(ConnectionMaster);
                if (wantWindow)
                    tradingSummary.UsingPinnedCheckBox = true;
                tradingSummary.Positions = _positions;
                tradingSummary.Accounts = _accounts;
                string defaultLayoutFilePath    = GuiEnvironment.DataDirectory + @"\" + DEFAULT_SUMMARY_LAYOUT_FILE;
                string userSharedLayoutFolder   = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_SUMMARY_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                        tradingSummary.Restore(layout);
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                        tradingSummary.Restore(layout);
                }
                newWidget = tradingSummary;
            }
            //Positions Grid
            else if (widgetType == BrokerManagerWidget.Positions)
            {
                // The positions grid receives all six shared collections: positions, instruments,
                // executions, accounts, orders and strategies.
                PositionsGrid positionsGrid = new PositionsGrid(ConnectionMaster);
                if (wantWindow)
                    positionsGrid.UsingPinnedCheckBox = true;
                positionsGrid.Positions = _positions;
                positionsGrid.Instruments = _instruments;
                positionsGrid.Executions = _executions;
                positionsGrid.Accounts = _accounts;
                positionsGrid.Orders = _orders;
                positionsGrid.Strategies = _strategies;
                // Each handler is removed before it is added, so exactly one subscription of each
                // handler stays on this grid.
                positionsGrid.ModifyPosition -= new ModifyPositionHandler(positionsGrid_ModifyPosition);
                positionsGrid.ModifyPosition += new ModifyPositionHandler(positionsGrid_ModifyPosition);
                positionsGrid.ModifyPositionQuickButton -= new ModifyPositionQuickButtonHandler(positionsGrid_ModifyPositionQuickButton);
                positionsGrid.ModifyPositionQuickButton += new ModifyPositionQuickButtonHandler(positionsGrid_ModifyPositionQuickButton);
                positionsGrid.CreatePositionQuickButton -= new CreatePositionQuickButtonHandler(positionsGrid_CreatePositionQuickButton);
                positionsGrid.CreatePositionQuickButton += new CreatePositionQuickButtonHandler(positionsGrid_CreatePositionQuickButton);
                positionsGrid.CancelOrders -= new CancelOrdersHandler(positionsGrid_CancelOrders);
                positionsGrid.CancelOrders += new CancelOrdersHandler(positionsGrid_CancelOrders);
                positionsGrid.LimitOut -= new LimitOutHandler(positionsGrid_LimitOut);
                positionsGrid.LimitOut += new LimitOutHandler(positionsGrid_LimitOut);
                positionsGrid.PositionSubmited -= positionGrid_AddPosition;
                // Submitted positions go to positionGrid_AddPosition, which passes on only those
                // for a paper broker.
                positionsGrid.PositionSubmited += positionGrid_AddPosition;

                // The grid shows either the newer order entry control or the older one. Only the
                // one it shows is linked to this Robot.
                if (positionsGrid.ShowNewOrderEntryControl)
                {
                    LinkToOrderEntry2(positionsGrid.OrderEntryControl);
                }
                else
                {
                    LinkToOrderEntry(positionsGrid.OrderEntry);
                }


                string defaultLayoutFilePath = GuiEnvironment.DataDirectory + @"\" + DEFAULT_POSITIONS_LAYOUT_FILE;
                string userSharedLayoutFolder = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_POSITIONS_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                    {
                        positionsGrid.Restore(layout);
                    }
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                    {
                        positionsGrid.Restore(layout);
                    }
                }
                newWidget = positionsGrid;
            }
            //Trading Strategy Grid
            else if (widgetType == BrokerManagerWidget.TradingStrategies)
            {
                // The strategy grid gets strategies, positions and accounts. Its MessageSent and
                // user-change events are routed to this Robot's handlers, again removed before
                // being added.
                StrategyGrid strategyGrid = new StrategyGrid(ConnectionMaster);
                if (wantWindow)
                    strategyGrid.UsingPinnedMenuItem = true;
                strategyGrid.Strategies = _strategies;
                strategyGrid.Positions = _positions;
                strategyGrid.Accounts = _accounts;
                strategyGrid.MessageSent -= new RobotMessageSentHandler(strategyGrid_MessageSent);
                strategyGrid.MessageSent += new RobotMessageSentHandler(strategyGrid_MessageSent);
                strategyGrid.TradingStrategyUserChanged -= new TradingStrategyUserChangedHandler(StrategyGrid_TradingStrategyUserChanged);
                strategyGrid.TradingStrategyUserChanged += new TradingStrategyUserChangedHandler(StrategyGrid_TradingStrategyUserChanged);
                string defaultLayoutFilePath = GuiEnvironment.DataDirectory + @"\" + DEFAULT_STRATEGIES_LAYOUT_FILE;
                string userSharedLayoutFolder = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_STRATEGIES_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                    {
                        strategyGrid.Restore(layout);
                    }
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                    {
                        strategyGrid.Restore(layout);
                    }
                }
                newWidget = strategyGrid;
            }
            //Holly Grid
            else if (widgetType == BrokerManagerWidget.Holly && GuiEnvironment.HollyAIAllowed())
            {
                HollyGrid hollyGrid = new HollyGrid(ConnectionMaster);
                if (wantWindow)
                    hollyGrid.UsingPinnedMenuItem = true;
                hollyGrid.Accounts = _accounts;

                // The grid's long and short strategies become this Robot's HollyLongStrategy and
                // HollyShortStrategy, replacing any set by an earlier Holly grid.
                HollyLongStrategy = hollyGrid.LongStrategy;
                HollyShortStrategy = hollyGrid.ShortStrategy;

                string defaultLayoutFilePath = GuiEnvironment.DataDirectory + @"\" + DEFAULT_HOLLY_LAYOUT_FILE;
                string userSharedLayoutFolder = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_HOLLY_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                    {
                        hollyGrid.Restore(layout);
                    }
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                    {
                        hollyGrid.Restore(layout);
                    }
                }
                newWidget = hollyGrid;
            }
            //Calendar
            else if (widgetType == BrokerManagerWidget.Calendar)
            {
                // Calendar and PerformanceForm get no shared collections, only the pinned option
                // and a default layout.
                Calendar calendar = new Calendar();

                if (wantWindow)
                    calendar.UsingPinnedMenuItem = true;
                string defaultLayoutFilePath = GuiEnvironment.DataDirectory + @"\" + DEFAULT_CALENDAR_LAYOUT_FILE;
                string userSharedLayoutFolder = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_CALENDAR_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                    {
                        calendar.Restore(layout);
                    }
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                    {
                        calendar.Restore(layout);
                    }
                }
                newWidget = calendar;
            }
            //Performance
            else if (widgetType == BrokerManagerWidget.Performance)
            {
                PerformanceForm performance = new PerformanceForm();

                if (wantWindow)
                    performance.UsingPinnedMenuItem = true;
                string defaultLayoutFilePath = GuiEnvironment.DataDirectory + @"\" + DEFAULT_PERFORMANCE_LAYOUT_FILE;
                string userSharedLayoutFolder = ProductIdentity.Current.SharedDefaultsRoot;
                string userSharedDefaultFilePath = userSharedLayoutFolder + @"\" + GuiEnvironment.AppNameInternal + @"\" + DEFAULT_PERFORMANCE_LAYOUT_FILE;
                if (File.Exists(defaultLayoutFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(defaultLayoutFilePath);
                    if (layout != null)
                    {
                        performance.Restore(layout);
                    }
                }
                else if (File.Exists(userSharedDefaultFilePath))
                {
                    XmlNode layout = LayoutManager.Instance().GetXmlFromFile(userSharedDefaultFilePath);
                    if (layout != null)
                    {
                        performance.Restore(layout);
                    }
                }
                newWidget = performance;
            }
            //Profit Loss Summary or Detail
            else if (widgetType == BrokerManagerWidget.DailyProfitLossSummaryChart || widgetType == BrokerManagerWidget.DailyProfitLossDetailChart)
            {
                // The profit and loss chart is built as SUMMARY or DETAIL from widgetType, with
                // true as the second argument in both cases. It has no pinned option and no
                // default layout file.
                ChromiumProfitLossControl profitLoss;

                if (widgetType == BrokerManagerWidget.DailyProfitLossSummaryChart)
                {
                    profitLoss = new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.SUMMARY, true);
                }
                else
                {
                    profitLoss = new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.DETAIL, true);
                }

                // Positions, accounts and strategies are the same collection objects the grids
                // use.
                profitLoss.Positions = this._positions;
                profitLoss.Accounts = this._accounts;
                profitLoss.Strategies = _strategies;

                newWidget = profitLoss;
            }

            // wantWindow picks AddWidgetToForm; any other start type goes to AddWidgetToTITab.
            if (newWidget != null)
            {
                if (wantWindow)
                    AddWidgetToForm(newWidget, widgetType);
                else
                    AddWidgetToTITab(newWidget, widgetType);
            }
        }
        #endregion

        /// <summary>
        /// Checks an order against GuiEnvironment.OEPOrderMaximumDollars and OEPOrderMaximumShares.
        /// A limit of zero or less turns that check off, and a dollars or shares value of zero or
        /// less is not checked. reason stays empty when the order passes. Example: limits of 5,000
        /// dollars and 1,000 shares with an order of 6,000 dollars and 1,500 shares: both checks
        /// fail, the result is false, and reason holds both sentences.
        /// </summary>
        public static bool ValidateOrderMaximums(decimal dollars, decimal shares, out string reason)
        {
            var dollarsResult = true;
            var sharesResult = true;
            reason = "";

            if(GuiEnvironment.OEPOrderMaximumDollars > 0 && dollars > 0 
                && dollars > GuiEnvironment.OEPOrderMaximumDollars)
            {
                dollarsResult = false;
                // N2 formats with two decimals and group separators in the current culture, so
                // 6000 appears as 6,000.00 under en-US.
                reason += dollars.ToString("N2") + " Dollars exceeds Order Maximum of " + GuiEnvironment.OEPOrderMaximumDollars.ToString("N2") + ".";
            }
            if (GuiEnvironment.OEPOrderMaximumShares > 0 && shares > 0)
            {
                // A space separates the shares sentence from a dollars sentence written above.
                if(reason.Length > 0)
                {
                    reason += " ";
                }

                if(shares > GuiEnvironment.OEPOrderMaximumShares)
                {
                    sharesResult = false;
                    // N0 formats without decimals, so 1500 shares appears as 1,500 under en-US.
                    reason += shares.ToString("N0") + " Shares exceeds Order Maximum of " + GuiEnvironment.OEPOrderMaximumShares.ToString("N0") + ".";
                }
            }

            return dollarsResult && sharesResult;
        }
    }
}
