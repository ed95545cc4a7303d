using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The v2 chart window: a ChartV2View of one symbol, its bars from the data server
    /// (ServerChartDataSource), in a window that floats or docks.
    /// </summary>
    public class ChartWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "CHART_WINDOW_V2";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        // Typed object so that the class loads under Mono, which has no WPF: only the members
        // that touch the view need it.
        private readonly object _view;

        private ChartV2View View
        {
            get { return (ChartV2View)_view; }
        }

        public ChartWindowV2(IConnectionMaster connectionMaster, string symbol)
        {
            ClientSize = ScaledDefaultClientSize;
            MinimumSize = FloatingMinimum;
            ChartV2View view = new ChartV2View(new ServerChartDataSource(connectionMaster, this), this);
            _view = view;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = view });
            _windowIconCache.SetIcon(this);
            SetOwnName("Chart");
            if (!string.IsNullOrWhiteSpace(symbol))
                SetSymbol(symbol);
            FormClosed += (s, e) => View.Dispose();
        }

        public override WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        protected override Size DefaultClientSize
        {
            get { return new Size(520, 360); }
        }

        public string Symbol
        {
            get { return View.Symbol; }
        }

        /// <summary>Shows a symbol, with it in the caption.</summary>
        public void SetSymbol(string symbol)
        {
            View.SetSymbol(symbol);
            SetCaptionNote(View.Symbol);
        }

        /// <summary>Makes chart windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            var window = new ChartWindowV2(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")),
                XmlHelper.Property(description, "SYMBOL", ""));
            window.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public override void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE, ActualSize, null);
            XmlHelper.SetProperty(description, "SYMBOL", Symbol);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }
    }
}
