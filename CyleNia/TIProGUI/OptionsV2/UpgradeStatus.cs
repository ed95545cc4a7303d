namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>How this copy stands against the production and beta versions.</summary>
    public class UpgradeStatus
    {
        public string Production { get; set; } = "";

        public string Beta { get; set; } = "";

        /// <summary>An upgrade page is known.</summary>
        public bool CanUpgrade { get; set; }
    }
}
