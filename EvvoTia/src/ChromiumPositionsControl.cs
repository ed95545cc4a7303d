/*
 * Shows brokerage positions as a chart in an embedded Chromium page and keeps the page in step
 * with the positions grid by calling the page's script functions. Calls to AddPosition,
 * UpdatePosition and DeletePosition first record an entry in _chartPositions. They push to the
 * page directly only when the browser is initialized, the page has loaded and the control is
 * visible. Two timers batch the pending updates, deletes and deferred adds. Each finished page
 * load calls NewChart and then replays the cached add entries, so hiding, showing or reloading the
 * page rebuilds the chart from the cache.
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
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.WelcomeScreen;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.XML;

namespace EvvoTia {
    public partial class ChromiumPositionsControl : UserControl {
        /// <summary>
        /// One cache entry, keyed by Symbol and Account, in one of three roles. An add entry
        /// (Update and Delete both false) holds the full row, stays cached and is replayed after
        /// each page load. An update entry (Update true) is removed once sent to the page. A delete
        /// entry (Delete true) carries only symbol and account.
        /// </summary>
        public class ChartPosition {
            public string Symbol;
            public string CompanyName;
            public string Account;
            public decimal EntryPrice;
            public decimal LastPrice;
            public decimal Shares;
            public decimal Exposure;
            public decimal TotalProfit;
            public decimal TodayProfit;
            public bool Update;
            /// <summary>
            /// Set on an add entry once UpdatePosition has given it values; AllNewPositionsUpdated
            /// waits for this on every add entry before today's P/L is drawn.
            /// </summary>
            public bool Updated;
            public bool Delete;
        }

        private PositionsGrid _positionsGrid;
        private ChromiumWebBrowser _webBrowser;
        /// <summary>
        /// Set by OnIsBrowserInitializedChanged; together with _pageLoaded it gates every script
        /// call, because a script sent before the page has loaded has nothing to run against.
        /// </summary>
        private bool _webBrowserIsInitialized;
        private bool _pageLoaded;
        private bool _showTodayPL;
        private bool _verticalChart;
        /// <summary>
        /// True once the add entries have been sent to the page since the last NewChart; cleared
        /// when a new chart empties the page or when the control is hidden, so that they are sent
        /// again.
        /// </summary>
        private bool _newPositionsShown;
        private bool _lightMode;
        private Robot _theRobot;

        /// <summary>
        /// Default page address; the constructor replaces it with the POSITIONS_URL setting when
        /// that setting is present.
        /// </summary>
        private string _positionsURL = @"https://www.positions-chart.example/positions/";
        private List<ChartPosition> _chartPositions = new List<ChartPosition>();

        /// <summary>
        /// Order matters: the robot form is looked up before any chart is built, because NewChart
        /// reads its link channel and dock window id.
        /// </summary>
        public ChromiumPositionsControl(PositionsGrid positionsGrid) {

            // This call is required by the Windows Form Designer.
            InitializeComponent();

            _positionsGrid = positionsGrid;
            _positionsURL  = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "POSITIONS_URL", _positionsURL);

            FindExistingRobotForm();

            // Registers an action under this control's handle; Cleanup removes it by the same
            // handle.
            GuiEnvironment.PositionsWebBodyMouseClickActions.Add(new WebBodyClickAction() {
                Handle      = Handle,
                ClickAction = () => { _positionsGrid.HideContextMenu(); },
            });
 
            // If no valid browser is obtained, nothing is added or loaded, and every later script
            // call is skipped by the validity checks.
            InitializeChromium();
            if (IsValidWebBrowser()) {
                Controls.Add(_webBrowser);
                Navigate(_positionsURL);
            }
        }

        /// <summary>
        /// These three settings are read only when a chart is built or sorted, so a change shows
        /// after the next NewChart or page load.
        /// </summary>
        public bool ShowTodayPL {
            get { return _showTodayPL; }
            set { _showTodayPL = value; }
        }

        public bool VerticalChart {
            get { return _verticalChart; }
            set { _verticalChart = value; }
        }
        public bool LightMode {
            get { return _lightMode; }
            set { _lightMode = value; }
        }

        public bool IsValidWebBrowser() {
            return ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser);
        }

        /// <summary>
        /// Escapes quotes, backslashes and control characters without adding surrounding quotes, so
        /// callers wrap the result in \" themselves; for example A "B" Corp becomes A \"B\" Corp.
        /// </summary>
        private static string JsString(string value) {
            return System.Web.HttpUtility.JavaScriptStringEncode(value);
        }

        /// <summary>
        /// Goes over a snapshot of the open, undisposed forms; if several are Robot forms, the last
        /// one found is kept.
        /// </summary>
        private void FindExistingRobotForm() {
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList()) {
                if (f is Robot) {
                    _theRobot = (Robot) f;
                }
            }
        }

        /// <summary>
        /// Captures the page as PNG and blocks until the bytes arrive.
        /// </summary>
        public Bitmap GetBitmap()
        {
            Bitmap bitmap = null;
            byte[] bytes  = { };
            // The await runs inside Task.Run, so its continuation does not need the calling
            // thread, which task.Result keeps blocked.
            Task<byte[]> task = Task.Run(async () => { return await _webBrowser?.CaptureScreenshotAsync(CaptureScreenshotFormat.Png);});
            bytes = task.Result;

            // The Bitmap is created while the stream is open; GDI+ may read from that stream
            // later, so a copy that does not depend on the stream is returned.
            using (var ms = new MemoryStream(bytes))
            using (var image = new Bitmap(ms))
                bitmap = new Bitmap(image);

            return bitmap;
        }

        /// <summary>
        /// Failures are logged and swallowed, which can leave _webBrowser invalid or partly set up;
        /// callers rely on IsValidWebBrowser.
        /// </summary>
        private void InitializeChromium() {
            try {
                _webBrowser = BrowserManager.RequestChromiumWebBrowser(_positionsURL);
                if (ChromiumBrowserExtension.IsNotValidWebBrowser(_webBrowser, false)) {
                    return;
                }
                _webBrowser.Dock                                     = DockStyle.Fill;
                _webBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
                _webBrowser.JavascriptObjectRepository.Register("winformObj", new JavaScriptInteractionObj(_webBrowser), true, BindingOptions.DefaultBinder);
                _webBrowser.RequestHandler                           = new BrowserRequestHandler();
                _webBrowser.KeyboardHandler                          = new MyKeyboardHandler();
                // These two events drive the readiness flags: initialization loads the page, and a
                // finished load builds the chart.
                _webBrowser.LoadingStateChanged                     += OnLoadingStateChanged;
                _webBrowser.IsBrowserInitializedChanged             += OnIsBrowserInitializedChanged;
                _webBrowser.MenuHandler                              = new MenuHandler(_positionsGrid);
            } catch (Exception e) {
                e.ToString();
                TILogger.Error(e.Message, e);
            }
        }

        public void LoadPositionsURL() {
            Navigate(_positionsURL);
        }

        public void ShowDevTools() {
            if (IsValidWebBrowser()) {
                _webBrowser.ShowDevTools();
            }
        }

        /// <summary>
        /// Sends the current culture name, for example setLocaleLanguage("en-US"); it does nothing
        /// until the page has loaded.
        /// </summary>
        private void SetLocaleLanguage() {
            if (!IsValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded) {
                return;
            }
            var culture           = System.Globalization.CultureInfo.CurrentCulture.ToString();
            String scriptToExec   = "setLocaleLanguage(\"" + culture + "\");";
            _webBrowser.ExecuteScriptAsync(scriptToExec);
        }

        /// <summary>
        /// Asks the page to start an empty chart sized to the control, and marks cached adds as not
        /// yet shown so they will be sent again.
        /// </summary>
        public void NewChart() {
            _newPositionsShown   = false;
            SetLocaleLanguage();
   
            // The default channel is used unless the robot form supports symbol linking.
            string linkChannel   = SymbolLinkChannels.DefaultLinkChannel;
            string dockWindowID  = "";
            if (_theRobot is ISymbolLinkingChannel) {
                linkChannel = ((ISymbolLinkingChannel)_theRobot).GetLinkChannel();
            }
 

            // The dock window id is read on the control's thread, because this method can also be
            // reached from other threads.
            this.InvokeIfRequired(() => {
                dockWindowID    = GuiEnvironment.GetDockWindowID(_theRobot);
            });

            if (IsValidWebBrowser() && _webBrowserIsInitialized && _pageLoaded) {
                // The size leaves a 3-pixel margin; a 496 by 154 control gives newChart(493, 151,
                // ...). Each boolean flag is sent as 1 or 0.
                string scriptToExec = String.Format("newChart({0}, {1}, \"{2}\", \"{3}\", 1, {4}, {5}, {6});", Width-3, Height-3, linkChannel, dockWindowID, _showTodayPL ? "1" : "0", _verticalChart ? "1" : "0", _lightMode ? "1" : "0");
                _webBrowser.ExecuteScriptAsync(scriptToExec);
            }
        }

        /// <summary>
        /// Records the position as an add entry, then draws it right away only if the page is ready
        /// and visible and, in today's P/L mode, every add entry already has update values.
        /// </summary>
        public void AddPosition(string symbol, string companyName, string account, decimal entryPrice, decimal lastPrice, decimal shares, decimal exposure, decimal totalProfit, decimal todayProfit = 0.0M) {
            ChartPosition pendingDelete;
            // A new add cancels a pending delete for the same symbol and account, so the row is
            // not removed by the next update tick.
            if (AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && x.Delete), out pendingDelete))
                _chartPositions.Remove(pendingDelete);
            ChartPosition chartPosition;
            // An existing add entry is left as it is; this lets AddPositionsFromCache call back
            // into this method without creating duplicates.
            if (!AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && !x.Update && !x.Delete), out chartPosition))
                _chartPositions.Add(new ChartPosition {
                    Symbol       = symbol,
                    CompanyName  = companyName,
                    Account      = account,
                    EntryPrice   = entryPrice,
                    LastPrice    = lastPrice,
                    Shares       = shares,
                    Exposure     = exposure,
                    TotalProfit  = totalProfit,
                    TodayProfit  = todayProfit,
                    Update       = false,
                    Updated      = false,
                    Delete       = false,
                });

            // When the page is not ready or the control is hidden, the position is only cached and
            // is drawn later by the load or visibility handlers.
            if (ChromiumBrowserExtension.IsNotValidWebBrowser(_webBrowser, false) || !_webBrowserIsInitialized || !_pageLoaded || !Visible) {
                if (IsValidWebBrowser() && _webBrowserIsInitialized && _pageLoaded && !Visible) {
                    // Indicate existing positions in cache chart i.e. new chart was not called and did not delete positions in chart.
                    _newPositionsShown   = false;
                }
                return;
            }

            // In today's P/L mode, adds wait until every add entry has been updated, since the
            // sort and today's figures depend on those values. The timer then replays the whole
            // cache sorted.
            if (_showTodayPL && _pageLoaded && !_newPositionsShown && !AllNewPositionsUpdated()) {
                this.InvokeIfRequired(() => {
                    if (!addTimer.Enabled)
                        addTimer.Start();
                });
                return;
            }

            // Strings are escaped with JsString; shares is written in the invariant culture
            // format.
            String scriptToExec = String.Format("addPosition(\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",{5},\"{6}\",\"{7}\",\"{8}\");",
                JsString(symbol), JsString(companyName), JsString(account), ServerFormats.ToJavascriptString((double) entryPrice), ServerFormats.ToJavascriptString((double) lastPrice), shares.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ServerFormats.ToJavascriptString((double) exposure), ServerFormats.ToJavascriptString((double) totalProfit), ServerFormats.ToJavascriptString((double) todayProfit));
            // A JavaScript argument list needs a '.' decimal point, so numbers use invariant or
            // JavaScript formatting; under a comma culture, shares 1234.5 would otherwise be
            // written 1234,5 and split into two arguments.
            _webBrowser?.ExecuteScriptAsync(scriptToExec);
            _newPositionsShown = true;
        }

        /// <summary>
        /// Stores the values twice: on the add entry, so a later replay uses current figures and
        /// marks it Updated, and on an update entry, which the update timer sends and then removes.
        /// </summary>
        public void UpdatePosition(string symbol, string account, decimal entryPrice, decimal lastPrice, decimal shares, decimal exposure, decimal totalProfit, decimal todayProfit = 0.0M) {
            ChartPosition ChartPosition1;
            if (AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && !x.Update && !x.Delete), out ChartPosition1)) {
                ChartPosition1.EntryPrice  = entryPrice;
                ChartPosition1.LastPrice   = lastPrice;
                ChartPosition1.Shares      = shares;
                ChartPosition1.Exposure    = exposure;
                ChartPosition1.TotalProfit = totalProfit;
                ChartPosition1.TodayProfit = todayProfit;
                ChartPosition1.Updated     = true;
            }

            ChartPosition ChartPosition2;
            // Only one update entry exists per symbol and account; repeated calls between ticks
            // overwrite it, so only the newest values are sent.
            if (AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && x.Update), out ChartPosition2)) {
                ChartPosition2.EntryPrice  = entryPrice;
                ChartPosition2.LastPrice   = lastPrice;
                ChartPosition2.Shares      = shares;
                ChartPosition2.Exposure    = exposure;
                ChartPosition2.TotalProfit = totalProfit;
                ChartPosition2.TodayProfit = todayProfit;
            }
            else {
                _chartPositions.Add(new ChartPosition {
                    Symbol       = symbol,
                    Account      = account,
                    EntryPrice   = entryPrice,
                    LastPrice    = lastPrice,
                    Shares       = shares,
                    Exposure     = exposure,
                    TotalProfit  = totalProfit,
                    TodayProfit  = todayProfit,
                    Update       = true,
                    Delete       = false
                });
            }

            // The timer is started only when the page can receive scripts; otherwise the update
            // entry waits for the next tick that some later call starts.
            if (!IsValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded || !Visible) {
                return;
            }

            this.InvokeIfRequired(() => {
                if (!updateTimer.Enabled)
                    updateTimer.Start();
            });
        }

        /// <summary>
        /// Sends each update entry to the page and removes it from the cache; add entries keep the
        /// values copied into them by UpdatePosition.
        /// </summary>
        private void UpdatePositionsFromCache() {
            if (!IsValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded || !Visible) {
                return;
            }

            List<ChartPosition> limSymbols;
            if (AutoTradeExtensions.TryFindAll(_chartPositions, x => x.Update, out limSymbols)) {
                foreach (ChartPosition ChartPosition in limSymbols) {
                    String scriptToExec = String.Format("updatePosition(\"{0}\",\"{1}\",\"{2}\",\"{3}\",{4},\"{5}\",\"{6}\",\"{7}\");",
                        JsString(ChartPosition.Symbol), JsString(ChartPosition.Account), ServerFormats.ToJavascriptString((double) ChartPosition.EntryPrice), ServerFormats.ToJavascriptString((double) ChartPosition.LastPrice), ChartPosition.Shares.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        ServerFormats.ToJavascriptString((double) ChartPosition.Exposure), ServerFormats.ToJavascriptString((double) ChartPosition.TotalProfit), ServerFormats.ToJavascriptString((double) ChartPosition.TodayProfit));
                    // The browser and visibility are checked again, because DoEvents inside this
                    // loop lets other messages run between scripts.
                    if (IsValidWebBrowser() && this.Visible) {
                        _webBrowser?.ExecuteScriptAsync(scriptToExec);
                    }
                    // Allow browser to handle its event loop to show updated position.
                    System.Windows.Forms.Application.DoEvents();
                    _chartPositions.Remove(ChartPosition);
                }
            }
        }

        /// <summary>
        /// Replays every add entry, highest profit first, through AddPosition, so the readiness and
        /// today's P/L gates apply to each one.
        /// </summary>
        private void AddPositionsFromCache() {
            List<ChartPosition> limSymbols;
            if (AutoTradeExtensions.TryFindAll(_chartPositions, x => (!x.Update && !x.Delete), out limSymbols)) {
                limSymbols = SortPositions(limSymbols);
                foreach (ChartPosition ChartPosition in limSymbols) {
                    AddPosition(ChartPosition.Symbol,ChartPosition.CompanyName, ChartPosition.Account, ChartPosition.EntryPrice, ChartPosition.LastPrice, ChartPosition.Shares, ChartPosition.Exposure, ChartPosition.TotalProfit, ChartPosition.TodayProfit);
                    // Allow browser to handle its event loop to show updated position.
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Drops any add or update entry for the symbol and account, then records a single delete
        /// entry that the update timer sends to the page.
        /// </summary>
        public void DeletePosition(string symbol, string account) {
            ChartPosition ChartPosition1;
            if (AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && !x.Update && !x.Delete), out ChartPosition1)) {
                _chartPositions.Remove(ChartPosition1);
            }

            ChartPosition ChartPosition2;
            if (AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && x.Update), out ChartPosition2)) {
                _chartPositions.Remove(ChartPosition2);
            }

            ChartPosition ChartPosition3;
            // The duplicate check keeps one delete entry per symbol and account, so repeated
            // deletes send only one deletePosition call.
            if (!AutoTradeExtensions.TryFind(_chartPositions, x => (x.Symbol == symbol && x.Account == account && x.Delete), out ChartPosition3)) {
                _chartPositions.Add(new ChartPosition {
                    Symbol      = symbol,
                    Account     = account,
                    Delete      = true
                });
            }

            if (!IsValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded || !Visible ) {
                return;
            }

            this.InvokeIfRequired(() => {
                if (!updateTimer.Enabled)
                    updateTimer.Start();
            });
        }

        /// <summary>
        /// Sends the pending deletes to the page. If every cache entry is a delete, the page is
        /// reloaded instead: for example, a cache holding 2 entries that are both deletes is
        /// cleared, and the reload runs NewChart with an empty cache.
        /// </summary>
        private void DeletePositionsFromCache() {
            if (!IsValidWebBrowser() || !_webBrowserIsInitialized || !_pageLoaded || !Visible) {
                return;
            }

            // if all positions are deleted use newChart
            if (_chartPositions.Count(x => (x != null && x.Delete)) > 0 ) {
                if (_chartPositions.Count(x => (x != null && x.Delete)) == _chartPositions.Count() ) {
                    ClearPositionsCache();
                    LoadPositionsURL();
                    return;
                }
            }
            List<ChartPosition> limSymbols;
            // Each delete entry is removed after its script is sent, so the next tick does not
            // send it again.
            if (AutoTradeExtensions.TryFindAll(_chartPositions, x => x.Delete, out limSymbols)) {
                foreach (ChartPosition ChartPosition in limSymbols) {
                    String scriptToExec = "deletePosition(\"" + JsString(ChartPosition.Symbol) + "\",\"" + JsString(ChartPosition.Account) + "\");";
                    if (IsValidWebBrowser() && this.Visible) {
                        _webBrowser?.ExecuteScriptAsync(scriptToExec);
                    }
                    // Allow browser to handle its event loop to show updated position.
                    System.Windows.Forms.Application.DoEvents();
                    _chartPositions.Remove(ChartPosition);
                }
            }
        }

        /// <summary>
        /// Orders by today's profit or total profit to match the chart mode, largest first; for
        /// example, 50, -10 and 20 are replayed as 50, 20, -10.
        /// </summary>
        private List<ChartPosition> SortPositions(List<ChartPosition> positions) {
            if (_showTodayPL) {
                return positions.OrderByDescending(x => x.TodayProfit).ToList();
            } 
            else {
                return positions.OrderByDescending(x => x.TotalProfit).ToList();
            }
        }

        public void ClearPositionsCache() {
            _chartPositions.Clear();
        }

        /// <summary>
        /// Loads only once the browser control's handle has been created; before that,
        /// OnIsBrowserInitializedChanged performs the load.
        /// </summary>
        private void Navigate(String url) {
            try {
                if (IsValidWebBrowser() && _webBrowser.Created) {
                    _webBrowser.Load(url);
                }
            } catch (Exception e) {
                e.ToString();               
                TILogger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// When raised off the control's thread, the handler posts itself back to that thread and
        /// returns. On each finished load it builds a new chart and replays the cache, including
        /// after the reload done by DeletePositionsFromCache.
        /// </summary>
        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs args) {
            if (InvokeRequired) {
                BeginInvoke((Action)(() => OnLoadingStateChanged(sender, args)));
                return;
            }
            try {
                if (!args.IsLoading) {
                    if (IsValidWebBrowser() && GuiEnvironment.ShowDevTools) _webBrowser.ShowDevTools();
                    _pageLoaded = true;
                    NewChart();
                    if (_chartPositions.Count > 0) {
                        AddPositionsFromCache();
                    }
                }
            } catch (Exception e) {
                String strStackTrace = e.StackTrace;
                TILogger.Error(e.Message, e);
            }
        }

        private void OnIsBrowserInitializedChanged(object sender, EventArgs e) {
            if (IsValidWebBrowser()) {
                _positionsGrid.EnableShowChromeDevToolsMenuItem();
                // The page is loaded here before the flag is set; the load completes through
                // OnLoadingStateChanged, which checks only the browser itself.
                _webBrowser.Load(_positionsURL);
                _webBrowserIsInitialized = true;
            }
        }

        /// <summary>
        /// Stops the timers first so that no tick touches the browser while it is being released.
        /// The handlers are then detached before the browser goes to BrowserManager for disposal,
        /// so that a late load event cannot call NewChart. The browser is released here only if it
        /// finished initializing.
        /// </summary>
        public void Cleanup() {
            addTimer.Stop();
            updateTimer.Stop();
            GuiEnvironment.DeletePositionsWebBodyClickAction(Handle);
            if (IsValidWebBrowser() && _webBrowserIsInitialized) {
                try {
                    Hide();
                    _webBrowser.Stop();

                    SuspendLayout();
                    _webBrowser.LoadingStateChanged      -= OnLoadingStateChanged;
                    _webBrowser.IsBrowserInitializedChanged -= OnIsBrowserInitializedChanged;
                    if (Controls.Contains(_webBrowser)) {
                        Controls.Remove(_webBrowser);
                    }
                    ResumeLayout(false);
                    BrowserManager.RequestBrowserDisposal(_webBrowser);
                } catch (Exception e) {
                    e.ToString();
                    TILogger.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Replaces Chromium's native context menu with the positions grid's menu.
        /// </summary>
        internal class MenuHandler : IContextMenuHandler {
            private PositionsGrid _positionsGrid;

            public MenuHandler(PositionsGrid positionsGrid) {
                _positionsGrid = positionsGrid;
            }

            bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
            {
                return false;
            }

            void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model){
                // Clearing the model leaves Chromium no items to show, so only the grid's menu
                // appears.
                model.Clear();
                _positionsGrid.ShowContextMenu();
            }

            bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                return false;
            }

            void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame){
            }
        }

        /// <summary>
        /// Stops first so that one tick handles the whole batch gathered since the timer started.
        /// Updates are sent before deletes.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e) {
            updateTimer.Stop();
            UpdatePositionsFromCache();
            DeletePositionsFromCache();
        }

        /// <summary>
        /// Keeps restarting until every add entry has update values, then marks the adds as shown,
        /// so the replayed AddPosition calls pass the today's P/L gate.
        /// </summary>
        private void addTimer_Tick(object sender, EventArgs e) {
            addTimer.Stop();
            if (AllNewPositionsUpdated()) {
                _newPositionsShown = true;
                AddPositionsFromCache();
            } else {
                addTimer.Start();
            }
        }
     
        /// <summary>
        /// True when every add entry has Updated set. It is false for an empty cache, and true when
        /// the cache holds only update or delete entries. For example, 3 add entries with 2 updated
        /// gives 3 compared with 2, which is false.
        /// </summary>
        private bool AllNewPositionsUpdated() {
            if (_chartPositions.Count > 0) {
                return _chartPositions.Count(x => x != null && !x.Update && !x.Delete) == _chartPositions.Count(x => x != null && !x.Update && !x.Delete && x.Updated);
            }
            return false;
        }

        /// <summary>
        /// When the control becomes visible after the page has loaded and the adds are not shown,
        /// the add timer replays them.
        /// </summary>
        private void ChromiumPositionsControl_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible && _pageLoaded && !_newPositionsShown && !addTimer.Enabled)
                addTimer.Start();
        }
    }
}
