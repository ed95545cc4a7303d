using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// The theme of the modern (v2) windows: "Dark" or "Light". A window registers its resource
    /// dictionary and gets the theme's brushes in it (BgBrush, SurfaceBrush, TextBrush,
    /// TextMutedBrush, BorderBrush, AccentBrush, GainBrush, LossBrush, ChromeBrush, LineBrush,
    /// LineHoverBrush, LossSoftBrush, RowSelectedWashBrush, TextDimBrush); a change of theme
    /// refills every registered dictionary and raises Changed. The pick is kept in the store
    /// given to Persist.
    /// </summary>
    public static class ModernThemeService
    {
        public const string Dark = "Dark";
        public const string Light = "Light";

        // Held as plain objects, so that the service can be used where WPF cannot run.
        private static readonly List<object> _registered = new List<object>();
        private static Delegate _ownChanged;
        private static UserThemeStore _store;

        /// <summary>Raised after the theme changed.</summary>
        public static event EventHandler Changed;

        /// <summary>Raised when one dictionary's brushes were refilled.</summary>
        public static event Action<ResourceDictionary> OwnChanged
        {
            add { _ownChanged = Delegate.Combine(_ownChanged, value); }
            remove { _ownChanged = Delegate.Remove(_ownChanged, value); }
        }

        /// <summary>The theme in force.</summary>
        public static string Current { get; private set; } = Dark;

        /// <summary>True for the light theme.</summary>
        public static bool IsLight
        {
            get { return Current == Light; }
        }

        /// <summary>
        /// Takes the saved theme from the store, and saves later picks into it.
        /// </summary>
        public static void Persist(UserThemeStore store)
        {
            _store = store;
            string saved = store == null ? null : store.Load();
            if (saved != null)
            {
                Set(saved);
            }
        }

        /// <summary>Puts a theme in force ("Light", anything else is dark) and keeps the pick.</summary>
        public static void Set(string theme)
        {
            string name = string.Equals(theme, Light, StringComparison.OrdinalIgnoreCase) ? Light : Dark;
            if (name == Current)
            {
                return;
            }
            Current = name;
            _store?.Save(name);
            if (_registered.Count > 0)
            {
                RefillAll();
            }
            Changed?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Fills the dictionary with the theme's brushes and keeps it up to date.</summary>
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
            ModernPalette.For(Current).ApplyTo(resources);
        }

        public static void Unregister(ResourceDictionary resources)
        {
            _registered.Remove(resources);
        }

        /// <summary>The palette in force for the dictionary (the current theme's).</summary>
        public static ModernPalette PaletteFor(ResourceDictionary resources)
        {
            return ModernPalette.For(Current);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RefillAll()
        {
            ModernPalette palette = ModernPalette.For(Current);
            foreach (ResourceDictionary resources in _registered.ToArray())
            {
                palette.ApplyTo(resources);
                (_ownChanged as Action<ResourceDictionary>)?.Invoke(resources);
            }
        }
    }
}
