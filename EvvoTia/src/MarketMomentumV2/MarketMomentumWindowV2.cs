using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Windows.Forms.Integration;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.DockV2;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MarketMomentumV2
{
    /// <summary>
    /// Market Momentum on the v2 window base - a small window that shows the momentum state of the running day,
    /// with the current state repeated in its caption.
    /// </summary>
    public sealed class MarketMomentumWindowV2 : DockableWindowV2, IAcceptSymbolLinking
    {
        public const string FORM_TYPE = "MARKET_MOMENTUM_V2";
        public const string MenuText = "New Market Momentum Window v2";
        public const string DockMenuText = "Market Momentum Window v2";
        private static bool _layoutRegistered;
        private readonly IMomentumSource _source;
        private readonly MarketMomentumView _view;

        public MarketMomentumWindowV2()
            : this(null, SupportUploadLogger.Log)
        {
        }

        /// <summary>Test seam - takes the source and journal the window would otherwise find and build itself.</summary>
        public MarketMomentumWindowV2(IMomentumSource source, Action<string> journal)
        {
            // A null source means the live one, which finds its connection through FindConnection
            // each time it needs one.
            _source = source ?? new LiveMomentumSource(FindConnection);
            Name = "MarketMomentumWindowV2";
            ClientSize = ScaledDefaultClientSize;
            // Small enough to keep in a corner - the floor scales with the monitor's DPI.
            MinimumSize = FloatingMinimum;
            // The view is built after the source and before any handler below, since every handler
            // reads it.
            _view = new MarketMomentumView(_source, journal, null);
            BackColor = _view.BackgroundColor;
            // The form's back colour follows the view's colours so the frame around the hosted WPF
            // control matches it.
            _view.ColorsChanged += () => BackColor = _view.BackgroundColor;
            // Caption and window state travel together.
            _view.StateChanged += state => SetCaptionNote(MomentumText.CaptionNote(state, _view.Reading, _view.Clock()));
            // The view asks for the dock choices each time it shows them, so the list reflects the
            // docks open at that moment.
            _view.DockChoicesProvider = () =>
            {
                string title;
                System.Collections.Generic.IReadOnlyList<DockMenuItem> choices;
                BuildDockChoices(out title, out choices);
                return new MomentumDockChoices(title, choices);
            };
            _view.DockChosen += OnDockChosen;
            // A WPF control filling the view.
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = _view });
            MomentumIcon.SetIcon(this, false);
            // The shared app icon, when present, replaces the icon set just above.
            if (BrokeragePlusV2Window.AppIcon != null) Icon = BrokeragePlusV2Window.AppIcon;
            SetOwnName("Market Momentum");
            // Sets the caption once from the starting state; after this, StateChanged keeps it
            // current.
            SetCaptionNote(MomentumText.CaptionNote(_view.State, _view.Reading, _view.Clock()));
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
        }

        private void OnDockChosen(DockMenuItem item)
        {
            // A failed dock is logged and shown to the user rather than thrown back into the
            // view's handler.
            try { ApplyDockChoice(item); }
            catch (Exception exception)
            {
                SupportUploadLogger.Log("MarketMomentumWindow — could not dock (" + item.Action + "): " + exception.Message);
                MessageBox.Show(this, "Could not dock: " + exception.Message, "Market Momentum", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>MarketMomentum's own connection find.</summary>
        private static IConnectionMaster FindConnection()
        {
            // An empty name is passed to pick the connection master without naming one.
            return GuiEnvironment.FindConnectionMaster(string.Empty);
        }

        /// <summary>Test seam - the root view the window hosts.</summary>
        public MarketMomentumView View
        {
            get { return _view; }
        }

        protected override Size DefaultClientSize
        {
            get { return new Size(380, 240); }
        }

        /// <summary>Small enough to keep in a corner.</summary>
        protected override Size FloatingMinimum
        {
            get
            {
                // 150x84 logical pixels of client area, scaled with the DPI, plus the window frame.
                double scale = Math.Max(96, DeviceDpi) / 96.0;
                // The frame is the window size minus the client size, floored at 0 so a
                // not-yet-laid-out form never yields a negative floor.
                int frameWidth = Math.Max(0, Width - ClientSize.Width);
                int frameHeight = Math.Max(0, Height - ClientSize.Height);
                int minWidth = (int)Math.Ceiling(150 * scale);
                int minHeight = (int)Math.Ceiling(84 * scale);
                return new Size(frameWidth + minWidth, frameHeight + minHeight);
            }
        }

        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        protected override string LinkChannel { get { return _linkChannel; } set { _linkChannel = value; } }

        /// <summary>Opens the window - the host mounts it in a dock slot or as a window, per the user's setting.</summary>
        public static MarketMomentumWindowV2 Open(string dockName, string dockTitle)
        {
            MarketMomentumWindowV2 window = new MarketMomentumWindowV2();
            // With the dock setting on, the window is docked and never shown as a free window.
            if (GuiEnvironment.openInDockWindow)
            {
                window.DockOnOpening(dockName, dockTitle);
                return window;
            }
            GuiEnvironment.SetWindowOpeningPosition(window, null);
            window.Show();
            return window;
        }

        /// <summary>Registers the menu items and the Add Window entry.</summary>
        public static void Install(IMainProgram mainProgram, Func<string> dockName, Func<string> dockTitle)
        {
            if (mainProgram == null) throw new ArgumentNullException("mainProgram");
            RegisterLayout();
            // Without providers, the dock name and title fall back to fixed defaults.
            ToolStripMenuItem item = mainProgram.AddToToolsMenu(MenuText, () => Open(dockName != null ? dockName() : "MainDockForm", dockTitle != null ? dockTitle() : "CyleNia Pro Dock"));
            if (item != null && BrokeragePlusV2Window.AppIcon != null) item.Image = BrokeragePlusV2Window.AppIcon.ToBitmap();
            // The Add Window entry always docks a new window into the dock it is given, whatever
            // the open-in-dock setting is.
            DockAddMenu.Register(DockMenuText, dock => new MarketMomentumWindowV2().DockOnOpening(dock));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The view and source are released on close as well as in Dispose, so both calls can
            // run on the same objects.
            _view.Dispose();
            _source.Dispose();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _view.Dispose();
                _source.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Symbol linking is accepted but ignored: the window shows no symbol, and linking always
        /// reports off.
        /// </summary>
        void IAcceptSymbolLinking.ChangeSymbol(string symbol, RowData rowData, string sourceWindow) { }

        string IAcceptSymbolLinking.CurrentSymbol() { return string.Empty; }

        string IAcceptSymbolLinking.LinkChannel { get { return _linkChannel; } set { _linkChannel = value; } }

        bool IAcceptSymbolLinking.LinkEnabled { get { return false; } set { } }

        // Market Momentum keeps its own icon cache for the dock panel label and the taskbar entry.
        private static readonly WindowIconCache MomentumIcon = new WindowIconCache("MARKET_MOMENTUM_V2");

        public override WindowIconCache WindowIconCache { get { return MomentumIcon; } }

        // ---- Layout save and restore ----

        /// <summary>Writes the v2 layout block.</summary>
        public override void SaveLayout(System.Xml.XmlNode parent)
        {
            LayoutManager.SaveBase(parent, this, FORM_TYPE, ActualSize, null);
        }

        /// <summary>Reads the v2 layout block.</summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition,
                            bool dockPanelMode = false, string mainDockPanelName = "",
                            string mainDockPanelTitle = "", string dockPanelID = "")
        {
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, null, false,
                                      dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        /// <summary>Registers the restore rule for the window type. Idempotent.</summary>
        public static void RegisterLayout()
        {
            // A second call returns here, so the restore rule is added once per process even if
            // Install runs again.
            if (_layoutRegistered) return;
            _layoutRegistered = true;
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE,
                (description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID) =>
                {
                    MarketMomentumWindowV2 window = new MarketMomentumWindowV2();
                    window.Restore(description, ignorePosition, cascadePosition, dockPanelMode,
                                   mainDockPanelName, mainDockPanelTitle, dockPanelID);
                    // A restore started from the main form's menu is positioned like a new window,
                    // and the flag is cleared so it applies only once.
                    if (GuiEnvironment.CLICKED_MAIN_FORM_MENU)
                    {
                        GuiEnvironment.CLICKED_MAIN_FORM_MENU = false;
                        GuiEnvironment.SetWindowOpeningPosition(window, null);
                    }
                });
        }
    }
}
