using System;

namespace CyleNia.TIProGUI.ModernConfig
{
    /// <summary>
    /// One pick of the strategy picks feed: a strategy (Config) a publisher recommends for a
    /// kind of window ("toplist", "alert" ...), or another kind of payload, live on one market
    /// day or every day.
    /// </summary>
    public class StrategyPick
    {
        public string Id { get; set; } = "";
        public string Kind { get; set; } = "";
        public string Title { get; set; } = "";
        public string Publisher { get; set; } = "";
        /// <summary>The window's strategy, for the window kinds.</summary>
        public string Config { get; set; } = "";
        /// <summary>The text the pick carries, for the other kinds.</summary>
        public string Payload { get; set; }
        /// <summary>The market day the pick is live on; null for every day.</summary>
        public DateTime? Day { get; set; }
        /// <summary>The strategy's recipe is not to be shown.</summary>
        public bool IsRecipeHidden { get; set; }

        public bool IsLiveOn(DateTime day)
        {
            return !Day.HasValue || Day.Value.Date == day.Date;
        }
    }
}
