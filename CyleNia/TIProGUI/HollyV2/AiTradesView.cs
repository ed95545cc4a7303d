namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// What an AI trades window shows: the trades of one strategy (ShowStrategy) or of all.
    /// </summary>
    public class AiTradesView
    {
        private readonly System.Action _changed;

        internal AiTradesView(System.Action changed)
        {
            _changed = changed;
        }

        /// <summary>
        /// The strategy whose trades are shown; null for every strategy.
        /// </summary>
        public string Strategy { get; private set; }

        /// <summary>
        /// Shows only the trades of the strategy of that name (null or "" for all).
        /// </summary>
        public void ShowStrategy(string strategy)
        {
            Strategy = string.IsNullOrEmpty(strategy) ? null : strategy;
            _changed();
        }
    }
}
