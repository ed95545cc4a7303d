using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.EndOfDayV2
{
    /// <summary>
    /// A stock that moved up during a session: how far from the open, where the move started,
    /// and its values when it started (its fingerprint, by column code).
    /// </summary>
    public class EodMover
    {
        public DateTime SessionDay { get; set; }

        public string Symbol { get; set; } = "";

        /// <summary>Percent up from the open at the close.</summary>
        public double UpFromOpen { get; set; }

        /// <summary>Where the move started; null when not known.</summary>
        public EodMoverStart Start { get; set; }

        public Dictionary<string, double> Fingerprint { get; set; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
    }
}
