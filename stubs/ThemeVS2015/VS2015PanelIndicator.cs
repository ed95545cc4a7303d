// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>The drop target shown at one edge of the panel while a window is dragged: dropping on it docks the window along that edge.</summary>
    internal class VS2015PanelIndicator : Control, DockPanel.IPanelIndicator
    {
        private const int Cell = 32;

        private readonly DockStyle _dock;
        private readonly DockTargetPalette _palette;
        private DockStyle _status = DockStyle.None;

        public VS2015PanelIndicator(DockStyle dock, DockTargetPalette palette)
        {
            _dock = dock;
            _palette = palette;
            Size = new Size(Cell, Cell);
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = palette.Background;
        }

        /// <summary>This target's edge while the pointer is over it, else None; it is drawn lit then.</summary>
        public DockStyle Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    Invalidate();
                }
            }
        }

        /// <summary>This target's edge when <paramref name="pt"/> (a screen point) is over it, else None.</summary>
        public DockStyle HitTest(Point pt)
        {
            return Visible && ClientRectangle.Contains(PointToClient(pt)) ? _dock : DockStyle.None;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            VS2015Glyphs.DrawDockTarget(e.Graphics, ClientRectangle, _dock, _status == _dock, _palette);
        }
    }
}
