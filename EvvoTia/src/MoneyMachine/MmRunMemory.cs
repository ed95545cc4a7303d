namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Tracks whether the Money Machine has run this session, so the idle screen can
    /// show the right word. In memory only; a new launch starts clean.
    /// </summary>
    public static class MmRunMemory
    {
        /// <summary>
        /// Static field, so the flag lasts for the process only and is shared by every caller;
        /// nothing resets it except Reset.
        /// </summary>
        private static bool _hasRun;

        public static bool HasRun { get { return _hasRun; } }

        public static void Remember() { _hasRun = true; }

        public static void Reset() { _hasRun = false; }

        /// <summary>
        /// The word the idle screen uses: "Inactive" before any run, "Stopped" after one.
        /// </summary>
        public static string IdleWord(bool hasRun)
        {
            // Takes the flag as a parameter rather than reading HasRun, so callers may pass a
            // saved value.
            return hasRun ? "Stopped" : "Inactive";
        }
    }
}
