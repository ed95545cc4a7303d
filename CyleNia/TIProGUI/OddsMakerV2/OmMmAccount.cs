namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// An account the OddsMaker may hand a strategy to the Money Machine on (OmMmAccounts).
    /// </summary>
    public class OmMmAccount
    {
        /// <summary>The account's name, as the launch names it.</summary>
        public string Name { get; set; } = "";

        /// <summary>The name the user sees.</summary>
        public string Display { get; set; } = "";

        public bool IsSim { get; set; }

        /// <summary>A Money Machine is already running on it.</summary>
        public bool Running { get; set; }

        /// <summary>The picker starts on this account.</summary>
        public bool IsDefault { get; set; }
    }
}
