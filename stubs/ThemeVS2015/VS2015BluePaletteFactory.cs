// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): the colors of the blue theme.

using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>Fills a palette with the blue theme's colors: a dark blue frame, light active tabs and captions.</summary>
    internal class VS2015BluePaletteFactory : IPaletteFactory
    {
        private static readonly Color Frame = Color.FromArgb(0x29, 0x39, 0x55);
        private static readonly Color FrameLight = Color.FromArgb(0x4D, 0x60, 0x82);
        private static readonly Color Highlight = Color.FromArgb(0xFF, 0xE8, 0xA6);
        private static readonly Color Selected = Color.FromArgb(0xCE, 0xDD, 0xEE);
        private static readonly Color Accent = Color.FromArgb(0x0E, 0x70, 0xC0);

        /// <summary>
        /// Sets only the fixed colors listed below, and no others. The published VS2015 blue theme
        /// reads its whole palette from a Visual Studio theme file it carries as a resource.
        /// Entries not set here keep whatever the palette starts with.
        /// </summary>
        public void Initialize(DockPanelColorPalette palette)
        {
            palette.MainWindowActive.Background = Frame;
            palette.ToolWindowBorder = Color.FromArgb(0x8E, 0x9B, 0xBC);
            palette.ToolWindowSeparator = FrameLight;

            palette.TabSelectedActive.Background = Highlight;
            palette.TabSelectedActive.Text = Color.Black;
            palette.TabSelectedActive.Button = Color.Black;
            palette.TabSelectedInactive.Background = Selected;
            palette.TabSelectedInactive.Text = Color.Black;
            palette.TabSelectedInactive.Button = Color.Black;
            palette.TabUnselected.Background = Frame;
            palette.TabUnselected.Text = Color.White;
            palette.TabUnselectedHovered.Background = Color.FromArgb(0x5B, 0x71, 0x99);
            palette.TabUnselectedHovered.Text = Color.White;
            palette.TabUnselectedHovered.Button = Color.White;

            palette.ToolWindowCaptionActive.Background = Highlight;
            palette.ToolWindowCaptionActive.Text = Color.Black;
            palette.ToolWindowCaptionActive.Button = Color.Black;
            palette.ToolWindowCaptionActive.Grip = Color.FromArgb(0x8E, 0x9B, 0xBC);
            palette.ToolWindowCaptionInactive.Background = FrameLight;
            palette.ToolWindowCaptionInactive.Text = Color.White;
            palette.ToolWindowCaptionInactive.Button = Color.White;
            palette.ToolWindowCaptionInactive.Grip = Color.FromArgb(0x8E, 0x9B, 0xBC);

            palette.ToolWindowTabSelectedActive.Background = Color.White;
            palette.ToolWindowTabSelectedActive.Text = Accent;
            palette.ToolWindowTabSelectedInactive.Background = Color.White;
            palette.ToolWindowTabSelectedInactive.Text = Color.Black;
            palette.ToolWindowTabUnselected.Background = Frame;
            palette.ToolWindowTabUnselected.Text = Color.White;
            palette.ToolWindowTabUnselectedHovered.Background = FrameLight;
            palette.ToolWindowTabUnselectedHovered.Text = Color.White;

            palette.AutoHideStripDefault.Background = Frame;
            palette.AutoHideStripDefault.Border = FrameLight;
            palette.AutoHideStripDefault.Text = Color.White;
            palette.AutoHideStripHovered.Background = Frame;
            palette.AutoHideStripHovered.Border = Highlight;
            palette.AutoHideStripHovered.Text = Highlight;

            palette.DockTarget.Background = Frame;
            palette.DockTarget.Border = FrameLight;
            palette.DockTarget.ButtonBackground = Color.FromArgb(0xF5, 0xF5, 0xF5);
            palette.DockTarget.ButtonBorder = FrameLight;
            palette.DockTarget.GlyphArrow = Accent;
            palette.DockTarget.GlyphBackground = Color.FromArgb(0xE6, 0xE6, 0xE6);
            palette.DockTarget.GlyphBorder = FrameLight;
        }
    }
}
