using System;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The lengths of the parts of a trading day, in minutes: the pre-market session before the
    /// open, the regular session of a full day, and the post-market session after the close.
    /// The defaults are those of the US stock market (4:00 to 9:30, 9:30 to 16:00 and 16:00 to
    /// 20:00 in the market's time zone). Initialize, called once the server's global settings
    /// have arrived, takes the values of their MARKET_HOURS node where it has them.
    /// </summary>
    public static class MarketHoursSettingsModel
    {
        public const int DEFAULT_PRE_MARKET_MINUTES = 330;
        public const int DEFAULT_MARKET_OPEN_MINUTES_FULL_DAY = 390;
        public const int DEFAULT_POST_MARKET_MINUTES = 240;

        /// <summary>
        /// The regular session opens at this time of day in the market's time zone.
        /// </summary>
        public static TimeSpan MarketOpenTimeOfDay { get; private set; } = new TimeSpan(9, 30, 0);

        public static int PRE_MARKET_MINUTES = DEFAULT_PRE_MARKET_MINUTES;
        public static int MARKET_OPEN_MINUTES_FULL_DAY = DEFAULT_MARKET_OPEN_MINUTES_FULL_DAY;
        public static int POST_MARKET_MINUTES = DEFAULT_POST_MARKET_MINUTES;

        /// <summary>
        /// Reads the session lengths from the global settings (MARKET_HOURS: OPEN as h:mm,
        /// PRE_MARKET_MINUTES, MARKET_OPEN_MINUTES_FULL_DAY, POST_MARKET_MINUTES). A value the
        /// settings do not hold, or that is not positive, keeps its default.
        /// </summary>
        public static void Initialize()
        {
            var node = XmlHelper.Node(GuiEnvironment.GlobalSettings, "MARKET_HOURS");
            PRE_MARKET_MINUTES = Positive(XmlHelper.Property(node, "PRE_MARKET_MINUTES", DEFAULT_PRE_MARKET_MINUTES), DEFAULT_PRE_MARKET_MINUTES);
            MARKET_OPEN_MINUTES_FULL_DAY = Positive(XmlHelper.Property(node, "MARKET_OPEN_MINUTES_FULL_DAY", DEFAULT_MARKET_OPEN_MINUTES_FULL_DAY), DEFAULT_MARKET_OPEN_MINUTES_FULL_DAY);
            POST_MARKET_MINUTES = Positive(XmlHelper.Property(node, "POST_MARKET_MINUTES", DEFAULT_POST_MARKET_MINUTES), DEFAULT_POST_MARKET_MINUTES);
            TimeSpan open;
            if (TimeSpan.TryParse(XmlHelper.Property(node, "OPEN", ""), out open) && open > TimeSpan.Zero && open < TimeSpan.FromDays(1))
            {
                MarketOpenTimeOfDay = open;
            }
        }

        /// <summary>
        /// The time of today's open on the user's clock, as a label ("9:30 AM").
        /// </summary>
        public static string GetMarketOpenTimeLabel()
        {
            return GuiEnvironment.GetMarketOpenLocalTime().ToShortTimeString();
        }

        private static int Positive(int value, int defaultValue)
        {
            return value > 0 ? value : defaultValue;
        }
    }
}
