using System;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// What became of an OmMmLaunch.
    /// </summary>
    public class OmMmLaunchResult
    {
        /// <summary>The Money Machine took the strategy.</summary>
        public bool Sent { get; set; }

        /// <summary>It starts later (at the next open, or at its start time).</summary>
        public bool Pending { get; set; }

        public string Message { get; set; } = "";

        /// <summary>Calls off a pending start; null when there is none.</summary>
        public Action Cancel { get; set; }
    }
}
