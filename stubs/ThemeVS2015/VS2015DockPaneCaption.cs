// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>The title bar of a tool window pane: its caption text and a close button. Dragging it moves the pane.</summary>
    internal class VS2015DockPaneCaption : DockPaneCaptionBase
    {
        private const int Padding = 4;

        public VS2015DockPaneCaption(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override int MeasureHeight()
        {
            return Font.Height + 2 * Padding;
        }

        private bool CloseVisible
        {
            get { return DockPane.ActiveContent != null && DockPane.ActiveContent.DockHandler.CloseButtonVisible; }
        }

        /// <summary>The square at the right end where the close glyph is.</summary>
        private Rectangle CloseBounds
        {
            get
            {
                int size = Height - 2 * Padding;
                return new Rectangle(Width - Padding - size, Padding, size, size);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ThemeBase theme = DockPane.DockPanel.Theme;
            ToolWindowCaptionPalette palette = DockPane.IsActivated ? theme.ColorPalette.ToolWindowCaptionActive : theme.ColorPalette.ToolWindowCaptionInactive;
            e.Graphics.FillRectangle(theme.PaintingService.GetBrush(palette.Background), ClientRectangle);
            Rectangle textBounds = new Rectangle(Padding, 0, Math.Max(0, Width - 2 * Padding - (CloseVisible ? Height : 0)), Height);
            TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, textBounds, palette.Text,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            if (CloseVisible)
            {
                VS2015Glyphs.DrawClose(e.Graphics, CloseBounds, theme.PaintingService.GetPen(palette.Button, 1));
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press on the close button does not start a drag of the pane.
            if (e.Button == MouseButtons.Left && CloseVisible && CloseBounds.Contains(e.Location))
            {
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left && CloseVisible && CloseBounds.Contains(e.Location))
            {
                DockPane.CloseActiveContent();
            }
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }
    }
}
