// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>The bar between a dock window (or an auto-hide window) and the rest of the panel; dragging it resizes the window.</summary>
    internal class VS2015WindowSplitter : SplitterBase
    {
        private readonly ISplitterHost _host;

        public VS2015WindowSplitter(ISplitterHost host)
        {
            _host = host;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        protected override int SplitterSize
        {
            get
            {
                Measures measures = _host.DockPanel.Theme.Measures;
                return _host.IsDockWindow ? measures.SplitterSize : measures.AutoHideSplitterSize;
            }
        }

        protected override void StartDrag()
        {
            _host.DockPanel.BeginDrag(_host, Parent.RectangleToScreen(Bounds));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DockPanelColorPalette palette = _host.DockPanel.Theme.ColorPalette;
            e.Graphics.FillRectangle(_host.DockPanel.Theme.PaintingService.GetBrush(palette.MainWindowActive.Background), ClientRectangle);
        }
    }
}
