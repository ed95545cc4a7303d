using System;
using System.Threading.Tasks;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI.AIAssistant;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Her name, as the person she is logged in as — the same one the Assistant calls her.
    ///
    /// Nothing is ever typed in: he reads the first name from the token she is signed in with
    /// rather than asking again.
    /// </summary>
    internal static class TimoPerson
    {
        /// <summary>
        /// Volatile because Read writes these from a background task while the UI thread reads
        /// them.
        /// </summary>
        private static volatile string _name;
        private static volatile bool _asked;

        /// <summary>Her name, or null while it is not known yet — a person reads better without one.</summary>
        public static string Name
        {
            get
            {
                // Tries the already-held token first; only if that gives no name is a background
                // fetch started.
                if (_name == null) Read();
                if (_name == null) Warm();
                return _name;
            }
        }

        /// <summary>Asks for the token on a background thread, so opening the game never waits on it.</summary>
        public static void Warm()
        {
            // Check and set are not atomic, so two threads racing here could both start a fetch.
            if (_asked) return;
            _asked = true;

            Task.Run(() =>
            {
                try { AIAssistantAuth.EnsureToken(); }
                catch (Exception ex) { ex.ToString(); }
                Read();
            });
        }

        private static void Read()
        {
            try
            {
                string token = TIUserSession.TokenNew;
                if (string.IsNullOrEmpty(token)) return;

                string raw = AssistantEndpoint.FirstNameFromToken(token);
                if (string.IsNullOrWhiteSpace(raw)) return;

                // Only the first letter is upper-cased; the rest is kept as the token gives it.
                string first = char.ToUpperInvariant(raw[0]) + (raw.Length > 1 ? raw.Substring(1) : "");
                _name = first;
            }
            catch (Exception ex) { ex.ToString(); }
        }
    }
}
