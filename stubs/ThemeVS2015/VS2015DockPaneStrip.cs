// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>
    /// The tabs of a pane: document tabs along the top (each with a close button), tool window tabs
    /// along the bottom (shown only when the pane holds more than one window). Tabs that do not fit
    /// are scrolled out of sight on the left.
    /// </summary>
    internal class VS2015DockPaneStrip : DockPaneStripBase
    {
        private const int TextPadding = 6;
        private const int Gap = 1;

        private readonly Dictionary<IDockContent, Rectangle> _tabBounds = new Dictionary<IDockContent, Rectangle>();
        private int _firstShown;

        public VS2015DockPaneStrip(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        private bool IsDocument
        {
            get { return Appearance == DockPane.AppearanceStyle.Document; }
        }

        private ThemeBase Theme
        {
            get { return DockPane.DockPanel.Theme; }
        }

        protected override int MeasureHeight()
        {
            if (!IsDocument && Tabs.Count <= 1)
            {
                return 0;
            }
            return Font.Height + 2 * TextPadding;
        }

        protected override void EnsureTabVisible(IDockContent content)
        {
            int index = Tabs.IndexOf(content);
            if (index < 0)
            {
                return;
            }
            if (index < _firstShown)
            {
                _firstShown = index;
            }
            ArrangeTabs();
            while (_firstShown < index && _tabBounds[content].Right > Width)
            {
                _firstShown++;
                ArrangeTabs();
            }
            Invalidate();
        }

        protected override int HitTest(Point point)
        {
            ArrangeTabs();
            for (int i = 0; i < Tabs.Count; i++)
            {
                Rectangle bounds;
                if (_tabBounds.TryGetValue(Tabs[i].Content, out bounds) && bounds.Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            ArrangeTabs();
            Rectangle bounds;
            return _tabBounds.TryGetValue(tab.Content, out bounds) ? bounds : Rectangle.Empty;
        }

        /// <summary>The outline shown while a window is dragged onto tab <paramref name="index"/>: the tab and the pane's content area, on screen.</summary>
        public override GraphicsPath GetOutline(int index)
        {
            ArrangeTabs();
            GraphicsPath path = new GraphicsPath();
            Rectangle tab = index >= 0 && index < Tabs.Count ? GetTabBounds(Tabs[index]) : Rectangle.Empty;
            if (tab.IsEmpty)
            {
                tab = new Rectangle(0, 0, Math.Min(Width, 100), Height);
            }
            path.AddRectangle(RectangleToScreen(tab));
            path.AddRectangle(DockPane.RectangleToScreen(DockPane.DisplayingRectangle));
            return path;
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ArrangeTabs();
            DockPanelColorPalette palette = Theme.ColorPalette;
            Color stripBackground = IsDocument ? palette.MainWindowActive.Background : palette.ToolWindowTabUnselected.Background;
            e.Graphics.FillRectangle(Theme.PaintingService.GetBrush(stripBackground), ClientRectangle);
            for (int i = _firstShown; i < Tabs.Count; i++)
            {
                IDockContent content = Tabs[i].Content;
                Rectangle bounds = _tabBounds[content];
                // Tabs past the right edge are just cut off, and the only way to bring them back
                // is to scroll them into view. The published VS2015 document strip also draws a
                // drop-down button that lists the pane's windows, which this stub does not have.
                if (bounds.Left >= Width)
                {
                    break;
                }
                Color background;
                Color text;
                TabColors(content, out background, out text);
                e.Graphics.FillRectangle(Theme.PaintingService.GetBrush(background), bounds);
                Rectangle textBounds = new Rectangle(bounds.Left + TextPadding, bounds.Top, bounds.Width - 2 * TextPadding - (HasCloseButton(content) ? bounds.Height : 0), bounds.Height);
                TextRenderer.DrawText(e.Graphics, content.DockHandler.TabText, Font, textBounds, text,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
                if (HasCloseButton(content))
                {
                    VS2015Glyphs.DrawClose(e.Graphics, CloseBounds(bounds), Theme.PaintingService.GetPen(text, 1));
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            int index = HitTest(e.Location);
            if (index >= 0 && HasCloseButton(Tabs[index].Content) && CloseBounds(_tabBounds[Tabs[index].Content]).Contains(e.Location))
            {
                TryCloseTab(index);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Invalidate();
        }

        private bool HasCloseButton(IDockContent content)
        {
            return IsDocument && content == DockPane.ActiveContent && content.DockHandler.CloseButtonVisible;
        }

        private static Rectangle CloseBounds(Rectangle tab)
        {
            int size = tab.Height / 2;
            return new Rectangle(tab.Right - TextPadding - size, tab.Top + (tab.Height - size) / 2, size, size);
        }

        private void TabColors(IDockContent content, out Color background, out Color text)
        {
            DockPanelColorPalette palette = Theme.ColorPalette;
            bool selected = content == DockPane.ActiveContent;
            bool hovered = content == DockPane.MouseOverTab;
            if (IsDocument)
            {
                TabPalette tab = selected ? (DockPane.IsActiveDocumentPane ? palette.TabSelectedActive : palette.TabSelectedInactive) : null;
                if (tab == null && hovered)
                {
                    tab = palette.TabUnselectedHovered;
                }
                background = tab != null ? tab.Background : palette.TabUnselected.Background;
                text = tab != null ? tab.Text : palette.TabUnselected.Text;
            }
            else
            {
                ToolWindowTabPalette tab = selected ? (DockPane.IsActivated ? palette.ToolWindowTabSelectedActive : palette.ToolWindowTabSelectedInactive) : null;
                if (tab == null && hovered)
                {
                    tab = palette.ToolWindowTabUnselectedHovered;
                }
                background = tab != null ? tab.Background : palette.ToolWindowTabUnselected.Background;
                text = tab != null ? tab.Text : palette.ToolWindowTabUnselected.Text;
            }
        }

        /// <summary>Lays the tabs out from left to right, starting with the first one shown; the ones before it lie off the left edge.</summary>
        private void ArrangeTabs()
        {
            _tabBounds.Clear();
            _firstShown = Math.Max(0, Math.Min(_firstShown, Tabs.Count - 1));
            int x = 0;
            for (int i = _firstShown - 1; i >= 0; i--)
            {
                x -= TabWidth(Tabs[i].Content) + Gap;
                _tabBounds[Tabs[i].Content] = new Rectangle(x, 0, TabWidth(Tabs[i].Content), Height);
            }
            x = 0;
            for (int i = _firstShown; i < Tabs.Count; i++)
            {
                int width = TabWidth(Tabs[i].Content);
                _tabBounds[Tabs[i].Content] = new Rectangle(x, 0, width, Height);
                x += width + Gap;
            }
        }

        private int TabWidth(IDockContent content)
        {
            int width = TextRenderer.MeasureText(content.DockHandler.TabText ?? string.Empty, Font).Width + 2 * TextPadding;
            // Room for the close button, which only the active document tab shows.
            return IsDocument ? width + Height : width;
        }
    }
}
