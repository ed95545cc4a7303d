using System;
using System.Collections.Generic;
using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The start-up layout is restored out of sight: between Begin and Reveal, windows that
    /// would float over the screen may hand their building over (DeferUntilRevealed), and
    /// Reveal builds them, in the order they came, once the layout is in place.
    /// </summary>
    public static class StartupReveal
    {
        private static readonly object _lock = new object();
        private static readonly List<Action> _deferred = new List<Action>();
        private static bool _hiding;

        /// <summary>
        /// The restore of layoutFile starts.
        /// </summary>
        public static void Begin(string layoutFile)
        {
            lock (_lock)
            {
                _hiding = true;
            }
            SupportUploadLogger.Log("StartupReveal.Begin — restoring " + layoutFile);
        }

        /// <summary>
        /// While the start-up restore runs, keeps build for Reveal and returns true; otherwise
        /// returns false and the caller builds the window now.
        /// </summary>
        public static bool DeferUntilRevealed(XmlNode description, Action build)
        {
            lock (_lock)
            {
                if (!_hiding || build == null)
                {
                    return false;
                }
                _deferred.Add(build);
                return true;
            }
        }

        /// <summary>
        /// The start-up restore is over: the deferred windows are built. Later calls do nothing
        /// until the next Begin.
        /// </summary>
        public static void Reveal(string reason)
        {
            List<Action> deferred;
            lock (_lock)
            {
                if (!_hiding)
                {
                    return;
                }
                _hiding = false;
                deferred = new List<Action>(_deferred);
                _deferred.Clear();
            }
            SupportUploadLogger.Log("StartupReveal.Reveal — " + reason + ", " + deferred.Count + " deferred window(s)");
            foreach (Action build in deferred)
            {
                try
                {
                    LayoutManager.RunRule(build);
                }
                catch (Exception ex)
                {
                    SupportUploadLogger.LogError("StartupReveal.Reveal — a deferred window failed", ex);
                }
            }
        }
    }
}
