// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>
    /// The strips along the panel's edges that hold the tabs of auto-hidden windows: vertical tabs on
    /// the left and right, horizontal ones on the top and bottom.
    /// </summary>
    internal class VS2015AutoHideStrip : AutoHideStripBase
    {
        private const int TextPadding = 8;
        private const int TabGap = 2;
        private const int PaneGap = 10;
        private static readonly DockState[] Sides = { DockState.DockLeftAutoHide, DockState.DockRightAutoHide, DockState.DockTopAutoHide, DockState.DockBottomAutoHide };

        private readonly Dictionary<IDockContent, Rectangle> _tabBounds = new Dictionary<IDockContent, Rectangle>();

        public VS2015AutoHideStrip(DockPanel panel) : base(panel)
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override int MeasureHeight()
        {
            return Font.Height + TextPadding;
        }

        protected override IDockContent HitTest(Point point)
        {
            ArrangeTabs();
            foreach (KeyValuePair<IDockContent, Rectangle> tab in _tabBounds)
            {
                if (tab.Value.Contains(point))
                {
                    return tab.Key;
                }
            }
            return null;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            ArrangeTabs();
            Rectangle bounds;
            return _tabBounds.TryGetValue(tab.Content, out bounds) ? bounds : Rectangle.Empty;
        }

        protected override void OnRefreshChanges()
        {
            UpdateRegion();
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            UpdateRegion();
        }

        /// <summary>
        /// The control spans the whole panel; only its edge strips belong to it, so that the
        /// windows beneath it show through everywhere else. Where child regions are not honoured
        /// (Mono), it also lies behind the dock windows, which never cover the edge strips.
        /// </summary>
        private void UpdateRegion()
        {
            if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1)
            {
                SendToBack();
            }
            Region region = new Region(Rectangle.Empty);
            foreach (DockState side in Sides)
            {
                region.Union(GetTabStripRectangle(side));
            }
            Region old = Region;
            Region = region;
            old?.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ArrangeTabs();
            ThemeBase theme = DockPanel.Theme;
            foreach (DockState side in Sides)
            {
                Rectangle strip = GetTabStripRectangle(side);
                if (strip.Width > 0 && strip.Height > 0)
                {
                    e.Graphics.FillRectangle(theme.PaintingService.GetBrush(theme.ColorPalette.AutoHideStripDefault.Background), strip);
                }
                bool vertical = side == DockState.DockLeftAutoHide || side == DockState.DockRightAutoHide;
                foreach (Pane pane in GetPanes(side))
                {
                    foreach (Tab tab in pane.AutoHideTabs)
                    {
                        Rectangle bounds;
                        if (!_tabBounds.TryGetValue(tab.Content, out bounds))
                        {
                            continue;
                        }
                        AutoHideStripPalette palette = tab.Content == DockPanel.ActiveAutoHideContent ? theme.ColorPalette.AutoHideStripHovered : theme.ColorPalette.AutoHideStripDefault;
                        e.Graphics.FillRectangle(theme.PaintingService.GetBrush(palette.Background), bounds);
                        // A bar on the side that faces the panel's middle marks the tab.
                        Rectangle bar = side == DockState.DockLeftAutoHide ? new Rectangle(bounds.Right - 3, bounds.Top, 3, bounds.Height)
                            : side == DockState.DockRightAutoHide ? new Rectangle(bounds.Left, bounds.Top, 3, bounds.Height)
                            : side == DockState.DockTopAutoHide ? new Rectangle(bounds.Left, bounds.Bottom - 3, bounds.Width, 3)
                            : new Rectangle(bounds.Left, bounds.Top, bounds.Width, 3);
                        e.Graphics.FillRectangle(theme.PaintingService.GetBrush(palette.Border), bar);
                        using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
                        {
                            // Vertical tabs draw their text turned a quarter clockwise.
                            GraphicsState state = e.Graphics.Save();
                            RectangleF textBounds = bounds;
                            if (vertical)
                            {
                                e.Graphics.TranslateTransform(bounds.Left + bounds.Width / 2f, bounds.Top + bounds.Height / 2f);
                                e.Graphics.RotateTransform(90);
                                textBounds = new RectangleF(-bounds.Height / 2f, -bounds.Width / 2f, bounds.Height, bounds.Width);
                            }
                            e.Graphics.DrawString(tab.Content.DockHandler.TabText, Font, theme.PaintingService.GetBrush(palette.Text), textBounds, format);
                            e.Graphics.Restore(state);
                        }
                    }
                }
            }
        }

        /// <summary>Lays the tabs of each side one after another along its strip, with a wider gap between panes.</summary>
        private void ArrangeTabs()
        {
            _tabBounds.Clear();
            foreach (DockState side in Sides)
            {
                Rectangle strip = GetTabStripRectangle(side);
                bool vertical = side == DockState.DockLeftAutoHide || side == DockState.DockRightAutoHide;
                int offset = 0;
                foreach (Pane pane in GetPanes(side))
                {
                    foreach (Tab tab in pane.AutoHideTabs)
                    {
                        int length = TextRenderer.MeasureText(tab.Content.DockHandler.TabText ?? string.Empty, Font).Width + 2 * TextPadding;
                        _tabBounds[tab.Content] = vertical
                            ? new Rectangle(strip.X, strip.Y + offset, strip.Width, length)
                            : new Rectangle(strip.X + offset, strip.Y, length, strip.Height);
                        offset += length + TabGap;
                    }
                    offset += PaneGap;
                }
            }
        }
    }
}
