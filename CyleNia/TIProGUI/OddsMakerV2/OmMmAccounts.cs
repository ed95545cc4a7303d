using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The answer to GuiEnvironment.ListMoneyMachineAccounts: the accounts the OddsMaker's picker
    /// offers and the Money Machine's defaults, in numbers and in words.
    /// </summary>
    public class OmMmAccounts
    {
        public List<OmMmAccount> Accounts { get; } = new List<OmMmAccount>();

        /// <summary>The Money Machine's size and count; null when it has no settings.</summary>
        public OmMmDefaults Current { get; set; }

        /// <summary>The Money Machine has no usable size or count yet.</summary>
        public bool NoDefaults { get; set; }

        public string SizeWords { get; set; } = "";
        public string ExitWords { get; set; } = "";

        /// <summary>Why no account can be offered; null when they can.</summary>
        public string Error { get; set; }

        /// <summary>
        /// Marks one account as the default: the first one already running a Money Machine, else the
        /// one with the preferred name (any case), else the first simulated one, else the first.
        /// </summary>
        public static void PickDefault(List<OmMmAccount> accounts, string preferredName)
        {
            if (accounts == null || accounts.Count == 0)
                return;
            foreach (OmMmAccount account in accounts)
                account.IsDefault = false;
            OmMmAccount pick = accounts.FirstOrDefault(a => a.Running)
                ?? accounts.FirstOrDefault(a => string.Equals(a.Name, preferredName, System.StringComparison.OrdinalIgnoreCase))
                ?? accounts.FirstOrDefault(a => a.IsSim)
                ?? accounts[0];
            pick.IsDefault = true;
        }
    }
}
