using System;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// An OddsMaker strategy handed to the Money Machine (GuiEnvironment.StartMoneyMachineStrategy), or
    /// to TIGmo's lineup when ToTimo.
    /// </summary>
    public class OmMmLaunch
    {
        public string Name { get; set; } = "";

        /// <summary>The alert config the strategy trades.</summary>
        public string AlertConfig { get; set; } = "";

        /// <summary>The account picked.</summary>
        public string AccountName { get; set; } = "";

        /// <summary>The side, entry window and tested exits; null for the Money Machine's own.</summary>
        public OmMmExits Exits { get; set; }

        /// <summary>Hand it to TIGmo instead of the picked account's Money Machine.</summary>
        public bool ToTimo { get; set; }

        /// <summary>The OddsMaker's results: the number of trades and the profit factor.</summary>
        public int Trades { get; set; }
        public double ProfitFactor { get; set; }

        /// <summary>Told the outcome, on the UI thread.</summary>
        public Action<OmMmLaunchResult> Done { get; set; }
    }
}
