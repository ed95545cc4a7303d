using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Gives a window the font the user chose (GuiEnvironment.FontSettings). Each control keeps
    /// the size and style its designer gave it, scaled by how much bigger the chosen size is than
    /// the designer's default size, in the chosen family.
    /// </summary>
    public class FontManager
    {
        /// <summary>
        /// Families whose letters are pictures, which would make every text unreadable.
        /// </summary>
        private static readonly string[] ForbiddenFamilies =
        {
            "Webdings", "Wingdings", "Wingdings 2", "Wingdings 3", "Symbol", "Marlett", "MT Extra",
            "Bookshelf Symbol 7", "MS Outlook", "MS Reference Specialty", "Segoe MDL2 Assets", "HoloLens MDL2 Assets"
        };

        private readonly Control _owner;
        private readonly float _defaultSize;
        private readonly Dictionary<object, Font> _designFonts = new Dictionary<object, Font>();

        /// <param name="owner">The window.</param>
        /// <param name="defaultSize">The font size the window was designed with.</param>
        public FontManager(Control owner, float defaultSize)
        {
            _owner = owner;
            _defaultSize = defaultSize > 0 ? defaultSize : GuiEnvironment.DEFAULT_FONTSIZE;
        }

        /// <summary>
        /// True for a family that cannot be chosen as the program's font.
        /// </summary>
        public static bool isFontForbidden(string familyName)
        {
            return familyName != null && ForbiddenFamilies.Any(name => name.Equals(familyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Applies the chosen font to the window, its controls and its menus.
        /// </summary>
        public void selectTheFont()
        {
            selectTheFont(_owner);
        }

        /// <summary>
        /// Applies the chosen font to a control and everything in it.
        /// </summary>
        public void selectTheFont(Control control)
        {
            if (control == null)
            {
                return;
            }
            Apply(control, control.Font, font => control.Font = font);
            ToolStrip strip = control as ToolStrip;
            if (strip != null)
            {
                foreach (ToolStripItem item in strip.Items)
                {
                    SelectTheFont(item);
                }
            }
            foreach (Control child in control.Controls)
            {
                selectTheFont(child);
            }
        }

        private void SelectTheFont(ToolStripItem item)
        {
            ToolStripItem captured = item;
            Apply(item, item.Font, font => captured.Font = font);
            ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
            if (dropDown != null && dropDown.HasDropDownItems)
            {
                foreach (ToolStripItem child in dropDown.DropDownItems)
                {
                    SelectTheFont(child);
                }
            }
        }

        private void Apply(object target, Font current, Action<Font> set)
        {
            Font design;
            if (!_designFonts.TryGetValue(target, out design))
            {
                design = current;
                _designFonts[target] = design;
            }
            Font chosen = GuiEnvironment.FontSettings;
            if (design == null || chosen == null)
            {
                return;
            }
            float size = design.SizeInPoints * chosen.SizeInPoints / _defaultSize;
            set(new Font(chosen.FontFamily, Math.Max(1f, size), design.Style, GraphicsUnit.Point));
        }
    }
}
