using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A position whose trailing stop or profit exit was refused while the link to the
    /// broker was down.
    /// </summary>
    public sealed class RefusedExit
    {
        public string Symbol { get; set; }
        public OutageExitKind Kind { get; set; }

        /// <summary>When the exit condition was first refused in this disconnect.</summary>
        public DateTime FirstRefusedUtc { get; set; }

        /// <summary>When the exit last fired.</summary>
        public DateTime LastFiredUtc { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Null when the exit has no level to report alongside the price.
        /// </summary>
        public double? Level { get; set; }

        /// <summary>
        /// True once this refusal has been told, so it is not told again.
        /// </summary>
        public bool Suppressed { get; set; }
    }

}
