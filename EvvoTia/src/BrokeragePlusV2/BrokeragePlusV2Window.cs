using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using Informacija;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.IO;
using System.Collections.Generic;
using CyleNia.TIProGUI.ModernTheme;
using System.Linq;
using CyleNia.TIProGUI.OptionsV2;
using CyleNia.XML;
using System.Xml;
using System.Reflection;


namespace EvvoTia.BrokeragePlusV2
{
    using WindowDocumentDock = CyleNia.TIProGUI.WindowDocumentDock;

	public class BrokeragePlusV2Window : Form
        , IAcceptSymbolLinking
        , ISymbolLinkingChannel
        , ISnapToGrid
        , ISaveLayout
        , IFollowEverySymbolLink
	{
        public const string FORM_TYPE = "BROKERAGE_PLUS_V2";
        private const string DockTabTitle = "Brokerage+";
        private const string DefaultDockName = "MainDockForm";
        private const string DefaultDockTitle = "CyleNia Pro Dock";

        private readonly ModernFrameHost _elementHost;
        private BrokeragePlusV2View _view;
        private readonly BrokeragePlusV2Engine _engine;
        private readonly FormSnapper _formSnapper;

	public void ShowMoneyMachineSettings() { _view?.ShowMoneyMachineSettings(); }
        public BrokeragePlusV2Engine Engine { get { return _engine; } }

        // The form that holds this window: the dock's form while docked, else this itself.
        public Form OwnerWindow { get { return IsDocked ? (TopLevelControl as Form) ?? this : this; } }
        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);
        public WindowIconCache WindowIconCache { get { return _windowIconCache; } }
        public bool Pinned { get; set; }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode baseNode = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            // Without a document to create elements in, only the base node is saved.
            if (baseNode?.OwnerDocument == null) return;
            // The engine is outside the layout, so the layout carries the arrangements, the popped-out panes and the window shape.
            var (floatingArrangement, dockedArrangement) = CurrentArrangements();
            XmlElement arrangements = baseNode.OwnerDocument.CreateElement(ArrangementsNode);
            arrangements.SetAttribute("FLOATING", floatingArrangement ?? "");
            arrangements.SetAttribute("DOCKED", dockedArrangement ?? "");
            arrangements.SetAttribute("POPPED", BrokeragePlusV2Settings.Instance.PoppedPanes ?? "");
            arrangements.SetAttribute("WINDOW", BrokeragePlusV2Settings.Instance.CaptureWindow(true));
            baseNode.AppendChild(arrangements);
        }

        // Rebuilds the pane tree from the stored arrangements after they change while the view is already on screen; a new host construction reads the setting again.
        internal void RebuildView()
        {
            _elementHost.Frame.View = null;
            _view = BrokeragePlusV2View.Rebuild(_engine);
            _elementHost.Frame.View = _view;
            _view.TakeHost(this);
            SetLinkChannel(_linkChannel);
        }

        // The arrangement on screen now goes in its own slot; the other slot keeps what was stored.
        private (string Floating, string Docked) CurrentArrangements()
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            string onScreen = settings.CaptureArrangement();
            // Example: while docked, the on-screen panes go into DOCKED and FLOATING keeps its
            // stored value.
            return _arrangementDocked ? (settings.FloatingArrangement, onScreen) : (onScreen, settings.DockedArrangement);
        }

        // The window shape chosen in Options; nothing happens while none is chosen.
        private static void ApplyDefaultWindow()
        {
            var settings = BrokeragePlusV2Settings.Instance;
            if (!string.IsNullOrWhiteSpace(settings.DefaultWindow)) settings.ApplyWindow(settings.DefaultWindow);
        }

        // The arrangements saved with this window in a window-set or the last shutdown, each into its slot, and the layout currently on screen is the one switched in.
        private static void ApplyLayoutArrangements(XmlNode description, bool docked)
        {
            XmlElement element = null;
            foreach (XmlNode node in description.ChildNodes)
                if (node is XmlElement child && child.Name == ArrangementsNode) { element = child; break; }
            if (element == null) return;

            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            if (element.HasAttribute("WINDOW")) settings.ApplyWindow(element.GetAttribute("WINDOW"));
            string floating = element.GetAttribute("FLOATING");
            string docke = element.GetAttribute("DOCKED");
            if (!string.IsNullOrWhiteSpace(floating)) settings.FloatingArrangement = floating;
            if (!string.IsNullOrWhiteSpace(docke)) settings.DockedArrangement = docke;
            if (element.HasAttribute("POPPED")) settings.PoppedPanes = element.GetAttribute("POPPED");
            string onScreen = docked ? docke : floating;
            // The slot for the current shape is preferred. When it is empty, the other slot is
            // applied, so a first docked restore still shows the floating arrangement. When both
            // are empty, the empty string is passed on.
            settings.ApplyArrangement(string.IsNullOrWhiteSpace(onScreen) ? (docked ? floating : docke) : onScreen);
            settings.ActiveArrangementDocked = docked;
            settings.Save();
        }

        public static void RegisterLayout(Func<BrokeragePlusV2Engine> createEngine)
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE,
                delegate (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
                {
                    // Only one instance of this window exists; restoring it again would show one we already have open.
                    if (Application.OpenForms.OfType<BrokeragePlusV2Window>().Any(f => !f.IsDisposed)) return;

                    BrokeragePlusV2Engine engine = createEngine();
                    if (engine == null) return;

                    // A window counts as docked only when the restore runs in dock-panel mode and
                    // the saved BASE node says it was docked. Outside dock-panel mode it always
                    // floats.
                    bool docked = dockPanelMode && XmlHelper.Property(XmlHelper.Node(description, "BASE"), "Docked", dockPanelMode);
                    // A floating window may wait until startup reveals it; it is built then unless one has opened in the meantime.
                    if (!docked && StartupReveal.DeferUntilRevealed(description,
                        () => { if (!Application.OpenForms.OfType<BrokeragePlusV2Window>().Any(f => !f.IsDisposed)) BuildFromLayout(engine, description, docked, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID); }))
                        return;

                    BuildFromLayout(engine, description, docked, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                });
        }

        // Applies the layout's saved arrangements and builds the window from them.
        // Everything the build and the initial dock state write to the preferences is saved in one batch.
        private static void BuildFromLayout(BrokeragePlusV2Engine engine, XmlNode description, bool docked, bool ignorePosition, bool cascadePosition,
            bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            using (BrokeragePlusV2Settings.BatchSaves())
            {
                // The arrangements are written before the window is built, because the constructor
                // takes the active slot and the shared view from the settings.
                ApplyLayoutArrangements(description, docked);
                // This static flag is read and cleared by the next constructor. It must be set
                // right before the window is built, or some other open would skip the default
                // shape.
                _restoringFromLayout = true;
                BrokeragePlusV2Window window = new BrokeragePlusV2Window(engine);
                if (!ignorePosition) window.StartPosition = FormStartPosition.Manual;
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                window.SetSnapToGrid(GuiEnvironment.SnapToGrid);
                // RestoreBase may have put the window in a dock tab. This call brings the minimum
                // size, fill style and arrangement slot in line with where it ended up.
                window.OnDockStateChanged();
            }
        }

        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        protected override void WndProc(ref Message m)
        {
            // The Windows X button on the taskbar window menu, and on the in-app chrome close button.
            if (WM_SYSCOMMAND == m.Msg)
            { 
              // WM_SYSCOMMAND uses the low four bits of wParam internally, so they are masked off
              // before comparing with SC_CLOSE. Any close from the system menu, the X or Alt+F4
              // sets the flag.
              if (SC_CLOSE == ((int)m.WParam & 0xFFF0)) _userAskedToClose = true;
            };
            base.WndProc(ref m);

        }

        // Remembers that the main form has closed, so the child can tell the difference between being closed by the user and being torn down as part of a shutdown.
        private static bool _applicationClosing;
        // Whether the main form's closing is already watched, so the handler is added only once rather than every time a child window is built.
        private static bool _watchingMainForm;

        private static void WatchForShutdown()
        {
            if (_watchingMainForm) return;
            // The main form is found by its type name, not its type. The first live match is the
            // one watched.
            Form mainForm = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != null && !x.IsDisposed && "MainForm" == x.GetType().Name);
            if (mainForm == null) return;
            // The flag is set only once a main form is found. A window built before the main form
            // exists tries again next time.
            _watchingMainForm = true;
            // The handler is never removed and the flag is never reset. Once the main form has
            // closed, every later close of this window is treated as shutdown.
            mainForm.FormClosed += (s, e) => _applicationClosing = true;
        }

        private readonly System.ComponentModel.Container _components = new System.ComponentModel.Container();
        #region Symbol Linking
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        public BrokeragePlusV2Window(BrokeragePlusV2Engine engine)
        {
            WatchForShutdown();
            // Opening from a saved layout should not also get the configured window placed over it; only a fresh open takes the shape chosen in Options.
            if (_restoringFromLayout) _restoringFromLayout = false;
            else ApplyDefaultWindow();
            _engine = engine;
            Text = "Brokerage Plus ver2";
            Name = GetType().Name;
            Icon = BPlusTitleIcon.For(SymbolLinkChannels.DefaultLinkChannel);
            // The smallest the floating window may be dragged to.
            MinimumSize = FloatingMinimumSize;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            // The size always comes from the settings, but the place only when one was saved.
            // Otherwise the window opens centred.
            Size = WindowSizing.Pixels(new Size(settings.WindowWidth, settings.WindowHeight));
            if (HasSavedLocation(settings))
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(WindowSizing.Pixels(settings.WindowLeft), WindowSizing.Pixels(settings.WindowTop));
            }
            else StartPosition = FormStartPosition.CenterScreen;
            // Maximising is set before the first show. The normal bounds still come from the saved
            // size.
            if (settings.WindowMaximized) WindowState = FormWindowState.Maximized;

            _arrangementDocked = settings.ActiveArrangementDocked;
            _view = BrokeragePlusV2View.Shared(engine);
            // Wraps the view in the modern frame with the brokerage icon.
            _elementHost = ModernFrameChrome.Attach(this, _view, ModernIcons.Get("Mc.Icon.Brokerage"));
            Controls.Add(_elementHost);
            PaintThemeGround();

            _view.TakeHost(this);
            RestoreLinkChannel();
            _formSnapper = new FormSnapper(_components) {ContainerControl = this, Enabled = false, FamilyName="", SnapDistance=20};
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
            System.EventHandler themeChanged = (s, e) =>
            {
                // The theme can change while this window is open; the title icon and the window's background are painted here, so both are redone.
                if (IsDisposed || Disposing) return;
                Action restore = () =>
                {
                    SymbolLinkingChannelsHelper.SetFormIcon(this, BPlusTitleIcon.For(_linkChannel));
                    PaintThemeGround();
                };
                // Theme changes may be raised off the UI thread, so the repaint is marshalled onto
                // it.
                if (InvokeRequired) BeginInvoke(restore); else restore();
            };
            ModernThemeService.Changed += themeChanged;
            FormClosed += (s, e) => ModernThemeService.Changed -= themeChanged;
            // The view is shared between hosts. It is released and detached from the frame so a
            // later window or rebuild can take it.
            FormClosed += (s, e) => { _view.ReleaseHost(); if (_elementHost != null && !_elementHost.IsDisposed) _elementHost.Frame.View = null; };
            ResizeEnd += (s, e) => SaveWindowBounds();
            // The bounds are saved before the question is asked, so they are kept even when the
            // trader cancels or the close goes ahead.
            FormClosing += (s, e) => { SaveWindowBounds(); AskAboutConnections(e); };
            // This is a debounce. Each move or resize restarts the 500 ms timer, so a drag saves
            // once, half a second after it stops.
            _boundsSaveTimer = new Timer(_components) { Interval = 500 }; _boundsSaveTimer.Tick += (s, e) => { _boundsSaveTimer.Stop(); SaveWindowBounds(); };
            LocationChanged += (s, e) => QueueBoundsSave(); SizeChanged += (s, e) => QueueBoundsSave();
             Load += (s, e) => { if (!IsDocked) LayoutManager.MakeFullyVisible(this, null); };
            // Tracking starts only once the window is shown. The size and location set in the
            // constructor and during layout restore would otherwise queue saves of values just
            // read.
            Shown += (s, e) => _trackBounds = true;            
        }

        // Paints the window ground in the theme's background colour, or a dark default when the theme has none.
        private void PaintThemeGround()
        {
            System.Windows.Media.SolidColorBrush bg = _view?.TryFindResource("BgBrush") as System.Windows.Media.SolidColorBrush;
            // A theme brush's alpha is dropped, because the WinForms back colour is painted
            // opaque.
            Color ground = bg == null ? Color.FromArgb(5, 8, 11) : Color.FromArgb(bg.Color.R, bg.Color.G, bg.Color.B);
            BackColor = ground;
            if (_elementHost != null && !_elementHost.IsDisposed) _elementHost.BackColor = ground;
        }

        /// <summary>
        /// Snapping is forced off while docked. The Windows 10 size adjustments are set only when
        /// snapping turns on, and the call returns early when nothing changes.
        /// </summary>
        public void SetSnapToGrid(bool enabled) { enabled = enabled && !IsDocked; if (_formSnapper.Enabled == enabled) return; _formSnapper.Enabled = enabled; if (GuiEnvironment.RunningWin10 && enabled) { _formSnapper.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE; _formSnapper.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE; } }

        /// <summary>
        /// The dock panel this window is hosted in, or null while it floats as its own window.
        /// </summary>
        private WindowDocumentDock DockTab { get { return ParentForm as WindowDocumentDock; } }

        /// <summary>
        /// True while the window lives in a dock panel's document tab instead of as a window of its own; the snap guides only make sense for the floating shape, so they are off while docked.
        /// </summary>
        public bool IsDocked { get { return DockTab != null; } }

        /// <summary>
        /// Drop the window into the main dock panel's document area.
        /// </summary>
        public void SendToDock()
        {
            if (IsDocked) return;

            // The dock has no placement of its own, so the floating bounds and the maximised flag are what bring it back, the same as at startup.
            SaveWindowBounds();

            LayoutManager manager = LayoutManager.Instance();
            MainDockForm dock = manager.DockPanelFormFocused;
            if (dock == null || dock.IsDisposed) dock = manager.MainDockFormList.FirstOrDefault(d => d != null && !d.IsDisposed);
            DockInto(dock != null ? dock.Name : DefaultDockName, dock != null ? dock.Text : DefaultDockTitle, "");
        }

        private void DockInto(string dockName, string dockTitle, string dockPanelID)
        {
            // A maximised or minimised form is returned to normal before it is reparented into the
            // tab, so the tab gets an ordinary child.
            if (WindowState != FormWindowState.Normal) WindowState = FormWindowState.Normal;
            // The window is hidden before it moves into the dock, so it does not flash as a
            // separate top-level window.
            Hide();
            SetSnapToGrid(false);
            LayoutManager.AddFormToDockPanelForm(this, DockTabTitle, dockName, dockTitle, dockPanelID);
            OnDockStateChanged();
        }

        /// <summary>
        /// Move the window out of the dock and float it on its own.
        /// </summary>
        public void Undock()
        {
            WindowDocumentDock tab = DockTab;
            if (tab == null) return;

            Hide();
            // The form is detached from the tab and the tab's reference cleared before the tab
            // closes. Otherwise closing the tab would close this window with it.
            tab.Controls.Remove(this);
            tab.ChildForm = null;

            // Take the window off the dock form's list of children before the tab closes.
            if (tab.DockHandler.DockPanel?.FindForm() is MainDockForm dock) dock.ChildForms.Remove(this);
            tab.Close();

            // The form was a child control in the tab. It has to become top level with a sizable
            // border again before it can be shown on its own.
            TopLevel = true;
            FormBorderStyle = FormBorderStyle.Sizable;

            // Floats back where it was rather than wherever the dock last left it.
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            StartPosition = FormStartPosition.Manual;
            Size = WindowSizing.Pixels(new Size(settings.WindowWidth, settings.WindowHeight));
            // -1 in both coordinates means no place has been saved, so the window is centred
            // instead.
            if (HasSavedLocation(settings)) Location = new Point(WindowSizing.Pixels(settings.WindowLeft), WindowSizing.Pixels(settings.WindowTop));
            else CenterToScreen();
            LayoutManager.MakeFullyVisible(this, null);

            Show();
            // Maximising happens after Show so the window first gets its normal bounds.
            // RestoreBounds then holds the saved size.
            if (settings.WindowMaximized) WindowState = FormWindowState.Maximized;
            Activate();
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
            OnDockStateChanged();
        }

        private void OnDockStateChanged()
        {
            bool docked = IsDocked;
            // Docked, the tab decides the size; floating keeps its floor.
            MinimumSize = docked ? Size.Empty : FloatingMinimumSize;
            Dock = docked ? DockStyle.Fill : DockStyle.None;

            // Each shape keeps its own arrangement of the panes.
            if (docked != _arrangementDocked) SwitchArrangement(docked);

            // Keep the dock tab titled after this window.
            WindowDocumentDock tab = DockTab;
            if (tab != null && tab.Text != DockTabTitle) tab.Text = DockTabTitle;
            // The dock-window channel applies only to docked windows. A floating window falls back
            // to the default channel.
            if (!docked && _linkChannel == SymbolLinkChannels.DockWindowChannel) SetLinkChannel(SymbolLinkChannels.DefaultLinkChannel);
            _view.OnHostDockStateChanged(docked);

        }

        private const string ArrangementsNode = "ARRANGEMENTS";
        // Which of the two stored arrangements is on screen; the engine and its brokers stay connected when it switches.
        private bool _arrangementDocked;
        // Set around a restore from a saved layout, so its placement is what the layout saved rather than the shape chosen in Options.
        private static bool _restoringFromLayout;

        private void SwitchArrangement(bool toDocked)
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            string onScreen = settings.CaptureArrangement();
            if (_arrangementDocked) settings.DockedArrangement = onScreen; else settings.FloatingArrangement = onScreen;

            string next = toDocked ? settings.DockedArrangement : settings.FloatingArrangement;
            // With no docked arrangement stored yet, the docked layout is a compact version of the current one. From the first switch onwards each arrangement remembers its own.
            if (string.IsNullOrWhiteSpace(next) && toDocked) next = settings.CompactArrangementFromCurrent();
            // The view is rebuilt only when there is a target arrangement and it differs from the
            // one on screen. An empty floating slot leaves the panes as they are.
            bool rebuild = !string.IsNullOrWhiteSpace(next) && next != onScreen;
            if (rebuild) settings.ApplyArrangement(next);

            // The slot flag is updated before the rebuild, so a save during or after it records
            // the arrangement under the new shape.
            _arrangementDocked = toDocked;
            settings.ActiveArrangementDocked = toDocked;
            settings.Save();
            if (rebuild) RebuildView();
        }

        #endregion Symbol Linking

        private static readonly Size FloatingMinimumSize = new Size(360, 400);

        protected override void Dispose(bool disposing)
        {
            if (disposing) _components.Dispose();
            base.Dispose(disposing);
        }

        #region IAcceptSymbolLinking Members
        
        public string LinkChannel
        {
            get
            {
                return _linkChannel;
            }
            set
            {
                _linkChannel = value;
            }
        }

        public bool LinkEnabled 
        {
          get { return true; }
          set {}
        }
        
        public void ChangeSymbol(string symbol, RowData rowData, string sourceWindow)
        {
            _view.ReceiveSymbolLink(symbol, rowData, sourceWindow);
        }
                
        #endregion
        #region ISymbolLinkingChannel Members
        
        public string CurrentSymbol()
        {
             return _view.CurrentLinkedSymbol;
        }

        public void SetLinkChannel(string linkChannel)
        {
            // Null or empty falls back to the default channel, so _linkChannel is never empty
            // after this call.
            if (string.IsNullOrEmpty(linkChannel)) linkChannel = SymbolLinkChannels.DefaultLinkChannel;
            _linkChannel = linkChannel;
            SymbolLinkingChannelsHelper.SetFormIcon(this, BPlusTitleIcon.For(linkChannel));
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            // The settings are written only when the channel really changes. RestoreLinkChannel
            // and RebuildView call this with the stored value, so they save nothing.
            if (settings.LinkChannel != linkChannel) { settings.LinkChannel = linkChannel; settings.Save(); }
            _view?.RefreshLinkChannelChoices();
        }

        private void RestoreLinkChannel()
        {
            string saved = BrokeragePlusV2Settings.Instance.LinkChannel;
            // The dock-window channel is never restored, because a newly built window may be
            // floating. An unknown or null channel also becomes the default. The default itself is
            // always kept.
            bool keep = saved == SymbolLinkChannels.DefaultLinkChannel
                || (saved != SymbolLinkChannels.DockWindowChannel && SymbolLinkChannels.Channels.ContainsKey(saved ?? ""));
            SetLinkChannel(keep ? saved : SymbolLinkChannels.DefaultLinkChannel);
        }
        
        public string GetLinkChannel()
        {
            return _linkChannel;
        }

        #endregion  ISymbolLinkingChannel Members

        #region Window placement

        // Keeps the floating bounds up to date as the window is moved and resized, so they survive closing, a restart or a dock round trip; a maximised window is saved as maximised rather than as its maximised bounds.
        private void SaveWindowBounds()
        {
            // A docked, non-top-level or minimised window has no floating bounds worth keeping, so
            // the stored values stay as they were.
            if (IsDocked || !TopLevel || WindowState == FormWindowState.Minimized) return;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            settings.WindowMaximized = WindowState == FormWindowState.Maximized;
            // A maximised window reports its monitor's bounds, which would put the next open back on the primary monitor.
            Rectangle b = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            // Values are stored at 96 DPI. For example, at 150% scaling a width of 1200 px is
            // stored as 800 and turned back into pixels on the next open.
            settings.WindowWidth = WindowSizing.At96(b.Width);
            settings.WindowHeight = WindowSizing.At96(b.Height);
            settings.WindowLeft = WindowSizing.At96(b.Left);
            settings.WindowTop = WindowSizing.At96(b.Top);
            settings.Save();
        }

        private void QueueBoundsSave()
        {
            if (!_trackBounds || IsDocked) return;
            _boundsSaveTimer.Stop();
            _boundsSaveTimer.Start();
        }

        private static bool HasSavedLocation(BrokeragePlusV2Settings settings)
        {
            // -1 is the "never placed" value. A window counts as placed when either coordinate has
            // been set.
            return settings.WindowLeft != -1 || settings.WindowTop != -1;
        }

        private readonly Timer _boundsSaveTimer;
        private bool _trackBounds;

        // While set, closing the window asks nothing.
        internal static bool ApplicationClosing;
        /// <summary>
        /// Shows the one instance of the window, floating or in a dock; an instance already open is brought to the front instead.
        /// </summary>
        public static void ShowInstance(BrokeragePlusV2Engine engine, bool openInDock = false, string dockName = DefaultDockName, string dockTitle = DefaultDockTitle)
        {
            // Only one instance is allowed. If one exists it is surfaced and the arguments are
            // ignored.
            if (BringExistingToFront()) return;
            BrokeragePlusV2Window window = new BrokeragePlusV2Window(engine);
            if (openInDock) window.DockInto(dockName, dockTitle, ""); else window.Show();
        }

        /// <summary>
        /// Surface an already-open instance: reopening from the Window menu must not stack a second copy of the window when the trader only wanted to see what they already have. Returns false when there is none, so the caller builds one.
        /// A docked instance is reached by activating its tab and bringing its dock to the front.
        /// </summary>
        public static bool BringExistingToFront()
        {
            BrokeragePlusV2Window existing = Application.OpenForms.OfType<BrokeragePlusV2Window>().FirstOrDefault(f => !f.IsDisposed);
            if (existing == null) return false;

            WindowDocumentDock tab = existing.DockTab;
            if (tab != null)
            {
                tab.Activate();
                Form host = tab.DockHandler.DockPanel?.FindForm();
                if (host != null)
                {
                    // A minimised dock form is restored first, because BringToFront alone does not
                    // show it.
                    if (host.WindowState == FormWindowState.Minimized) host.WindowState = FormWindowState.Normal;
                    host.BringToFront();
                    host.Activate();
                }
                return true;
            }

            if (existing.WindowState == FormWindowState.Minimized) existing.WindowState = FormWindowState.Normal;
            existing.BringToFront();
            existing.Activate();
            return true;
        }
        #endregion Window placement

        #region Icon
        public static readonly Icon AppIcon = LoadEmbeddedIcon("BPLUS_BLUE.ico");
        private static readonly Lazy<BufferedDebugLogger> _closeLogger = new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger("BPlusClose_", 200, true));
        private static BufferedDebugLogger CloseLog { get { return _closeLogger.Value; } }
		private static Icon LoadEmbeddedIcon(string fileNameContains)
		{
            Assembly assembly = Assembly.GetExecutingAssembly();
			// The first manifest resource whose name contains the text, ignoring case, is used.
			// The result is null when none matches or the stream is missing.
			string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.IndexOf(fileNameContains, StringComparison.OrdinalIgnoreCase) >= 0);
			if (resourceName == null) return null;
			using (Stream stream = assembly.GetManifestResourceStream(resourceName)) return stream != null ? new Icon(stream) : null;
		}
		#endregion

        // Asks the trader, when they close the window with brokers still connected, whether to disconnect them.

        // The trader's click on the X, taken at the message rather than at FormClosing so it cannot be confused with a close the platform gives every registered window.
        private bool _userAskedToClose;

        private void AskAboutConnections(FormClosingEventArgs e)
        {
            // Either shutdown flag ends the check before anything is logged or asked.
            if (ApplicationClosing) return;   // a shutdown already decided this on the main form; a second dialog here would contradict it
            if (e == null || e.Cancel || _applicationClosing) return;   // _applicationClosing: the main form has already closed, so this close is part of the shutdown

            // The main form, for the log line.
            var mainForm = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != null && "MainForm" == x.GetType().Name);
            CloseLog.Log(this, "closing reason=" + e.CloseReason + " appClosingFlag=" + _applicationClosing
                + " watchingMainForm=" + _watchingMainForm
                + " mainForm=" + (mainForm == null ? "<gone>" : "found disposed=" + mainForm.IsDisposed + " disposing=" + mainForm.Disposing)
                + " openForms=" + Application.OpenForms.Count + " messageLoop=" + Application.MessageLoop
                + " userClickedX=" + _userAskedToClose);

            // Only a close that came through WM_SYSCOMMAND SC_CLOSE goes on to the question.
            if (!_userAskedToClose) return;   // a close we did not start and the platform is not owed an answer on
            // The flag is cleared at once so it applies to a single close attempt. A later close
            // that does not come through the system command asks nothing.
            _userAskedToClose = false;
            // The close reason is checked after the flag has been cleared.
            if (e.CloseReason != CloseReason.UserClosing) return;

            bool mainStillOpen = Application.OpenForms.Cast<Form>().Any(x => x != null && !x.IsDisposed && "MainForm" == x.GetType().Name);
            // Without a live main form the application is going down, so the connections are left
            // for the shutdown to handle.
            if (!mainStillOpen) return;

            // A broker whose status calls throw is counted as not connected. A missing engine or
            // broker list gives an empty list.
            List<IBroker> openConnections = _engine?.AllBrokers?.Where(b => { try { return b != null && b.IsConnected() && !SimAlwaysOn.IsSim(b.InternalCode()); } catch { return false; } }).ToList() ?? new List<IBroker>();
            // The simulated connection is always on, so it does not count as something left behind.
            if (openConnections.Count == 0) return;

            // This only changes the wording of the question. It is false when no MoneyMachine
            // engine or session exists.
            bool autoTradingRunning = MoneyMachineEngineClass.Existing?.Sessions?.Any(x => x?.AutoTradingRunning == true) == true;

            DialogResult result = BPlusCloseCard.Ask(this, openConnections.Count, autoTradingRunning);
            // Cancel keeps the window open and leaves the connections as they are.
            if (DialogResult.Cancel == result) { e.Cancel = true; return; }
            if (DialogResult.Yes != result) return;   // leave the connections open: that is what the trader asked for

            // Disconnect each connection that was still open.
            foreach (IBroker connection in openConnections)
                try { _engine?.DisconnectByUser(connection); } catch (System.Exception ex) { ex.ToString(); }
        }
    }
}
