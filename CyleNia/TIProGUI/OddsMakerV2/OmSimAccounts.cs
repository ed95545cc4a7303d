using System.Collections.Generic;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The answer to GuiEnvironment.ListSimAccounts: the connected simulated-trading accounts, the
    /// default first, or why there are none.
    /// </summary>
    public class OmSimAccounts
    {
        public List<OmSimAccount> Accounts { get; } = new List<OmSimAccount>();

        /// <summary>Why no account can be offered; null when they can.</summary>
        public string Error { get; set; }
    }
}
