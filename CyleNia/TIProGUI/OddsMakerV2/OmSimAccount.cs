namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// A simulated-trading account an OddsMaker strategy may be run on (OmSimAccounts).
    /// </summary>
    public class OmSimAccount
    {
        public string Name { get; set; } = "";

        /// <summary>The account a launch uses when the user picks none.</summary>
        public bool IsDefault { get; set; }
    }
}
