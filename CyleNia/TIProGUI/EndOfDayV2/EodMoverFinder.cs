using System;

namespace CyleNia.TIProGUI.EndOfDayV2
{
    /// <summary>
    /// Tells the listeners about each mover the end-of-day review finds (Report).
    /// </summary>
    public static class EodMoverFinder
    {
        public static event Action<EodMover> Found;

        /// <summary>
        /// A mover was found.
        /// </summary>
        public static void Report(EodMover mover)
        {
            Found?.Invoke(mover);
        }
    }
}
