using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.WelcomeV2
{
    /// <summary>
    /// The windows the Welcome screen's cards can open, by name ("alert", "toplist" ...),
    /// registered by the main program.
    /// </summary>
    public static class WelcomeWindows
    {
        private static readonly Dictionary<string, Action> _openers = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string name, Action open)
        {
            _openers[name] = open;
        }

        public static IEnumerable<string> Names
        {
            get { return _openers.Keys; }
        }

        /// <summary>Opens the named window; false when no window of that name is registered.</summary>
        public static bool Open(string name)
        {
            if (name == null || !_openers.TryGetValue(name, out Action open) || open == null)
            {
                return false;
            }
            open();
            return true;
        }
    }
}
