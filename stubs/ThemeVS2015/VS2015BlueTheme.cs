// Stand-in for the DockPanelSuite VS2015 blue theme (not served by NuGet): a plain theme written
// against the public theme surface of the DockPanelSuite package. A DockPanel shows nothing until
// its Theme is set (010 Robot sets this one).

using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>A blue theme for DockPanel: tab strips, captions, splitters, auto-hide strips and drag indicators.</summary>
    public class VS2015BlueTheme : ThemeBase
    {
        public VS2015BlueTheme()
        {
            // The colors come from the fixed values in VS2015BluePaletteFactory. The published
            // VS2015 blue theme instead builds its palette from a Visual Studio theme file that it
            // carries as a resource.
            ColorPalette = new DockPanelColorPalette(new VS2015BluePaletteFactory());
            Skin = new DockPanelSkin();
            // Only the painting service is set here. The published theme also sets an image
            // service and a tool strip renderer, which this stub leaves unset.
            PaintingService = new VS2015PaintingService();
            Measures.SplitterSize = 6;
            Measures.AutoHideSplitterSize = 3;
            Measures.DockPadding = 4;
            ShowAutoHideContentOnHover = false;

            Factory factory = new Factory(this);
            Extender.DockPaneStripFactory = factory;
            Extender.DockPaneCaptionFactory = factory;
            Extender.AutoHideStripFactory = factory;
            Extender.AutoHideWindowFactory = factory;
            Extender.DockWindowFactory = factory;
            Extender.DockPaneSplitterControlFactory = factory;
            Extender.WindowSplitterControlFactory = factory;
            Extender.DockOutlineFactory = factory;
            Extender.DockIndicatorFactory = factory;
            Extender.PaneIndicatorFactory = factory;
            Extender.PanelIndicatorFactory = factory;
        }

        /// <summary>Makes the theme's parts for the DockPanel.</summary>
        private sealed class Factory :
            DockPanelExtender.IDockPaneStripFactory,
            DockPanelExtender.IDockPaneCaptionFactory,
            DockPanelExtender.IAutoHideStripFactory,
            DockPanelExtender.IAutoHideWindowFactory,
            DockPanelExtender.IDockWindowFactory,
            DockPanelExtender.IDockPaneSplitterControlFactory,
            DockPanelExtender.IWindowSplitterControlFactory,
            DockPanelExtender.IDockOutlineFactory,
            DockPanelExtender.IDockIndicatorFactory,
            DockPanelExtender.IPaneIndicatorFactory,
            DockPanelExtender.IPanelIndicatorFactory
        {
            private readonly VS2015BlueTheme _theme;

            public Factory(VS2015BlueTheme theme)
            {
                _theme = theme;
            }

            public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
            {
                return new VS2015DockPaneStrip(pane);
            }

            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
            {
                return new VS2015DockPaneCaption(pane);
            }

            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
            {
                return new VS2015AutoHideStrip(panel);
            }

            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel)
            {
                // This is the library's own plain auto-hide window, where the published theme
                // supplies a themed one of its own.
                return new DockPanel.AutoHideWindowControl(panel);
            }

            public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState)
            {
                return new VS2015DockWindow(dockPanel, dockState);
            }

            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane)
            {
                // The library's own pane splitter is used here, where the published theme supplies
                // a themed one.
                return new DockPane.SplitterControlBase(pane);
            }

            public SplitterBase CreateSplitterControl(ISplitterHost host)
            {
                return new VS2015WindowSplitter(host);
            }

            public DockOutlineBase CreateDockOutline()
            {
                return new VS2015DockOutline();
            }

            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler)
            {
                return new DockPanel.DockDragHandler.DockIndicator(dockDragHandler);
            }

            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme)
            {
                return new VS2015PaneIndicator(theme.ColorPalette.DockTarget);
            }

            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme)
            {
                return new VS2015PanelIndicator(style, theme.ColorPalette.DockTarget);
            }
        }
    }
}
