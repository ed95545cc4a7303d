/*
 * Tears down the Robot form before it closes and handles the form's tool and window menus.
 * PreCloseCleanup detaches every broker event handler and clears per-broker symbol tracking. It
 * then freezes each account's metadata, asks hosted tool controls to clean up, empties the order,
 * position and execution caches, and stops the timers and market-data subscription. Tool controls
 * are reached in two places: tab pages inside this form and standalone FormWithSingleControl
 * windows. The Windows menu is rebuilt every time it opens. Minimize-all records each window's
 * state, and show-all reads that record back to decide which windows to re-maximize.
 */
using CefSharp;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Speech.Synthesis;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using DalneVia;
using DalneVia.Clients.MarketData;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using static CyleNia.ServerConnection.TalkWithServer;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using static CyleNia.TIProData.TopListRequest;
using CyleNia.TIProGUI;
using CyleNia.XML;
using ConfigSrvPassword = CyleNia.ServerConnection.ConfigSrvPassword;
using Position = EvvoTia.Position;
using Size = System.Drawing.Size;
using SizeF = System.Drawing.SizeF;

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, Listener, IAcceptSymbolLinking,
       IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        /// <summary>
        /// Runs the shutdown steps in a fixed order: broker unhooking, account metadata, tool
        /// cleanup, cache clearing, then timers and market data. Tool cleanup therefore still sees
        /// populated order and position collections, because those are cleared only afterwards.
        /// </summary>
        private void PreCloseCleanup()
        {
            // Iterates a snapshot of the broker values, so changes to _brokerInterfaces made
            // during RobotClosing don't affect this loop.
            foreach (var broker in _brokerInterfaces.Values.ToList())
            {
                // RobotClosing is called while the handlers below are still attached, so any event
                // a broker raises while closing still reaches this form.
                broker.RobotClosing();
                // Unsubscribing stops brokers from calling back into a closing form, and drops the
                // delegate references the brokers hold to it.
                broker.Connected -= _broker_onConnected;
                broker.Disconnected -= _broker_onDisconnected;
                broker.AccountReceived -= _broker_AccountReceived;
                broker.AccountsComplete -= Broker_AccountsComplete;
                broker.MessageSent -= _broker_onMessageSent;
                broker.ExecutionReported -= _broker_onExecutionReceived;
                broker.CommissionReported -= Broker_CommissionReported;
                broker.AccountDownload -= Broker_AccountDownload;
                broker.OrderCreated -= _broker_onOrderCreated;
                broker.OrderUpdated -= _broker_onOrderUpdated;
                broker.PositionUpdated -= _broker_onPositionUpdated;
                broker.AccountUpdated -= _broker_onAccountUpdated;
                broker.PositionsEnd -= Broker_PositionsEnd;
                broker.ExecutionsEnd -= Broker_ExecutionsEnd;
                broker.OcaGroupReceived -= broker_OcaGroupReceived;
                broker.AllocationProfilesReceived -= Broker_AllocationProfilesReceived;

                // Only brokers that have an entry are touched; their symbol sets are emptied, but
                // the broker keys stay in the dictionaries.
                if (_historicalDataCompletedSymbols.ContainsKey(broker))
                    _historicalDataCompletedSymbols[broker].Clear();

                if (_historicalDataRequestedSymbols.ContainsKey(broker))
                    _historicalDataRequestedSymbols[broker].Clear();

                if (_startedMarketFeed.ContainsKey(broker))
                    _startedMarketFeed[broker].Clear();
            }

            // Iterates a snapshot of _accounts and passes each account together with its own
            // broker to FreezeRobotMetadata.
            foreach (var account in _accounts.ToList())
                FreezeRobotMetadata(account.Broker, account);

            // Lets every hosted tool release its resources before the shared collections below are
            // emptied.
            CallAllToolCleanup();

            // A pending yesterday-close request is cancelled through the send manager only when a
            // cancel token was kept for it.
            if (_yesterdayCloseRequestCancelToken != null)
                _sendManager.CancelMessage(_yesterdayCloseRequestCancelToken);

            _orders.Clear();
            _positions.Clear();
            _executions.Clear();
            _positionsByInstrument.Clear();
            _requestedYesterdayClose.Clear();

            // Each timer is stopped, unhooked, disposed and set to null, so Tick can't fire into a
            // closed form and a repeat call skips it.
            if (_dailyResetTimer != null)
            {
                _dailyResetTimer.Stop();
                _dailyResetTimer.Tick -= _dailyResetTimer_Tick;
                _dailyResetTimer.Dispose();
                _dailyResetTimer = null;
            }
            if (_advancedExitTimer != null)
            {
                _advancedExitTimer.Stop();
                _advancedExitTimer.Tick -= _advancedExitTimer_Tick;
                _advancedExitTimer.Dispose();
                _advancedExitTimer = null;
            }

            // The market-data client is touched only when Created reports it exists. Then the
            // "order-entry" source is unsubscribed and this form's trade/quote and
            // connection-failure callbacks are removed.
            if (MarketDataClient.Created)
            {
                MarketDataClient.Instance.UnsubscribeSource("order-entry");
                MarketDataClient.Instance.RemoveCallbacks(OnTradeQuote, OnConnectionFailed);
            }

            CloseMoneyMachineLaunchForm();
        }

        /// <summary>
        /// Calls Cleanup on every tool that implements ICleanup, first in this form's tab pages and
        /// then in open single-control windows. Disposed windows are skipped, and the window list
        /// is a snapshot so forms closing during Cleanup don't disturb the loop.
        /// </summary>
        private void CallAllToolCleanup()
        {
            //  Call any ICleanup's in our main form.
            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                // Tools that don't implement ICleanup are left alone.
                if (tab.TheControl is ICleanup cleanup)
                    cleanup.Cleanup();
            }

            //  Call ICleanup's in all FormWithSingleControl forms.
            foreach (var winForm in Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList())
            {
                if (winForm.TheControl is ICleanup cleanup)
                    cleanup.Cleanup();
            }
        }

        /// <summary>
        /// Notifies every IConnectionClosed tool in three passes: tab pages in this form,
        /// single-control windows, and OrderEntryForm windows. OrderEntryForm implements
        /// IConnectionClosed itself, so each open, undisposed one is notified directly.
        /// </summary>
        private void CallAllToolConnectionClosed()
        {
            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tab.TheControl is IConnectionClosed connectionClosed)
                    connectionClosed.ConnectionClosed();
            }

            foreach (var winForm in Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList())
            {
                if (winForm.TheControl is IConnectionClosed connectionClosed)
                    connectionClosed.ConnectionClosed();
            }

            foreach (var winForm in Application.OpenForms.OfType<OrderEntryForm>().Where(x => !x.IsDisposed).ToList())
            {
                IConnectionClosed connectionClosed = winForm;
                if (connectionClosed != null) connectionClosed.ConnectionClosed();
            }
        }

        /// <summary>
        /// Switches debugging on for every connected broker interface; the handler below switches
        /// it off the same way.
        /// </summary>
        private void turnOnLighspeedDebuggingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (var broker in _brokerInterfaces.Values.ToList())
                broker.ChangeDebugStatus(true);
        }

        private void turnOffDebuggingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (var broker in _brokerInterfaces.Values.ToList())
                broker.ChangeDebugStatus(false);
        }

        /// <summary>
        /// The plain menu handlers open a broker manager widget as a tab in this form; the handlers
        /// whose names end in "1" open the same widgets as separate windows.
        /// </summary>
        private void tradingSummaryTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Summary, BrokerManagerWidgetStartType.Tab);
        }

        private void strategiesGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Strategies, BrokerManagerWidgetStartType.Tab);
        }

        private void positionsGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Positions, BrokerManagerWidgetStartType.Tab);
        }

        private void ordersGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Orders, BrokerManagerWidgetStartType.Tab);
        }

        /// <summary>
        /// Opens or creates the strategy tab and edits the first matching chart strategy. For a buy
        /// this is the first strategy with Long and ChartLongStrategy set; for a sell, the first
        /// with Long clear and ChartShortStrategy set. If no strategy matches, or no grid is found,
        /// nothing is edited.
        /// </summary>
        public void EditDefaultChartStrategy(bool isBuy)
        {
            StrategyGrid grid = OpenChartStrategyTab();
            if (grid != null)
            {
                List<TradingStrategy> buyStrategies = UserStrategies.ToList().Where(x => x.Long && x.ChartLongStrategy).ToList();
                List<TradingStrategy> sellStrategies = UserStrategies.ToList().Where(x => !x.Long && x.ChartShortStrategy).ToList();

                if (isBuy && buyStrategies.Count > 0)
                    grid.EditChartTradingStrategy(buyStrategies[0]);
                else if (!isBuy && sellStrategies.Count > 0)
                    grid.EditChartTradingStrategy(sellStrategies[0]);
            }
        }

        /// <summary>
        /// Returns the StrategyGrid from the strategy tab, creating the tab through StartWidget
        /// when none exists. The result is null if no tab exists even after that, or if the tab's
        /// control is not a StrategyGrid.
        /// </summary>
        public StrategyGrid OpenChartStrategyTab()
        {
            TITabPageWithSingleControl tabControl = ReturnStrategy();
            StrategyGrid grid = null;

            if (tabControl == null)
            {
                StartWidget(BrokerManagerWidget.Strategies, BrokerManagerWidgetStartType.Tab);
                // Searches again because StartWidget returns nothing; the new tab is found only if
                // StartWidget added it to this form.
                tabControl = ReturnStrategy();
            }

            if (tabControl != null)
            {
                grid = tabControl.TheControl as StrategyGrid;

                int counter = 0;
                int found = 0;

                // Finds the tab's zero-based position in _childControls; for example, if it is the
                // third child, found becomes 2 and SetDocumentFocus receives "2". If the tab isn't
                // in the list, found stays 0.
                foreach (TITabPageWithSingleControl child in _childControls)
                {
                    if (tabControl == child)
                        found = counter;
                    counter++;
                }

                //  Make sure the strategy tab is visible to the user.
                if (_childControls.Count >= found)
                    SetDocumentFocus(found.ToString());
            }

            return grid;
        }

        /// <summary>
        /// Returns the first tab page in this form whose control is a StrategyGrid, or null.
        /// Strategy grids open as separate windows are not found here.
        /// </summary>
        private TITabPageWithSingleControl ReturnStrategy()
        {
            TITabPageWithSingleControl result = null;

            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tab.TheControl is StrategyGrid grid)
                {
                    result = tab;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Opens a new TradeEntry form filled with this form's accounts, strategies, OCA groups,
        /// instruments and positions, and routes its strategy signals to
        /// entryForm_TradeSignalInitiated.
        /// </summary>
        private void orderEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var entryForm = new TradeEntry(string.Empty)
            {
                Accounts = _accounts,
                Strategies = _strategies,
                OcaGroups = _ocaGroups,
                Instruments = _instruments,
                Positions = _positions
            };
            // Removing before adding leaves the handler attached exactly once on this form.
            entryForm.TradeStrategySignalInitiated -= entryForm_TradeSignalInitiated;
            entryForm.TradeStrategySignalInitiated += entryForm_TradeSignalInitiated;
            entryForm.Show();
        }

        private void messagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Messages, BrokerManagerWidgetStartType.Tab);
        }

        private void executionsGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Executions, BrokerManagerWidgetStartType.Tab);
        }

        private void strategiesGridToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Strategies, BrokerManagerWidgetStartType.Window);
        }

        private void positionsGridToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Positions, BrokerManagerWidgetStartType.Window);
        }

        private void ordersGridToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Orders, BrokerManagerWidgetStartType.Window);
        }

        private void messagesGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Messages, BrokerManagerWidgetStartType.Window);
        }

        private void executionsGridToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Executions, BrokerManagerWidgetStartType.Window);
        }

        private void tradingSummaryTabToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Summary, BrokerManagerWidgetStartType.Window);
        }

        /// <summary>
        /// Changes a window's state through the Win32 window placement rather than the WindowState
        /// property. Only showCmd is replaced, so the saved restore bounds read by
        /// GetWindowPlacement are written back unchanged.
        /// </summary>
        private void ChangeWindowState(Form form, FormWindowState formWindowState)
        {
            var placement = new NativeMethods.WINDOWPLACEMENT();
            NativeMethods.GetWindowPlacement(form.Handle, ref placement);

            if (formWindowState == FormWindowState.Maximized)
            {
                placement.showCmd = NativeMethods.SW_SHOWMAXIMIZED;
            }
            else if (formWindowState == FormWindowState.Minimized)
            {
                placement.showCmd = NativeMethods.SW_SHOWMINIMIZED;
            }
            else if (formWindowState == FormWindowState.Normal)
            {
                placement.showCmd = NativeMethods.SW_NORMAL;
            }
            else
            {
                placement.showCmd = NativeMethods.SW_RESTORE;
            }

            NativeMethods.SetWindowPlacement(form.Handle, ref placement);
        }

        /// <summary>
        /// Hands the AI strategy names to every PositionsGrid and ChromiumProfitLossControl, both
        /// in this form's tabs and in undisposed single-control windows. Other tool types are
        /// ignored.
        /// </summary>
        public void UpdateAIStrategyList(List<string> aiStrategyList)
        {
            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tab.TheControl is PositionsGrid positionsGrid)
                    positionsGrid.AIStrategies = aiStrategyList;
                else if (tab.TheControl is ChromiumProfitLossControl profitLoss)
                    profitLoss.AIStrategies = aiStrategyList;
            }

            foreach (var winForm in Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList())
            {
                if (winForm.TheControl is PositionsGrid positionsGrid)
                    positionsGrid.AIStrategies = aiStrategyList;
                else if (winForm.TheControl is ChromiumProfitLossControl profitLoss)
                    profitLoss.AIStrategies = aiStrategyList;
            }
        }

        /// <summary>
        /// Rebuilds _handleWindowStateList from scratch with one handle/state entry for each
        /// undisposed open form other than this one. This form's own state goes to _lastWindowState
        /// instead. The entries are filled through the shared _windowStateList field before each
        /// Add.
        /// </summary>
        private void SaveWindowStateList()
        {
            _handleWindowStateList.Clear();

            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (form != this)
                {
                    _windowStateList.handle = form.Handle;
                    _windowStateList.windowState = form.WindowState;
                    _handleWindowStateList.Add(_windowStateList);
                }
                else
                {
                    _lastWindowState = WindowState;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole Windows drop-down each time it opens, so window titles, minimized
        /// markers, link channel checks and toggle states reflect the moment of opening. Items are
        /// added in this order: show/minimize all, symbol linking, a separator, one item per open
        /// robot window, then the toggles and save commands.
        /// </summary>
        private void windowsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            var xmlConfig = GuiEnvironment.XmlConfig;

            windowsToolStripMenuItem.DropDown.Items.Clear();
            // Created up front but added only after the window list, and only if at least one
            // window was listed.
            ToolStripSeparator ts1 = new ToolStripSeparator();

            var phrases = XmlHelper.Node(XmlHelper.Node(xmlConfig, "WINDOWS_MENU"), "PHRASES");

            //  --------- Show/Minimize Windows ---------

            var bringAllUpToolStripMenuItem = new ToolStripMenuItem();
            bringAllUpToolStripMenuItem.Text = "Show Brokerage Plus Windows";
            // Restores robot windows in two passes, skipping this form, the TIPRO_IS_RUNNING
            // window and forms FormIsRobotWindow rejects. The first pass re-maximizes minimized
            // forms whose saved state was Maximized; the second restores non-maximized forms to
            // normal. For example, if A was maximized and B normal when minimize-all ran, A is
            // maximized again and B returns to normal size. The saved list is then refreshed.
            bringAllUpToolStripMenuItem.Click += (sender1, e1) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form != this && form.WindowState == FormWindowState.Minimized && form.Text != GuiEnvironment.TIPRO_IS_RUNNING && FormIsRobotWindow(form))
                    {
                        foreach (var windowState in _handleWindowStateList)
                        {
                            if (windowState.handle == form.Handle && windowState.windowState == FormWindowState.Maximized)
                            {
                                ChangeWindowState(form, FormWindowState.Maximized);
                                form.BringToFront();
                            }
                        }
                    }
                }
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form != this && form.WindowState != FormWindowState.Maximized && form.Text != GuiEnvironment.TIPRO_IS_RUNNING && FormIsRobotWindow(form))
                    {
                        ChangeWindowState(form, FormWindowState.Normal);
                        form.BringToFront();
                    }
                }

                BringToFront();
                SaveWindowStateList();
            };
            this.windowsToolStripMenuItem.DropDown.Items.Add(bringAllUpToolStripMenuItem);

            var minimizeAllWindowsToolStripMenuItem = new ToolStripMenuItem();
            minimizeAllWindowsToolStripMenuItem.Text = "Minimize Brokerage Plus Windows";
            // Saves the window states before minimizing anything, so show-all can later tell which
            // windows were maximized.
            minimizeAllWindowsToolStripMenuItem.Click += (sender1, e1) =>
            {
                GuiEnvironment.RecordUseCase("Main.Windows.MinimizeAll", sendManager: _sendManager);

                SaveWindowStateList();

                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form != this && form.Text != GuiEnvironment.TIPRO_IS_RUNNING && FormIsRobotWindow(form))
                        ChangeWindowState(form, FormWindowState.Minimized);
                }
            };
            this.windowsToolStripMenuItem.DropDown.Items.Add(minimizeAllWindowsToolStripMenuItem);

            //  --------- Symbol Linking Channels ---------

            var linkingItem = new ToolStripMenuItem();
            linkingItem.Text = "Symbol Linking";
            linkingItem.DropDown.Items.Clear();

            // True when this form has no dock window ID; in that case the dock-window channel is
            // left out of the channel list.
            var isDockableWindow = string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(this));

            foreach (var channel in SymbolLinkChannels.Channels)
            {
                if (channel.Key != SymbolLinkChannels.DockWindowChannel || !isDockableWindow)
                {
                    // Each item's click sets its own channel, because the lambda captures that
                    // iteration's key.
                    ToolStripMenuItem channelItem = new ToolStripMenuItem(channel.Key, null, (a, b) => SetLinkChannel(channel.Key));
                    channelItem.BackColor = channel.Value;
                    // The text color is derived from the channel color through
                    // GradientInfo.AltColor, and the item is checked when it is the form's current
                    // link channel.
                    Color fontColor = GradientInfo.AltColor(channel.Value);
                    channelItem.ForeColor = fontColor;
                    channelItem.Checked = _linkChannel == channel.Key;
                    linkingItem.DropDown.Items.Add(channelItem);
                }
            }
            this.windowsToolStripMenuItem.DropDown.Items.Add(linkingItem);

            //  --------- Other Windows ---------

            ToolStripSeparator ts = new ToolStripSeparator();
            this.windowsToolStripMenuItem.DropDown.Items.Add(ts);

            int foundWindows = 0;

            // Lists every visible, undisposed robot window except this one; hidden forms get no
            // entry.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (form != this && form.Visible && FormIsRobotWindow(form))
                {
                    // Keeps the form in a local so each item's click handler restores the window
                    // that item was built for.
                    var saveForm = form;
                    var menuItem = new ToolStripMenuItem();
                    menuItem.ImageScaling = ToolStripItemImageScaling.None;
                    menuItem.Text = form.Text;

                    //  Some dialogs will not configure the window text unless they're opened first.  For those dialogs, we'll need custom text.
                    if (menuItem.Text == "")
                    {
                        if (form.GetType() == typeof(AlertForm))
                            menuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "ALERT_WINDOW"), "TEXT", "***");
                        else if (form.GetType() == typeof(TopListForm))
                            menuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "TOP_LIST_WINDOW"), "TEXT", "***");
                    }

                    //  If a form is minimized, wrap the title in '(' and ')' so the user understands that the window is minimized, and that clicking on it
                    //  will cause it to be restored to normal size, and brought to the front.
                    if (form.WindowState == FormWindowState.Minimized)
                        menuItem.Text = $"({menuItem.Text})";

                    // Clicking restores the window to normal size even if it was maximized, then
                    // brings it to the front.
                    menuItem.Click += (sender1, e1) =>
                    {
                        GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", sendManager: _sendManager);

                        ChangeWindowState(saveForm, FormWindowState.Normal);
                        saveForm.BringToFront();
                    };

                    // The icon is scaled to 16×16, and ImageScaling None keeps it at that size in
                    // the menu.
                    if (form.Icon != null)
                        menuItem.Image = new Icon(form.Icon, 16, 16).ToBitmap();

                    this.windowsToolStripMenuItem.DropDown.Items.Add(menuItem);

                    foundWindows++;
                }
            }

            if (foundWindows > 0)
            {
                this.windowsToolStripMenuItem.DropDown.Items.Add(ts1);
            }
            if (this.windowsToolStripMenuItem.DropDown.Items.Count == 2)
            {
                var noOtherWindows = new ToolStripMenuItem();
                noOtherWindows.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, @"NONE"), @"TEXT", "***");
                noOtherWindows.Enabled = false;
                this.windowsToolStripMenuItem.DropDown.Items.Add(noOtherWindows);
            }

            // CheckOnClick flips Checked before the Click event is raised, so this handler and the
            // two toggle handlers below read the new value.
            var pinnedToolStripMenuItem = new ToolStripMenuItem();
            pinnedToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            pinnedToolStripMenuItem.CheckOnClick = true;
            pinnedToolStripMenuItem.Checked = _pinned;
            pinnedToolStripMenuItem.Text = "Pinned";
            pinnedToolStripMenuItem.Click += (sender1, e1) =>
            {
                _pinned = pinnedToolStripMenuItem.Checked;
            };
            this.windowsToolStripMenuItem.DropDown.Items.Add(pinnedToolStripMenuItem);

            var showProfitContinuumToolStripMenuItem = new ToolStripMenuItem();
            showProfitContinuumToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            showProfitContinuumToolStripMenuItem.CheckOnClick = true;
            showProfitContinuumToolStripMenuItem.Checked = _showProfitContinuum;
            showProfitContinuumToolStripMenuItem.Text = "Show Profit Continuum";
            // The flag is always updated, but visibility is applied only when the profit continuum
            // control exists.
            showProfitContinuumToolStripMenuItem.Click += (sender1, e1) =>
            {
                _showProfitContinuum = showProfitContinuumToolStripMenuItem.Checked;
                if (_profitContinuum != null)
                    _profitContinuum.Visible = _showProfitContinuum;
            };
            this.windowsToolStripMenuItem.DropDown.Items.Add(showProfitContinuumToolStripMenuItem);

            var privacyToolStripMenuItem = new ToolStripMenuItem();
            privacyToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            privacyToolStripMenuItem.CheckOnClick = true;
            privacyToolStripMenuItem.Checked = _privacyMode;
            privacyToolStripMenuItem.Text = "Privacy Mode";
            // Stores the new privacy flag, then calls ApplyPrivacyMode so the change takes effect
            // immediately.
            privacyToolStripMenuItem.Click += (sender1, e1) =>
            {
                _privacyMode = privacyToolStripMenuItem.Checked;
                ApplyPrivacyMode();
            };
            this.windowsToolStripMenuItem.DropDown.Items.Add(privacyToolStripMenuItem);

            var saveToCloudToolStripMenuItem = new ToolStripMenuItem();
            saveToCloudToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            saveToCloudToolStripMenuItem.Text = "Save To Cloud...";
            saveToCloudToolStripMenuItem.Click += SaveToCloudToolStripMenuItem_Click;
            // A separator sets the save commands apart from the toggles above them.
            this.windowsToolStripMenuItem.DropDown.Items.Add(new ToolStripSeparator());
            this.windowsToolStripMenuItem.DropDown.Items.Add(saveToCloudToolStripMenuItem);

            var saveAsDefaultToolStripMenuItem = new ToolStripMenuItem();
            saveAsDefaultToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            saveAsDefaultToolStripMenuItem.Text = "Save as Default";
            saveAsDefaultToolStripMenuItem.Click += SaveAsDefaultToolStripMenuItem_Click;
            this.windowsToolStripMenuItem.DropDown.Items.Add(saveAsDefaultToolStripMenuItem);
        }
    }
}
