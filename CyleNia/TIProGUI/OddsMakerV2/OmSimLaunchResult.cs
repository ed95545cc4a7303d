namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// What became of an OmSimLaunch.
    /// </summary>
    public class OmSimLaunchResult
    {
        /// <summary>The strategy was added to Brokerage Plus.</summary>
        public bool Added { get; set; }

        /// <summary>The strategy was switched on.</summary>
        public bool Started { get; set; }

        public string Message { get; set; } = "";
    }
}
