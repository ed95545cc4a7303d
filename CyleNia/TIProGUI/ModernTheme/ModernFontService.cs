using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// The font of the modern (v2) windows, which follows the classic font setting. A window
    /// registers its resource dictionary and gets "AppFontFamily" (a FontFamily) and
    /// "AppFontScale" (a double, 1 at the classic default size) in it; a new classic font
    /// refills them and raises Changed.
    /// </summary>
    public static class ModernFontService
    {
        private static readonly List<object> _registered = new List<object>();

        public static event EventHandler Changed;

        /// <summary>The family's name.</summary>
        public static string FamilyName { get; private set; } = GuiEnvironment.DEFAULT_FONT;

        /// <summary>The classic font's size over the classic default size.</summary>
        public static double Scale { get; private set; } = 1;

        /// <summary>Takes the family and size of a classic (points) font.</summary>
        public static void SetFromClassic(System.Drawing.Font font)
        {
            if (font == null)
            {
                return;
            }
            double scale = GuiEnvironment.GetFontAdjustFactor(font);
            if (font.FontFamily.Name == FamilyName && scale == Scale)
            {
                return;
            }
            FamilyName = font.FontFamily.Name;
            Scale = scale;
            if (_registered.Count > 0)
            {
                RefillAll();
            }
            Changed?.Invoke(null, EventArgs.Empty);
        }

        public static void Register(ResourceDictionary resources)
        {
            if (resources == null)
            {
                return;
            }
            if (!_registered.Contains(resources))
            {
                _registered.Add(resources);
            }
            Fill(resources);
        }

        public static void Unregister(ResourceDictionary resources)
        {
            _registered.Remove(resources);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RefillAll()
        {
            foreach (ResourceDictionary resources in _registered.ToArray())
            {
                Fill(resources);
            }
        }

        private static void Fill(ResourceDictionary resources)
        {
            resources["AppFontFamily"] = new System.Windows.Media.FontFamily(FamilyName);
            resources["AppFontScale"] = Scale;
        }
    }
}
