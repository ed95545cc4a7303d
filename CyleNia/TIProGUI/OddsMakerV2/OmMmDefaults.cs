namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The Money Machine's default size and count at once, as the OddsMaker shows and saves them.
    /// </summary>
    public class OmMmDefaults
    {
        /// <summary>Size is dollars per trade, not shares.</summary>
        public bool Dollars { get; set; }
        public int Size { get; set; }

        /// <summary>The most positions at once.</summary>
        public int MaxAtOnce { get; set; }

        /// <summary>What is wrong with them; null when they may be saved.</summary>
        public string Problem()
        {
            if (Size <= 0)
                return Dollars ? "Enter the dollars per trade." : "Enter the shares per trade.";
            if (MaxAtOnce <= 0)
                return "Enter how many trades may be open at once.";
            return null;
        }
    }
}
