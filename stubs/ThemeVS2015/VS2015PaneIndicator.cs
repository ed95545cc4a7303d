// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>
    /// The cross of five drop targets shown over a pane while a window is dragged: dropping on a
    /// side docks the window beside the pane, dropping in the middle adds it to the pane's tabs.
    /// </summary>
    internal class VS2015PaneIndicator : Control, DockPanel.IPaneIndicator
    {
        private const int Cell = 32;

        private readonly DockTargetPalette _palette;
        private DockStyle _status = DockStyle.None;

        public VS2015PaneIndicator(DockTargetPalette palette)
        {
            _palette = palette;
            Size = new Size(3 * Cell, 3 * Cell);
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = palette.Background;
        }

        /// <summary>The target the pointer is over; it is drawn lit.</summary>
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

        /// <summary>The cross-shaped outline of the targets, in the indicator's own coordinates.</summary>
        public GraphicsPath DisplayingGraphicsPath
        {
            get
            {
                GraphicsPath path = new GraphicsPath();
                path.AddPolygon(new[]
                {
                    new Point(Cell, 0), new Point(2 * Cell, 0), new Point(2 * Cell, Cell), new Point(3 * Cell, Cell),
                    new Point(3 * Cell, 2 * Cell), new Point(2 * Cell, 2 * Cell), new Point(2 * Cell, 3 * Cell), new Point(Cell, 3 * Cell),
                    new Point(Cell, 2 * Cell), new Point(0, 2 * Cell), new Point(0, Cell), new Point(Cell, Cell),
                });
                return path;
            }
        }

        /// <summary>The target under <paramref name="pt"/> (a screen point), or None.</summary>
        public DockStyle HitTest(Point pt)
        {
            if (!Visible)
            {
                return DockStyle.None;
            }
            Point point = PointToClient(pt);
            foreach (DockStyle dock in new[] { DockStyle.Fill, DockStyle.Left, DockStyle.Right, DockStyle.Top, DockStyle.Bottom })
            {
                if (CellBounds(dock).Contains(point))
                {
                    return dock;
                }
            }
            return DockStyle.None;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (DockStyle dock in new[] { DockStyle.Fill, DockStyle.Left, DockStyle.Right, DockStyle.Top, DockStyle.Bottom })
            {
                VS2015Glyphs.DrawDockTarget(e.Graphics, CellBounds(dock), dock, dock == _status, _palette);
            }
        }

        private static Rectangle CellBounds(DockStyle dock)
        {
            switch (dock)
            {
                case DockStyle.Left:
                    return new Rectangle(0, Cell, Cell, Cell);
                case DockStyle.Right:
                    return new Rectangle(2 * Cell, Cell, Cell, Cell);
                case DockStyle.Top:
                    return new Rectangle(Cell, 0, Cell, Cell);
                case DockStyle.Bottom:
                    return new Rectangle(Cell, 2 * Cell, Cell, Cell);
                default:
                    return new Rectangle(Cell, Cell, Cell, Cell);
            }
        }
    }
}
