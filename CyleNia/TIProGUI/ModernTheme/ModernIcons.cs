using System.Collections.Generic;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>The icons of the modern windows, by key ("Mc.Icon.Brokerage" ...).</summary>
    public static class ModernIcons
    {
        private static readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>();

        public static void Register(string key, ImageSource icon)
        {
            _icons[key] = icon;
        }

        /// <summary>The icon registered under key, or null.</summary>
        public static ImageSource Get(string key)
        {
            return key != null && _icons.TryGetValue(key, out ImageSource icon) ? icon : null;
        }
    }
}
