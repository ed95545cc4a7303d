/*
 * Charts one day's profit and loss inside a WinForms control, either as a single summary series or
 * as detail lines keyed by symbol and account. Drawing goes to a Chromium page through JavaScript
 * calls, or to an MS Chart column series when no valid browser is obtained. Points are kept in two
 * cache lists with a Shown flag. Add and update calls store a point and draw it only once the page
 * has loaded and the control is visible; the load, visibility and timer handlers later send
 * whatever is still unshown. With data processing on, a ProfitLossChartData object holds the
 * positions, accounts, strategies and filter choices that the context menu edits and Save and
 * Restore persist.
 */
using CefSharp;
using CefSharp.DevTools.Page;
using CefSharp.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.WelcomeScreen;
using CyleNia.XML;

namespace EvvoTia
{
    public class ChromiumProfitLossControl : UserControl, IRobotSaveable, ICleanup
    {
        /// <summary>
        /// SUMMARY selects the summary URL, the summary cache and the filter menus; DETAIL selects
        /// the detail URL and per-line commands keyed by symbol and account.
        /// </summary>
        public enum ProfitLossType
        {
            SUMMARY,
            DETAIL
        }

        /// <summary>
        /// These defaults are passed as the fallback when the constructor reads both URLs from the
        /// BROKERAGE_PLUS_SETTINGS node of the global settings.
        /// </summary>
        private string _dailyProfitLossSummaryURL = "https://charts.example/positions/dailyprofitlosssummary.html";
        private string _dailyProfitLossDetailURL = "https://charts.example/positions/dailyprofitlossdetail.html";

        /// <summary>
        /// Found once at construction; NewChart reads its link channel and dock window ID from it.
        /// </summary>
        private Robot _theRobot;
        private bool _lightMode;
        private ProfitLossType _profitLossType;
        /// <summary>
        /// Created only when the constructor gets addDataProcessing true, so the Positions,
        /// Accounts, Strategies and AIStrategies accessors and every filter method need that mode.
        /// </summary>
        private ProfitLossChartData _profitLossChartData;
        private bool _addDataProcessing;
        /// <summary>
        /// Raised by the filter check handlers and consumed only when the context menu closes, so
        /// several toggles in one menu session cause a single cache clear.
        /// </summary>
        private bool _positionFiltersChanged = false;
        /// <summary>
        /// Set only by Restore from AI_STRATEGY_COUNT; while it is 0 and AI strategies exist, each
        /// strategy menu rebuild checks every AI strategy and adds it to the selection.
        /// </summary>
        private int _aiStrategyCount;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer addTimer;
        private ContextMenuStrip contextMenuStrip1;
        private Chart chart1;
        /// <summary>
        /// The one column series used in fallback mode; Cleanup sets it to null, and every MS Chart
        /// branch tests it first, so later add calls draw nothing.
        /// </summary>
        private Series msChartSeries;
        private ToolStripMenuItem showChromeDevToolsToolStripMenuItem;
        private ToolStripMenuItem lightModeToolStripMenuItem;
        private ToolStripMenuItem pinnedToolStripMenuItem;
        private ToolStripMenuItem filtersToolStripMenuItem;
        private ToolStripMenuItem accountToolStripMenuItem;
        private ToolStripMenuItem strategyToolStripMenuItem;
        private ToolStripMenuItem typeToolStripMenuItem;

        /// <summary>
        /// Supplied by BrowserManager and possibly invalid; most methods test IsValidWebBrowser and
        /// otherwise use the MS Chart branch.
        /// </summary>
        private ChromiumWebBrowser _webBrowser;
        /// <summary>
        /// Replaces Chromium's own right-click menu with this control's WinForms context menu.
        /// </summary>
        internal class MenuHandler : IContextMenuHandler
        {
            private ChromiumProfitLossControl _chromiumProfitLossControl;

            public MenuHandler(ChromiumProfitLossControl chromiumProfitLossControl)
            {
                _chromiumProfitLossControl = chromiumProfitLossControl;
            }

            /// <summary>
            /// Returning false leaves the menu to CefSharp's default handling, which finds an empty
            /// model because OnBeforeContextMenu cleared it.
            /// </summary>
            bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
            {
                return false;
            }

            void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
            {
                // Emptying the model stops Chromium from showing its own items; the WinForms strip
                // is opened at the cursor in its place.
                model.Clear();
                _chromiumProfitLossControl.ShowContextMenu();
            }

            /// <summary>
            /// No Chromium menu commands are handled here, since the model never holds any.
            /// </summary>
            bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                return false;
            }

            void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
            {
            }
        }

        /// <summary>
        /// Set in OnIsBrowserInitializedChanged; scripts that need a live page check it together
        /// with _pageLoaded.
        /// </summary>
        private bool _webBrowserIsInitialized = false;
        /// <summary>
        /// Set when a page load finishes, or at once in MS Chart mode; every add method returns
        /// early while it is false, leaving points unshown in the cache for a later replay.
        /// </summary>
        private bool _pageLoaded = false;
        private bool _usingPinnedMenuItem = false;

        /// <summary>
        /// Each point's Shown flag records whether it has been sent to the chart; every replay
        /// sends only the unshown ones.
        /// </summary>
        private List<ProfitLossSummaryDataPoint> _profitLossSummaryDataPoints = new List<ProfitLossSummaryDataPoint>();
        private List<ProfitLossDetailDataPoint> _profitLossDetailDataPoints = new List<ProfitLossDetailDataPoint>();

        /// <summary>
        /// Steps run in order: filters are built only in data-processing mode, the URLs are read
        /// before InitializeChromium requests a browser for them, and the browser's validity then
        /// decides between the Chromium page and the MS Chart fallback.
        /// </summary>
        public ChromiumProfitLossControl(ProfitLossType profitLossType, bool addDataProcessing = false)
        {
            InitializeComponent();

            // Applies the field's default of false, which hides the Pinned menu item until a
            // caller turns it on.
            UsingPinnedMenuItem = _usingPinnedMenuItem;

            _profitLossType = profitLossType;
            _addDataProcessing = addDataProcessing;

            if (_addDataProcessing)
            {
                _profitLossChartData = new ProfitLossChartData(this, profitLossType);
                // Only the Types submenu can be built now; the Accounts and Strategies submenus
                // wait for their setters to supply lists.
                SetupTypePositionFilters();
            }

            _dailyProfitLossSummaryURL = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "DAILY_PROFIT_LOSS_SUMMARY_URL", _dailyProfitLossSummaryURL);
            _dailyProfitLossDetailURL = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "DAILY_PROFIT_LOSS_DETAIL_URL", _dailyProfitLossDetailURL);

            _theRobot = RobotUtils.FindExistingRobotForm();

            // A click inside the web page body closes the WinForms context menu through this
            // action. The action is keyed by this control's Handle, which Cleanup uses to remove
            // it, and reading Handle creates the window handle if it does not exist yet.
            GuiEnvironment.ProfitLossWebBodyMouseClickActions.Add(new WebBodyClickAction { ClickAction = () => { CloseContextMenu(); }, Handle = Handle });

            // Must follow the URL reads, because the browser is requested with the URL for the
            // current ProfitLossType.
            InitializeChromium();

            if (_webBrowser.IsValidWebBrowser())
            {
                // show the chromium browser
                Controls.Add(_webBrowser);

                // The dev tools menu item is shown only in development mode and only when a
                // browser exists to inspect.
                if (GuiEnvironment.DevelopmentMode)
                {
                    showChromeDevToolsToolStripMenuItem.Visible = true;
                }
            }
            else
            {
                // show the ms chart....
                lightModeToolStripMenuItem.Visible = false;

                // There is no page to wait for in fallback mode, so _pageLoaded is set at once and
                // add calls write straight to the series.
                Controls.Add(chart1);
                _pageLoaded = true;

                chart1.Dock = DockStyle.Fill;

                // Posted to the UI thread so the cached points are drawn after the constructor
                // returns. NewChart sends nothing here because its scripts need a valid browser.
                // If the control is still hidden, the cache methods return early and points wait
                // for a later replay.
                MiscHelper.BeginInvokeIfRequired(this, () =>
                {
                    NewChart();

                    if (_profitLossType == ProfitLossType.SUMMARY)
                    {
                        AddProfitLossSummaryDataPointsFromCache();
                    }
                    else if (_profitLossType == ProfitLossType.DETAIL)
                    {
                        AddProfitLossDetailDataPointsFromCache();
                    }
                });
            }

            // Sets the control's Text for either type; navigation happens only when a valid
            // browser exists.
            LoadChartURL();
        }

        /// <summary>
        /// Passes straight through to the chart data and needs addDataProcessing mode, because
        /// otherwise _profitLossChartData is null.
        /// </summary>
        public BindingListWithRemoving<Position> Positions
        {
            get { return _profitLossChartData.Positions; }
            set
            {
                _profitLossChartData.Positions = value;
            }
        }

        /// <summary>
        /// Setting the list rebuilds the account submenu. Removing the handler before adding it
        /// leaves exactly one subscription if the same list is assigned twice.
        /// </summary>
        public System.ComponentModel.BindingList<Account> Accounts
        {
            get { return _profitLossChartData.Accounts; }
            set
            {
                _profitLossChartData.Accounts = value;
                SetupAccountPositionFilters();
                _profitLossChartData.Accounts.ListChanged -= Accounts_ListChanged;
                _profitLossChartData.Accounts.ListChanged += Accounts_ListChanged;
            }
        }

        /// <summary>
        /// Changes to AccountValue alone skip the rebuild. Adds, removes and resets carry a null
        /// PropertyDescriptor, and changes to other properties carry other names, so both rebuild
        /// the submenu.
        /// </summary>
        private void Accounts_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (e.PropertyDescriptor == null || e.PropertyDescriptor.DisplayName != "AccountValue")
            {
                SetupAccountPositionFilters();
            }
        }

        /// <summary>
        /// Same wiring as Accounts, but every list change rebuilds the strategy submenu.
        /// </summary>
        public System.ComponentModel.BindingList<TradingStrategy> Strategies
        {
            get { return _profitLossChartData.Strategies; }
            set { 
                _profitLossChartData.Strategies = value;
                SetupStrategyPositionFilters();
                _profitLossChartData.Strategies.ListChanged -= Strategies_ListChanged;
                _profitLossChartData.Strategies.ListChanged += Strategies_ListChanged;
            }
        }

        private void Strategies_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            SetupStrategyPositionFilters();
        }

        /// <summary>
        /// A plain List raises no change events, so AI strategies reach the menu only when this
        /// setter runs.
        /// </summary>
        public List<string> AIStrategies
        {
            get { return _profitLossChartData.AIStrategies; }
            set
            {
                _profitLossChartData.AIStrategies = value;
                SetupStrategyPositionFilters();
            }
        }

        /// <summary>
        /// Updates the field and the checkmark only; the page is redrawn in the new mode only by
        /// the menu click path through SetBarChartLightMode.
        /// </summary>
        public bool LightMode
        {
            get { return _lightMode; }
            set
            {
                _lightMode = value;
                lightModeToolStripMenuItem.Checked = _lightMode;
            }
        }

        public ProfitLossType ProfitLossTypeSetting { get { return _profitLossType; } }

        /// <summary>
        /// Meaningful only for DETAIL with chart data; otherwise the getter returns "" and the
        /// setter ignores the value, so Save writes "" for summary charts.
        /// </summary>
        public string Symbol
        {
            get
            {
                if (_profitLossType == ProfitLossType.DETAIL && _profitLossChartData != null)
                {
                    return _profitLossChartData.Symbol;
                }
                return "";
            }
            set
            {
                if (_profitLossType == ProfitLossType.DETAIL && _profitLossChartData != null)
                {
                    _profitLossChartData.Symbol = value;
                }
            }
        }

        /// <summary>
        /// Follows the same DETAIL-only rule as Symbol.
        /// </summary>
        public string AccountName
        {
            get
            {
                if (_profitLossType == ProfitLossType.DETAIL && _profitLossChartData != null)
                {
                    return _profitLossChartData.AccountName;
                }
                return "";
            }
            set
            {
                if (_profitLossType == ProfitLossType.DETAIL && _profitLossChartData != null)
                {
                    _profitLossChartData.AccountName = value;
                }
            }
        }

        private bool _pinned = false;

        /// <summary>
        /// Setting true checks the menu item, but setting false changes only the field and leaves
        /// the checkmark as it was.
        /// </summary>
        public bool Pinned
        {
            get { return _pinned; }
            set
            {
                _pinned = value;
                if (_pinned)
                {
                    pinnedToolStripMenuItem.Checked = true;
                }
            }
        }

        /// <summary>
        /// Controls whether the Pinned item appears in the context menu at all.
        /// </summary>
        public bool UsingPinnedMenuItem
        {
            get { return _usingPinnedMenuItem; }
            set
            {
                _usingPinnedMenuItem = value;
                if (_usingPinnedMenuItem)
                {
                    pinnedToolStripMenuItem.Visible = true;
                }
                else
                {
                    pinnedToolStripMenuItem.Visible = false;
                }
            }
        }

        /// <summary>
        /// get the snapshot of the chromium browser
        /// </summary>
        public Bitmap GetBitmap()
        {
            // Captures the current page as PNG bytes and turns them into a Bitmap. It needs the
            // Chromium browser, because the MS Chart fallback has no screenshot path.
            Bitmap bmp = null;

            byte[] responseData = new byte[] { };
            // Running the await on a thread-pool thread means blocking on Result below does not
            // wait for a continuation queued back to the calling UI thread.
            var cSharpTask = Task.Run(async () =>
            {
                return await _webBrowser?.CaptureScreenshotAsync(CaptureScreenshotFormat.Png);
            });
            responseData = cSharpTask.Result;

            // A Bitmap made from a stream needs that stream to stay open, so the image is copied
            // into an independent Bitmap before the stream and the temporary image are disposed.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(responseData))
            using (Bitmap image = new Bitmap(ms))
            {
                bmp = new Bitmap(image);
            }
            return bmp;
        }

        /// <summary>
        /// Rebuilds the account submenu on the UI thread, for summary charts only. An empty
        /// selection counts as the first build: every account is checked and added. For example,
        /// with accounts A and B and nothing selected, the selection becomes {A, B}. If account C
        /// appears later, the selection is not empty, so C starts unchecked and unselected.
        /// </summary>
        private void SetupAccountPositionFilters()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                if (_profitLossType == ProfitLossType.SUMMARY)
                {
                    bool anyFiltersExist = _profitLossChartData.SelectedAccountNames.Count > 0;
                    // AutoClose is off so several accounts can be toggled without the submenu
                    // closing; CloseContextMenu and the sibling click handlers close it instead.
                    accountToolStripMenuItem.DropDown.AutoClose = false;
                    // Clearing drops the old items along with their handlers before the list is
                    // rebuilt from the current accounts.
                    accountToolStripMenuItem.DropDownItems.Clear();

                    foreach (Account account in Accounts.ToList())
                    {
                        // The menu shows PrivacyName while Tag holds Name, which is the key stored
                        // in the selection. Checked is set before CheckedChanged is attached, so
                        // building the menu never triggers the handler.
                        ToolStripMenuItem item = new ToolStripMenuItem { Text = account.PrivacyName, CheckOnClick = true, Checked = (anyFiltersExist) ? _profitLossChartData.SelectedAccountNames.Contains(account.Name) : true, Tag = account.Name };
                        item.CheckedChanged += AccountToolStripMenuItem_CheckedChanged;
                        accountToolStripMenuItem.DropDownItems.Add(item);
                        if (!anyFiltersExist && !_profitLossChartData.SelectedAccountNames.Contains(account.Name))
                        {
                            _profitLossChartData.SelectedAccountNames.Add(account.Name);
                        }
                    }
                }
            });

        }

        /// <summary>
        /// Keeps the selection in step with the checkmark without duplicates, then flags the change
        /// so the menu's Closed handler can act on it once.
        /// </summary>
        private void AccountToolStripMenuItem_CheckedChanged(object sender, System.EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                string accountName = item.Tag.ToString();
                if (item.CheckState == CheckState.Checked && !_profitLossChartData.SelectedAccountNames.Contains(accountName))
                {
                    _profitLossChartData.SelectedAccountNames.Add(accountName);
                }
                else if (item.CheckState == CheckState.Unchecked && _profitLossChartData.SelectedAccountNames.Contains(accountName))
                {
                    _profitLossChartData.SelectedAccountNames.Remove(accountName);
                }

                _positionFiltersChanged = true;
            }
        }

        /// <summary>
        /// Builds the strategy submenu from regular strategies, then AI strategies, under the same
        /// empty-selection-means-all rule as accounts. Both kinds share one selection list of
        /// names.
        /// </summary>
        private void SetupStrategyPositionFilters()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                if (_profitLossType == ProfitLossType.SUMMARY)
                {
                    bool anyFiltersExist = _profitLossChartData.SelectedStrategyNames.Count() > 0;
                    strategyToolStripMenuItem.DropDown.AutoClose = false;
                    strategyToolStripMenuItem.DropDownItems.Clear();
                    foreach (TradingStrategy strategy in Strategies.ToList())
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem { Text = strategy.Name, CheckOnClick = true, Checked = (anyFiltersExist) ? _profitLossChartData.SelectedStrategyNames.Contains(strategy.Name) : true, Tag = strategy.Name };
                        item.CheckedChanged += StrategyToolStripMenuItem_CheckedChanged;
                        strategyToolStripMenuItem.DropDownItems.Add(item);
                        if (!anyFiltersExist && !_profitLossChartData.SelectedStrategyNames.Contains(strategy.Name))
                        {
                            _profitLossChartData.SelectedStrategyNames.Add(strategy.Name);
                        }
                    }

                    // A zero saved AI count with AI strategies now present makes every AI item
                    // start checked and selected, even when the restored selection held only
                    // regular strategies. For example, with selection {S1}, a saved count of 0 and
                    // AI strategies X and Y, the selection becomes {S1, X, Y}.
                    if (_aiStrategyCount == 0 && AIStrategies.Count() > 0)
                    {
                        anyFiltersExist = false;
                    }

                    foreach (var aiStrategyName in AIStrategies.ToList())
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem { Text = aiStrategyName, CheckOnClick = true, Checked = (anyFiltersExist) ? _profitLossChartData.SelectedStrategyNames.Contains(aiStrategyName) : true, Tag = aiStrategyName };
                        
                        item.CheckedChanged += StrategyToolStripMenuItem_CheckedChanged;
                        strategyToolStripMenuItem.DropDownItems.Add(item);
                        if (!anyFiltersExist && !_profitLossChartData.SelectedStrategyNames.Contains(aiStrategyName))
                        {
                            _profitLossChartData.SelectedStrategyNames.Add(aiStrategyName);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Works like the account handler, using the strategy or AI strategy name kept in Tag.
        /// </summary>
        private void StrategyToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                string strategyName = item.Tag.ToString();
                if (item.CheckState == CheckState.Checked && !_profitLossChartData.SelectedStrategyNames.Contains(strategyName))
                {
                    _profitLossChartData.SelectedStrategyNames.Add(strategyName);
                }
                else if (item.CheckState == CheckState.Unchecked && _profitLossChartData.SelectedStrategyNames.Contains(strategyName))
                {
                    _profitLossChartData.SelectedStrategyNames.Remove(strategyName);
                }

                _positionFiltersChanged = true;
            }
        }

        /// <summary>
        /// Builds the Types submenu from every PositionTypeFilter value. This is also the only
        /// place that makes the Filters menu visible, so summary charts without data processing
        /// never show filters. Unlike the account and strategy builders, it runs on the calling
        /// thread.
        /// </summary>
        private void SetupTypePositionFilters()
        {
            if (_profitLossType == ProfitLossType.SUMMARY)
            {
                bool anyFiltersExist = _profitLossChartData.SelectedPositionTypes.Count > 0;
                filtersToolStripMenuItem.DropDown.AutoClose = false;
                filtersToolStripMenuItem.Visible = true;
                typeToolStripMenuItem.DropDown.AutoClose = false;
                typeToolStripMenuItem.DropDownItems.Clear();

                foreach (PositionTypeFilter positionType in Enum.GetValues(typeof(PositionTypeFilter)))
                {
                    // Tag holds the boxed enum value, which TypeToolStripMenuItem_CheckedChanged
                    // casts back.
                    ToolStripMenuItem item = new ToolStripMenuItem { Text = positionType.ToString(), CheckOnClick = true, Checked = (anyFiltersExist) ? _profitLossChartData.SelectedPositionTypes.Contains(positionType) : true, Tag = positionType };
                    item.CheckedChanged += TypeToolStripMenuItem_CheckedChanged;
                    typeToolStripMenuItem.DropDownItems.Add(item);
                    if (!anyFiltersExist && !_profitLossChartData.SelectedPositionTypes.Contains(positionType))
                    {
                        _profitLossChartData.SelectedPositionTypes.Add(positionType);
                    }
                }
            }
        }

        /// <summary>
        /// Works like the account handler, using the enum value kept in Tag.
        /// </summary>
        private void TypeToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                PositionTypeFilter positionType = (PositionTypeFilter)item.Tag;
                if (item.CheckState == CheckState.Checked && !_profitLossChartData.SelectedPositionTypes.Contains(positionType))
                {
                    _profitLossChartData.SelectedPositionTypes.Add(positionType);
                }
                else if (item.CheckState == CheckState.Unchecked && _profitLossChartData.SelectedPositionTypes.Contains(positionType))
                {
                    _profitLossChartData.SelectedPositionTypes.Remove(positionType);
                }

                _positionFiltersChanged = true;
            }
        }

        /// <summary>
        /// Requests a browser for the current type's URL. When the result is invalid, this returns
        /// before any handler is attached, and the constructor falls back to MS Chart. Exceptions
        /// are logged and leave _webBrowser as it was last assigned.
        /// </summary>
        private void InitializeChromium()
        {
            try
            {
                // obtain the chromium web browser from the browser manager
                if (_profitLossType == ProfitLossType.SUMMARY)
                {
                    _webBrowser = BrowserManager.RequestChromiumWebBrowser(_dailyProfitLossSummaryURL);
                }
                else if (_profitLossType == ProfitLossType.DETAIL)
                {
                    _webBrowser = BrowserManager.RequestChromiumWebBrowser(_dailyProfitLossDetailURL);
                }

                if (_webBrowser.IsNotValidWebBrowser())
                {
                    return;
                }

                _webBrowser.Dock = DockStyle.Fill;

                // Legacy binding makes the registered winformObj object available to the page's
                // scripts without an explicit bind call; it has to be configured before the page
                // loads.
                _webBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                _webBrowser.JavascriptObjectRepository.Register("winformObj", new JavaScriptInteractionObj(_webBrowser), true, BindingOptions.DefaultBinder);

                _webBrowser.RequestHandler = new BrowserRequestHandler();

                _webBrowser.KeyboardHandler = new MyKeyboardHandler();

                // These two events drive the chart lifecycle: initialization triggers navigation,
                // and finished loading sets _pageLoaded and draws. Cleanup detaches exactly these
                // two.
                _webBrowser.LoadingStateChanged += OnLoadingStateChanged;
                _webBrowser.MenuHandler = new MenuHandler(this);
                _webBrowser.IsBrowserInitializedChanged += OnIsBrowserInitializedChanged;
            }
            catch (Exception ex)
            {
                ex.ToString();
                TILogger.Error(ex.Message, ex, "", "");
            }
        }

        /// <summary>
        /// Posts to the UI thread, sets the control's Text for the type and loads the matching URL.
        /// It runs from the constructor, after browser initialization and on a light-mode toggle.
        /// Each load raises LoadingStateChanged again, which recreates the chart and replays
        /// unshown points.
        /// </summary>
        public void LoadChartURL()
        {
            MiscHelper.BeginInvokeIfRequired(this, () =>
            {
                string targetURL = string.Empty;

                if (_profitLossType == ProfitLossType.SUMMARY)
                {
                    Text = "Daily Profit/Loss Summary";
                    targetURL = _dailyProfitLossSummaryURL;
                }
                else if (_profitLossType == ProfitLossType.DETAIL)
                {
                    Text = "Daily Profit/Loss Detail";
                    targetURL = _dailyProfitLossDetailURL;
                }

                if (!string.IsNullOrEmpty(targetURL) && _webBrowser.IsValidWebBrowser())
                {
                    Navigate(targetURL);
                }
            });
        }

        private void Navigate(string url)
        {
            if (_webBrowser.IsValidWebBrowser())
            {
                _webBrowser.Load(url);
            }
        }

        public void ShowDevTools()
        {
            if (_webBrowser.IsValidWebBrowser())
            {
                _webBrowser.ShowDevTools();
            }
        }

        /// <summary>
        /// Sends the current culture name to the page, for example setLocaleLanguage("en-US"). It
        /// does nothing until the browser is valid, initialized and loaded.
        /// </summary>
        private void SetLocaleLanguage()
        {
            if (_webBrowser.IsNotValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded)
            {
                return;
            }

            string lang = System.Globalization.CultureInfo.CurrentCulture.ToString();
            string languageCommand = "setLocaleLanguage(\"" + lang + "\");";
            _webBrowser.ExecuteScriptAsync(languageCommand);
        }

        /// <summary>
        /// Creates a fresh chart on the page, passing the link channel (the default unless a robot
        /// supplies one), the dock window ID and the light-mode flag. Light mode true sends 1 and
        /// false sends 0 as the last argument.
        /// </summary>
        public void NewChart()
        {
            SetLocaleLanguage();

            string linkChannel = SymbolLinkChannels.DefaultLinkChannel;
            string dockWindowID = "";

            ISymbolLinkingChannel theRobotLC = _theRobot;
            if (theRobotLC != null)
            {
                linkChannel = theRobotLC.GetLinkChannel();
            }

            // The synchronous invoke assigns dockWindowID on the UI thread before the command
            // string below reads it.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                dockWindowID = GuiEnvironment.GetDockWindowID(_theRobot);
            });

            if (_webBrowser.IsValidWebBrowser() && _webBrowserIsInitialized && _pageLoaded)
            {
                string newChartCommand = "newChart(\"" + linkChannel + "\", \"" + dockWindowID + "\", 1, " + (_lightMode ? "1" : "0") + ");";
                _webBrowser.ExecuteScriptAsync(newChartCommand);
            }
        }

        /// <summary>
        /// True only when the cache is not empty and every point is shown; for example, 3 points
        /// with 2 shown gives false, and an empty cache gives false.
        /// </summary>
        public bool InitialProfitLossSummaryChartShown()
        {
            if (_profitLossSummaryDataPoints.Count > 0)
            {
                return _profitLossSummaryDataPoints.Count(x => x.Shown) == _profitLossSummaryDataPoints.Count;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// After clearing, the initial-chart check returns false. The chart data's
        /// TodaysProfitInitialized flag is lowered too, but only when data processing exists.
        /// </summary>
        public void ClearProfitLossSummaryDataPoints()
        {
            _profitLossSummaryDataPoints.Clear();
            if (_addDataProcessing && _profitLossChartData != null)
            {
                _profitLossChartData.TodaysProfitInitialized = false;
            }
        }

        /// <summary>
        /// Marks every cached point unshown so the next replay sends the whole series to the
        /// freshly loaded page; the light-mode reload depends on this.
        /// </summary>
        private void ResetProfitLossSummaryDataPoints()
        {
            foreach (ProfitLossSummaryDataPoint dataPoint in _profitLossSummaryDataPoints)
            {
                dataPoint.Shown = false;
            }
        }

        public bool InitialProfitLossDetailChartShown()
        {
            if (_profitLossDetailDataPoints.Count > 0)
            {
                return _profitLossDetailDataPoints.Count(x => x.Shown) == _profitLossDetailDataPoints.Count;
            }
            else
            {
                return false;
            }
        }

        public void ClearProfitLossDetailDataPoints()
        {
            _profitLossDetailDataPoints.Clear();
            if (_addDataProcessing && _profitLossChartData != null)
            {
                _profitLossChartData.TodaysProfitInitialized = false;
            }
        }

        private void ResetProfitLossDetailDataPoints()
        {
            foreach (ProfitLossDetailDataPoint dataPoint in _profitLossDetailDataPoints)
            {
                dataPoint.Shown = false;
            }
        }

        /// <summary>
        /// Replaces the cache with a new list holding the same point objects, so Shown flags
        /// already set on them carry over. The points are drawn now only if the page is ready and
        /// the control visible.
        /// </summary>
        public void AddProfitLossSummaryDataPoints(List<ProfitLossSummaryDataPoint> profitLossSummaryDataPoints)
        {
            _profitLossSummaryDataPoints = new List<ProfitLossSummaryDataPoint>(profitLossSummaryDataPoints);

            if (!_pageLoaded || !Visible) { return; }

            AddProfitLossSummaryDataPointsFromCache();
        }

        /// <summary>
        /// Takes one of two paths. When nothing is shown yet, as on a fresh page, all points go in
        /// a single addDataPoints batch. Otherwise each unshown point is sent alone. For example, 5
        /// points with none shown make one script call, while 5 points with 3 shown make two
        /// addDataPoint calls.
        /// </summary>
        private void AddProfitLossSummaryDataPointsFromCache()
        {
            if (!_pageLoaded || !Visible) { return; }

            if (_profitLossSummaryDataPoints.Count(x => !x.Shown) > 0)
            {
                List<ProfitLossSummaryDataPoint> newProfitLossSummaryDataPoints;
                if (_profitLossSummaryDataPoints.Count(x => !x.Shown) == _profitLossSummaryDataPoints.Count)
                {
                    newProfitLossSummaryDataPoints = _profitLossSummaryDataPoints.FindAll(x => !x.Shown);
                    #region CefSharp
                    if (_webBrowser.IsValidWebBrowser())
                    {
                        // Builds a JavaScript literal such as var
                        // profitValues=[[t1,p1],[t2,p2],];. The trailing comma adds no extra
                        // element in a JavaScript array literal.
                        string profitValuesCommand = "var profitValues=[";
                        foreach (var profitLossSummaryDataPoint in newProfitLossSummaryDataPoints)
                        {
                            profitValuesCommand += $"[{ServerFormats.ToJavascriptMs(profitLossSummaryDataPoint.Time)},{ServerFormats.ToJavascriptString(profitLossSummaryDataPoint.Profit)}],";
                        }
                        profitValuesCommand += "];";
                        profitValuesCommand += "addDataPoints(profitValues);";
                        _webBrowser.ExecuteScriptAsync(profitValuesCommand);
                        // ExecuteScriptAsync does not wait for the page, so Shown here means the
                        // script was sent, not that it ran.
                        foreach (ProfitLossSummaryDataPoint dataPoint in newProfitLossSummaryDataPoints)
                        {
                            dataPoint.Shown = true;
                        }
                    }
                    #endregion

                    #region MSChart
                    else if (this.chart1 != null && this.msChartSeries != null)
                    {
                        // Points are added on the UI thread, and Shown is set inside the posted
                        // work, so it becomes true only after the point is on the series.
                        MiscHelper.BeginInvokeIfRequired(this, () =>
                        {
                            foreach (ProfitLossSummaryDataPoint dataPoint in newProfitLossSummaryDataPoints)
                            {
                                this.msChartSeries.Points.AddXY(dataPoint.Time, dataPoint.Profit);
                                dataPoint.Shown = true;
                            }
                        });
                        return;
                    }
                    #endregion  
                }
                else
                {
                    // Reached when some points were already drawn, so only the remaining ones are
                    // sent through the single-point method without caching them a second time.
                    foreach (ProfitLossSummaryDataPoint dataPoint in _profitLossSummaryDataPoints.FindAll(x => !x.Shown))
                    {
                        AddProfitLossSummaryDataPoint(dataPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Replay calls this with addToCache false because the point is already cached; live
        /// updates pass true so the point survives until the page is ready. When the page is not
        /// ready, the point stays unshown for a later replay.
        /// </summary>
        public void AddProfitLossSummaryDataPoint(ProfitLossSummaryDataPoint profitLossSummaryDataPoint, bool addToCache = false)
        {
            if (addToCache)
            {
                _profitLossSummaryDataPoints.Add(profitLossSummaryDataPoint);
            }

            if (!_pageLoaded || !Visible) { return; }

            #region CefSharp
            if (_webBrowser.IsValidWebBrowser())
            {
                string profitValueCommand = $"addDataPoint([{ServerFormats.ToJavascriptMs(profitLossSummaryDataPoint.Time)},{ServerFormats.ToJavascriptString(profitLossSummaryDataPoint.Profit)}],1);";
                _webBrowser.ExecuteScriptAsync(profitValueCommand);
                profitLossSummaryDataPoint.Shown = true;
            }
            #endregion

            #region MSChart
            else if (this.chart1 != null && this.msChartSeries != null)
            {
                // Shown is set right away here, before the posted AddXY has run.
                MiscHelper.BeginInvokeIfRequired(this, () =>
                {
                    this.msChartSeries.Points.AddXY(profitLossSummaryDataPoint.Time, profitLossSummaryDataPoint.Profit);
                });
                profitLossSummaryDataPoint.Shown = true;
            }
            #endregion   
        }

        /// <summary>
        /// Overwrites the last cached point, or adds one when the cache is empty; for example, a
        /// cache of [p1, p2] becomes [p1, p3]. On the page, updateLastDataPoint replaces the last
        /// drawn point. In MS Chart mode only the Y value of the series' last point changes, and
        /// its X value stays the same.
        /// </summary>
        public void UpdateLastProfitLossSummaryDataPoint(ProfitLossSummaryDataPoint profitLossSummaryDataPoint)
        {
            if (_profitLossSummaryDataPoints.Count > 0)
            {
                _profitLossSummaryDataPoints[_profitLossSummaryDataPoints.Count - 1] = profitLossSummaryDataPoint;
            }
            else
            {
                _profitLossSummaryDataPoints.Add(profitLossSummaryDataPoint);
            }

            if (!_pageLoaded || !Visible)
            {
                return;
            }

            #region CefSharp
            if (_webBrowser.IsValidWebBrowser())
            {
                string dataPointCommand = $"updateLastDataPoint([{ServerFormats.ToJavascriptMs(profitLossSummaryDataPoint.Time)},{ServerFormats.ToJavascriptString(profitLossSummaryDataPoint.Profit)}]);";
                _webBrowser.ExecuteScriptAsync(dataPointCommand);
                profitLossSummaryDataPoint.Shown = true;
            }
            #endregion

            #region MSChart
            else if (chart1 != null && msChartSeries != null)
            {
                MiscHelper.BeginInvokeIfRequired(this, () =>
                {
                    if (msChartSeries.Points.Count > 0)
                    {
                        var lastPoint = msChartSeries.Points[msChartSeries.Points.Count - 1];
                        if (lastPoint != null)
                        {
                            lastPoint.YValues = new double[] { profitLossSummaryDataPoint.Profit };
                        }
                    }
                });
                profitLossSummaryDataPoint.Shown = true;
            }
            #endregion 
        }

        /// <summary>
        /// Drops lines in which at most one point is nonzero. For example, profits 0,0,0,5 give 3
        /// zeros against a limit of 3 and are skipped, while 0,0,2,5 are kept. An empty list gives
        /// 0 against -1 and is skipped, as is any one-point list.
        /// </summary>
        public void AddProfitLossDetailLine(List<ProfitLossDetailDataPoint> profitLossDetailDataPoints)
        {
            if (profitLossDetailDataPoints.Count(x => x.Profit == 0) >= profitLossDetailDataPoints.Count - 1)
            {
                return;
            }

            // A line sent again before it was shown (the chart hidden, or its page not loaded yet)
            // replaces its earlier copy.
            _profitLossDetailDataPoints.RemoveAll(x => !x.Shown);
            // The new line is appended after the already shown lines, so cache order follows
            // arrival order.
            _profitLossDetailDataPoints.AddRange(profitLossDetailDataPoints);

            if (!_pageLoaded || !Visible) { return; }

            // Shown before this returns: the caller reads InitialProfitLossDetailChartShown next.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                AddProfitLossDetailDataPointsFromCache();
            });

        }
        /// <summary>
        /// When nothing is shown yet, the cache is grouped by Symbol:AccountName and each group is
        /// sent as one addLine call; the first point of each group supplies the symbol and account.
        /// Otherwise each unshown point is appended to its line one at a time.
        /// </summary>
        private void AddProfitLossDetailDataPointsFromCache()
        {
            if (!_pageLoaded || !Visible) { return; }

            if (_profitLossDetailDataPoints.Count(x => !x.Shown) > 0)
            {
                List<ProfitLossDetailDataPoint> newProfitLossDetailDataPoints;
                if (_profitLossDetailDataPoints.Count(x => !x.Shown) == _profitLossDetailDataPoints.Count)
                {
                    foreach (ProfitLossDetailDataPoint lineDataSymbolAccount in _profitLossDetailDataPoints.GroupBy(x => x.Symbol + ":" + x.AccountName).Select(y => y.First()).ToList())
                    {

                        // Lines are matched by exact equality on both symbol and account, the same
                        // pair the grouping key joins.
                        newProfitLossDetailDataPoints = _profitLossDetailDataPoints.FindAll(x => !x.Shown 
                                                                                            && x.Symbol == lineDataSymbolAccount.Symbol 
                                                                                            && x.AccountName == lineDataSymbolAccount.AccountName);

                        #region CefSharp
                        if (_webBrowser.IsValidWebBrowser())
                        {
                            string profitValuesCommand = "var profitValues=[];";
                            foreach (var dataPoint in newProfitLossDetailDataPoints)
                            {
                                // Time is sent as short-time text in the current culture, for
                                // example "9:30 AM" under en-US, instead of the epoch milliseconds
                                // the summary uses.
                                profitValuesCommand += "profitValues.push({ time: \"" + dataPoint.Time.ToShortTimeString() + "\", profit: " + ServerFormats.ToJavascriptString(dataPoint.Profit) + " });";
                            }
                            // Symbol and account are JavaScript-string encoded so quotes or
                            // backslashes in them cannot end the string literal early.
                            profitValuesCommand += "addLine(\"" + System.Web.HttpUtility.JavaScriptStringEncode(lineDataSymbolAccount.Symbol) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(lineDataSymbolAccount.AccountName) + "\",profitValues);";
                            _webBrowser.ExecuteScriptAsync(profitValuesCommand);
                        }
                        #endregion

                        #region MSChart
                        else if (msChartSeries != null)
                        {
                            // The list variable is declared outside the loop and reassigned for
                            // each group, so the posted lambda captures this per-iteration copy;
                            // without it, the lambda could read a later group's points.
                            var chartDataPoints = newProfitLossDetailDataPoints;
                            MiscHelper.BeginInvokeIfRequired(this, () =>
                            {
                                foreach (var dataPoint in chartDataPoints)
                                {
                                    this.msChartSeries.Points.AddXY(dataPoint.Time, dataPoint.Profit);
                                }
                            });
                        }
                        #endregion  
                        // Runs after either branch, and also when neither could draw, so every
                        // point in this group leaves the cache unshown state.
                        foreach (ProfitLossDetailDataPoint dataPoint in newProfitLossDetailDataPoints)
                        {
                            dataPoint.Shown = true;
                        }
                    }
                }
                else
                {
                    foreach (ProfitLossDetailDataPoint dataPoint in _profitLossDetailDataPoints.FindAll(x => !x.Shown))
                    {
                        AddProfitLossDetailDataPointToLine(dataPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one point to the line named by its symbol and account through addPointToLine.
        /// Shown is set once the readiness check passes, in either branch.
        /// </summary>
        public void AddProfitLossDetailDataPointToLine(ProfitLossDetailDataPoint profitLossDetailDataPoint, bool addToCache = false)
        {
            if (addToCache)
            {
                _profitLossDetailDataPoints.Add(profitLossDetailDataPoint);
            }

            if (!_pageLoaded || !Visible) { return; }

            #region CefSharp
            if (_webBrowser.IsValidWebBrowser())
            {
                string profitLossCommand = "addPointToLine(\"" + System.Web.HttpUtility.JavaScriptStringEncode(profitLossDetailDataPoint.Symbol) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(profitLossDetailDataPoint.AccountName) + "\",{ time: \"" + profitLossDetailDataPoint.Time.ToShortTimeString() + "\", profit: " + ServerFormats.ToJavascriptString(profitLossDetailDataPoint.Profit) + " });";
                _webBrowser.ExecuteScriptAsync(profitLossCommand);
            }
            #endregion

            #region MSChart
            else if (msChartSeries != null)
            {
                MiscHelper.BeginInvokeIfRequired(this, () =>
                {
                    this.msChartSeries.Points.AddXY(profitLossDetailDataPoint.Time, profitLossDetailDataPoint.Profit);
                });
            }
            #endregion  
            profitLossDetailDataPoint.Shown = true;
        }

        /// <summary>
        /// Replaces the last cached point overall, whichever line it belongs to, or adds it when
        /// the cache is empty. The update is sent only to the Chromium page, and only after the
        /// browser is initialized; MS Chart mode has no detail update.
        /// </summary>
        public void UpdateLastProfitLossDetailDataPointOnLine(ProfitLossDetailDataPoint profitLossDetailDataPoint)
        {
            if (_profitLossDetailDataPoints.Count > 0)
            {
                _profitLossDetailDataPoints[_profitLossDetailDataPoints.Count - 1] = profitLossDetailDataPoint;
            }
            else
            {
                _profitLossDetailDataPoints.Add(profitLossDetailDataPoint);
            }

            if (_webBrowser.IsNotValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded || !Visible) { return; }

            string profitLossCommand = "updateLastDataPointOnLine(\"" + System.Web.HttpUtility.JavaScriptStringEncode(profitLossDetailDataPoint.Symbol) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(profitLossDetailDataPoint.AccountName) + "\"," + ServerFormats.ToJavascriptString(profitLossDetailDataPoint.Profit) + ");";
            _webBrowser.ExecuteScriptAsync(profitLossCommand);
            profitLossDetailDataPoint.Shown = true;
        }

        /// <summary>
        /// Sends deleteLine to the page only and leaves the cache untouched; when the page is not
        /// ready, the delete is neither sent nor remembered.
        /// </summary>
        public void DeleteProfitLossDetailLine(string symbol, string accountName)
        {
            if (_webBrowser.IsNotValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded || !Visible) { return; }

            string profitLossCommand = "deleteLine(\"" + System.Web.HttpUtility.JavaScriptStringEncode(symbol) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(accountName) + "\");";
            _webBrowser.ExecuteScriptAsync(profitLossCommand);
        }

        /// <summary>
        /// CefSharp raises this when loading starts and when it stops; work happens only on stop.
        /// Because this handler does not run on the WinForms UI thread, the methods it calls
        /// marshal their control work themselves.
        /// </summary>
        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {
            try
            {
                if (!args.IsLoading)
                {
                    if(_webBrowser.IsValidWebBrowser())
                    {
                        if (GuiEnvironment.ShowDevTools)
                        {
                            _webBrowser.ShowDevTools();
                        }
                    }

                    // Must come before NewChart and the replay, since both check it before sending
                    // anything.
                    _pageLoaded = true;

                    NewChart();

                    if (_profitLossType == ProfitLossType.SUMMARY)
                    {
                        AddProfitLossSummaryDataPointsFromCache();
                    }
                    else if (_profitLossType == ProfitLossType.DETAIL)
                    {
                        AddProfitLossDetailDataPointsFromCache();
                    }
                }
            }
            catch (Exception ex)
            {
                string x = ex.StackTrace;
                TILogger.Error(ex.Message, ex, "", "");
            }
        }

        /// <summary>
        /// Navigation that the constructor attempted before the browser existed is repeated here
        /// once initialization is reported.
        /// </summary>
        private void OnIsBrowserInitializedChanged(object sender, EventArgs e)
        {
            if (_webBrowser.IsValidWebBrowser())
            {
                _webBrowserIsInitialized = true;

                LoadChartURL();
            }
        }

        /// <summary>
        /// Stops the timer and removes the page-click action. When a valid, initialized browser
        /// exists, it hides the control, stops the browser, detaches both events so no load handler
        /// runs during teardown, removes the browser and hands it to BrowserManager for disposal. A
        /// valid browser that never initialized falls through to the chart branch instead.
        /// </summary>
        public void Cleanup()
        {
            addTimer.Stop();

            GuiEnvironment.DeleteProfitLossWebBodyClickAction(Handle);

            if (_webBrowser.IsValidWebBrowser() && _webBrowserIsInitialized)
            {
                try
                {
                    Hide();
                    _webBrowser.Stop();
                    SuspendLayout();
                    _webBrowser.LoadingStateChanged -= OnLoadingStateChanged;
                    _webBrowser.IsBrowserInitializedChanged -= OnIsBrowserInitializedChanged;
                    if (Controls.Contains(_webBrowser))
                    {
                        Controls.Remove(_webBrowser);
                    }
                    ResumeLayout(false);

                    BrowserManager.RequestBrowserDisposal(_webBrowser);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    TILogger.Error(ex.Message, ex, "", "");
                }
            }
            else if (chart1 != null)
            {
                // Clearing the series and areas and nulling msChartSeries makes every later MS
                // Chart branch skip drawing.
                msChartSeries?.Points?.Clear();
                chart1.ChartAreas?.Clear();
                chart1.Series?.Clear();
                msChartSeries = null;
            }
        }

        /// <summary>
        /// Called from MenuHandler, off the UI thread, so the strip is shown through an invoke at
        /// the cursor's screen position.
        /// </summary>
        public void ShowContextMenu()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                contextMenuStrip1.Show(System.Windows.Forms.Cursor.Position);
            });
        }

        /// <summary>
        /// The strip and its submenus have AutoClose off, so they stay open until closed
        /// explicitly; the open submenus are closed before the strip itself.
        /// </summary>
        public void CloseContextMenu()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                accountToolStripMenuItem.DropDown.Close();
                strategyToolStripMenuItem.DropDown.Close();
                typeToolStripMenuItem.DropDown.Close();
                filtersToolStripMenuItem.DropDown.Close();
                contextMenuStrip1.Close();
            });
        }

        /// <summary>
        /// Runs once per start because it stops itself first. Only summary charts replay here. No
        /// interval is set, so the Windows Forms timer uses its default of 100 ms.
        /// </summary>
        private void addTimer_Tick(object sender, EventArgs e)
        {
            addTimer.Stop();

            if (_profitLossType == ProfitLossType.SUMMARY)
            {
                AddProfitLossSummaryDataPointsFromCache();
            }
        }

        /// <summary>
        /// When the control becomes visible after the page has loaded, the timer is started to send
        /// summary points cached while it was hidden. Detail points cached while hidden are not
        /// replayed by this path.
        /// </summary>
        private void ChromiumPositionsControl_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible && _pageLoaded)
            {
                if (!addTimer.Enabled)
                {
                    addTimer.Start();
                }
            }
        }

        private void showChromeDevToolsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _webBrowser?.ShowDevTools();
            contextMenuStrip1.Close();
        }

        /// <summary>
        /// Lets the chart data run its own cleanup when the window handle goes away, before the
        /// base handling.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_profitLossChartData != null)
            {
                _profitLossChartData.Cleanup();
            }

            base.OnHandleDestroyed(e);
        }

        private void lightModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetBarChartLightMode();
            contextMenuStrip1.Close();
        }

        /// <summary>
        /// CheckOnClick has already toggled the item by the time Click fires, so the checkmark
        /// holds the new mode. All cached points are marked unshown, then the page is reloaded. Its
        /// load event calls NewChart with the new mode and resends the whole series.
        /// </summary>
        private void SetBarChartLightMode()
        {
            _lightMode = lightModeToolStripMenuItem.Checked;

            if (_profitLossType == ProfitLossType.SUMMARY)
            {
                ResetProfitLossSummaryDataPoints();
            }
            else if (_profitLossType == ProfitLossType.DETAIL)
            {
                ResetProfitLossDetailDataPoints();
            }

            LoadChartURL();
        }

        /// <summary>
        /// Always writes type, light mode, symbol, account and pinned state. Filter selections are
        /// written only for summary charts with data processing: accounts by name, types by enum
        /// name, and strategies with an ID when a strategy matches.
        /// </summary>
        public void Save(XmlNode parent)
        {
            XmlHelper.SetProperty(parent, "PROFIT_LOSS_TYPE", _profitLossType.ToString());
            XmlHelper.SetProperty(parent, "CHART_LIGHT_MODE", LightMode);
            XmlHelper.SetProperty(parent, "SYMBOL", Symbol);
            XmlHelper.SetProperty(parent, "ACCOUNT_NAME", AccountName);
            XmlHelper.SetProperty(parent, "PINNED", Pinned);

            if (_addDataProcessing && _profitLossType == ProfitLossType.SUMMARY)
            {
                var accountFilters = XmlHelper.NewNode(parent, "ACCOUNT_FILTERS");
                foreach (string accountName in _profitLossChartData.SelectedAccountNames.ToList())
                {
                    var xmlElementAccount = XmlHelper.NewNode(accountFilters, "ACCOUNT_FILTER");
                    XmlHelper.SetProperty(xmlElementAccount, "NAME", accountName);
                }

                var typeFilters = XmlHelper.NewNode(parent, "TYPE_FILTERS");
                foreach (PositionTypeFilter type in _profitLossChartData.SelectedPositionTypes.ToList())
                {
                    var xmlElementType = XmlHelper.NewNode(typeFilters, "TYPE_FILTER");
                    XmlHelper.SetProperty(xmlElementType, "TYPE", type.ToString());
                }

                var strategyFilters = XmlHelper.NewNode(parent, "STRATEGY_FILTERS");
                foreach (string strategyName in _profitLossChartData.SelectedStrategyNames.ToList())
                {
                    // Matching is by substring, so a saved name can resolve to a different
                    // strategy whose name it contains.
                    TradingStrategy strategy = GetStrategyByName(strategyName);
                    if (strategy != null)
                    {
                        XmlElement xmlElementStrategy = XmlHelper.NewNode(strategyFilters, "STRATEGY_FILTER");
                        XmlHelper.SetProperty(xmlElementStrategy, "STRATEGY_ID", strategy.Id);
                        XmlHelper.SetProperty(xmlElementStrategy, "STRATEGY_NAME", strategy.Name);
                    }
                    else
                    {
                        // Names with no matching strategy, such as AI strategy names, are saved
                        // with an empty ID so Restore falls back to the name.
                        XmlElement xmlElementStrategy = XmlHelper.NewNode(strategyFilters, "STRATEGY_FILTER");
                        XmlHelper.SetProperty(xmlElementStrategy, "STRATEGY_ID", "");
                        XmlHelper.SetProperty(xmlElementStrategy, "STRATEGY_NAME", strategyName);
                    }
                }

                // The count saved here is read back by Restore into _aiStrategyCount, which
                // decides whether AI items start checked.
                XmlHelper.SetProperty(parent, "AI_STRATEGY_COUNT", AIStrategies.Count());
            }
        }

        /// <summary>
        /// Restores the saved settings. Accounts and Strategies must already be assigned, because
        /// the filter rebuilds enumerate them.
        /// </summary>
        public void Restore(XmlNode description)
        {

            // If parsing fails, the out value becomes the enum's first member, SUMMARY. Only the
            // field changes; the browser and URL chosen in the constructor stay as they were.
            Enum.TryParse(XmlHelper.Property(description, "PROFIT_LOSS_TYPE", "SUMMARY"), out _profitLossType);
            LightMode = XmlHelper.Property(description, "CHART_LIGHT_MODE", false);

            // These take effect only for DETAIL with chart data; the setters ignore them
            // otherwise.
            AccountName = XmlHelper.Property(description, "ACCOUNT_NAME", "");
            Symbol = XmlHelper.Property(description, "SYMBOL", "");

            Pinned = XmlHelper.Property(description, "PINNED", false);

            if (_addDataProcessing && _profitLossType == ProfitLossType.SUMMARY)
            {
                // Saved accounts are added to the current selection without clearing it, and the
                // menu is then rebuilt, so a selection that is no longer empty keeps new accounts
                // unchecked.
                if (XmlHelper.Node(description, "ACCOUNT_FILTERS") != null && XmlHelper.Node(description, "ACCOUNT_FILTERS").HasChildNodes)
                {
                    foreach (XmlNode xmlNode in XmlHelper.Node(description, "ACCOUNT_FILTERS").ChildNodes)
                    {
                        string accountName = XmlHelper.Property(xmlNode, "NAME", "");
                        if (!_profitLossChartData.SelectedAccountNames.Contains(accountName))
                        {
                            _profitLossChartData.SelectedAccountNames.Add(accountName);
                        }
                    }
                    SetupAccountPositionFilters();
                }

                if (XmlHelper.Node(description, "TYPE_FILTERS") != null && XmlHelper.Node(description, "TYPE_FILTERS").HasChildNodes)
                {
                    // Cleared first so the saved types replace the constructor's all-checked
                    // defaults instead of adding to them.
                    _profitLossChartData.SelectedPositionTypes.Clear();
                    foreach (XmlNode xmlNode in XmlHelper.Node(description, "TYPE_FILTERS").ChildNodes)
                    {
                        // Open is passed as the fallback value for a missing TYPE property.
                        PositionTypeFilter positionType = XmlHelper.PropertyEnum(xmlNode, "TYPE", PositionTypeFilter.Open);
                        if (!_profitLossChartData.SelectedPositionTypes.Contains(positionType))
                        {
                            _profitLossChartData.SelectedPositionTypes.Add(positionType);
                        }
                    }
                    SetupTypePositionFilters();
                }

                if (XmlHelper.Node(description, "STRATEGY_FILTERS") != null && XmlHelper.Node(description, "STRATEGY_FILTERS").HasChildNodes)
                {
                    foreach (XmlNode xmlNode in XmlHelper.Node(description, "STRATEGY_FILTERS").ChildNodes)
                    {
                        string strategyId = XmlHelper.Property(xmlNode, "STRATEGY_ID", "");
                        string strategyName = XmlHelper.Property(xmlNode, "STRATEGY_NAME", "");

                        // An ID match takes priority and stores the strategy's current name, so a
                        // renamed strategy keeps its filter.
                        if (!string.IsNullOrEmpty(strategyId) && Strategies.ToList().Where(x => x.Id == strategyId).Count() > 0)
                        {
                            TradingStrategy strategy = Strategies.ToList().Where(x => x.Id == strategyId).First();
                            if (strategy != null && !_profitLossChartData.SelectedStrategyNames.Contains(strategy.Name))
                            {
                                _profitLossChartData.SelectedStrategyNames.Add(strategy.Name);
                            }
                        }
                        else
                        {
                            // we did not find the strategy by id, check to see if we matched the strategy name
                            if (!string.IsNullOrEmpty(strategyName) && !_profitLossChartData.SelectedStrategyNames.Contains(strategyName))
                            {
                                _profitLossChartData.SelectedStrategyNames.Add(strategyName);
                            }
                        }
                    }

                    // Read before the rebuild, because SetupStrategyPositionFilters uses it to
                    // decide whether AI items start checked.
                    _aiStrategyCount = XmlHelper.Property(description, "AI_STRATEGY_COUNT", 0);
                    SetupStrategyPositionFilters();
                }
            }
        }

        /// <summary>
        /// Copies the toggled state into the field and, when the parent is a FormWithSingleControl,
        /// onto that form as well.
        /// </summary>
        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _pinned = pinnedToolStripMenuItem.Checked;
            if (Parent is FormWithSingleControl)
            {
                FormWithSingleControl formWithSingleControl = (FormWithSingleControl)Parent;
                if (_pinned)
                {
                    formWithSingleControl.Pinned = true;
                }
                else
                {
                    formWithSingleControl.Pinned = false;
                }
            }
            contextMenuStrip1.Close();
        }

        /// <summary>
        /// Returns the first strategy with a non-blank name contained in strategyName, or null. For
        /// example, with "Alpha" listed before "Alpha Two", looking up "Alpha Two" returns "Alpha".
        /// </summary>
        private TradingStrategy GetStrategyByName(string strategyName)
        {
            TradingStrategy result = null;
            foreach (TradingStrategy strategy in _profitLossChartData.Strategies.ToList())
            {
                if (strategy != null)
                {
                    if (!string.IsNullOrWhiteSpace(strategy.Name))
                    {
                        if (strategyName.Contains(strategy.Name))
                        {
                            result = strategy;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Submenus have AutoClose off, so opening one must close its siblings explicitly; the same
        /// holds for the next two handlers.
        /// </summary>
        private void accountToolStripMenuItem_Click(object sender, EventArgs e)
        {
            strategyToolStripMenuItem.DropDown.Close();
            typeToolStripMenuItem.DropDown.Close();
        }

        private void strategyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            accountToolStripMenuItem.DropDown.Close();
            typeToolStripMenuItem.DropDown.Close();
        }

        private void typeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            accountToolStripMenuItem.DropDown.Close();
            strategyToolStripMenuItem.DropDown.Close();
        }

        /// <summary>
        /// A filter change clears the summary cache only when today's profit is initialized and
        /// positions exist. The flag is reset either way, so a change made before then is not
        /// applied later.
        /// </summary>
        private void contextMenuStrip1_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if (_positionFiltersChanged)
            {
                if (_profitLossChartData.TodaysProfitInitialized && _profitLossChartData.Positions.ToList().Count() > 0)
                {
                    ClearProfitLossSummaryDataPoints();
                }
                _positionFiltersChanged = false;
            }
        }

        /// <summary>
        /// Closes the open menus when focus leaves the control, since they have AutoClose off and
        /// would otherwise stay open.
        /// </summary>
        private void ChromiumProfitLossControl_Leave(object sender, EventArgs e)
        {
            if (contextMenuStrip1.Visible)
            {
                CloseContextMenu();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu, its submenus and the fallback chart. The chart is added to
        /// Controls only in fallback mode. Its X axis shows times such as "2:30 PM" with a 5-hour
        /// interval, and its single column series is msChartSeries.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            addTimer = new System.Windows.Forms.Timer(components);
            contextMenuStrip1 = new ContextMenuStrip(components);
            pinnedToolStripMenuItem = new ToolStripMenuItem();
            lightModeToolStripMenuItem = new ToolStripMenuItem();
            showChromeDevToolsToolStripMenuItem = new ToolStripMenuItem();
            filtersToolStripMenuItem = new ToolStripMenuItem();
            accountToolStripMenuItem = new ToolStripMenuItem();
            strategyToolStripMenuItem = new ToolStripMenuItem();
            typeToolStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip1.SuspendLayout();
            chart1 = new Chart();
            SuspendLayout();
            // 
            // addTimer
            // 
            addTimer.Tick += addTimer_Tick;
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.AutoClose = false;
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { pinnedToolStripMenuItem, lightModeToolStripMenuItem, showChromeDevToolsToolStripMenuItem, filtersToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(203, 92);
            contextMenuStrip1.Closed += contextMenuStrip1_Closed;
            // 
            // pinnedToolStripMenuItem
            // 
            pinnedToolStripMenuItem.CheckOnClick = true;
            pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
            pinnedToolStripMenuItem.Size = new Size(202, 22);
            pinnedToolStripMenuItem.Text = "Pinned";
            pinnedToolStripMenuItem.Click += pinnedToolStripMenuItem_Click;
            // 
            // lightModeToolStripMenuItem
            // 
            lightModeToolStripMenuItem.CheckOnClick = true;
            lightModeToolStripMenuItem.Name = "lightModeToolStripMenuItem";
            lightModeToolStripMenuItem.Size = new Size(202, 22);
            lightModeToolStripMenuItem.Text = "Light Mode";
            lightModeToolStripMenuItem.Click += lightModeToolStripMenuItem_Click;
            // 
            // showChromeDevToolsToolStripMenuItem
            // 
            showChromeDevToolsToolStripMenuItem.Name = "showChromeDevToolsToolStripMenuItem";
            showChromeDevToolsToolStripMenuItem.Size = new Size(202, 22);
            showChromeDevToolsToolStripMenuItem.Text = "Show Chrome Dev Tools";
            showChromeDevToolsToolStripMenuItem.Visible = false;
            showChromeDevToolsToolStripMenuItem.Click += showChromeDevToolsToolStripMenuItem_Click;
            // 
            // filtersToolStripMenuItem
            // 
            filtersToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { accountToolStripMenuItem, strategyToolStripMenuItem, typeToolStripMenuItem });
            filtersToolStripMenuItem.Name = "filtersToolStripMenuItem";
            filtersToolStripMenuItem.Size = new Size(202, 22);
            filtersToolStripMenuItem.Text = "Filters";
            filtersToolStripMenuItem.Visible = false;
            // 
            // accountToolStripMenuItem
            // 
            accountToolStripMenuItem.Name = "accountToolStripMenuItem";
            accountToolStripMenuItem.Size = new Size(125, 22);
            accountToolStripMenuItem.Text = "Accounts";
            accountToolStripMenuItem.Click += accountToolStripMenuItem_Click;
            // 
            // strategyToolStripMenuItem
            // 
            strategyToolStripMenuItem.Name = "strategyToolStripMenuItem";
            strategyToolStripMenuItem.Size = new Size(125, 22);
            strategyToolStripMenuItem.Text = "Strategies";
            strategyToolStripMenuItem.Click += strategyToolStripMenuItem_Click;
            // 
            // typeToolStripMenuItem
            // 
            typeToolStripMenuItem.Name = "typeToolStripMenuItem";
            typeToolStripMenuItem.Size = new Size(125, 22);
            typeToolStripMenuItem.Text = "Types";
            typeToolStripMenuItem.Click += typeToolStripMenuItem_Click;
            // 
            // chart1
            // 
            ChartArea chartArea = new ChartArea();
            msChartSeries = new Series();
            chartArea.Name = "ChartArea1";
            chartArea.AxisX.MajorGrid.LineWidth = 0;
            chartArea.AxisX.LabelStyle.Format = "h:mm tt";
            chartArea.AxisX.IntervalType = DateTimeIntervalType.Hours;
            chartArea.AxisX.Interval = 5d;
            chart1.ChartAreas.Add(chartArea);
            chart1.Location = new Point(0, 0);
            chart1.Margin = new Padding(0);
            chart1.MinimumSize = new Size(80, 0);
            chart1.Name = "chart1";
            chart1.Palette = ChartColorPalette.None;
            msChartSeries.ChartArea = "ChartArea1";
            msChartSeries.ChartType = SeriesChartType.Column;
            msChartSeries["PointWidth"] = "1";
            msChartSeries.XValueMember = "Day";
            msChartSeries.YValueMembers = "Value";
            msChartSeries.CustomProperties = "PriceDownColor=Red,PriceUpColor=Blue";
            chart1.Series.Add(msChartSeries);
            chart1.Size = new Size(Width, Height);
            chart1.TabIndex = 0;
            chart1.Text = "chart1";
            // 
            // ChromiumProfitLossControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ChromiumProfitLossControl";
            Size = new Size(496, 154);
            VisibleChanged += ChromiumPositionsControl_VisibleChanged;
            Leave += ChromiumProfitLossControl_Leave;
            ((System.ComponentModel.ISupportInitialize)chart1).EndInit();
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
