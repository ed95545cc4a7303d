/*
 * Finds the trading session a moment falls in. Current takes the latest premarket start at or
 * before now, then adds the premarket length to get the open. Close comes from the open, and
 * post-market end is close plus the post-market length.
 */
using System;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The trading session a moment belongs to.
    /// </summary>
    internal static class TradingSession
    {
        internal struct Session
        {
            public DateTime PremarketStart;
            public DateTime Open;
            public DateTime Close;
            public DateTime PostEnd;
        }

        internal static Session Current(DateTime now)
        {
            var anchor = CyleNia.TIProGUI.GuiEnvironment.GetPreMarketStartLocalTime(now);
            // At 02:00, today's premarket start is still ahead, so back=1 takes yesterday's. If
            // none of ten earlier days qualifies, the future anchor stays.
            for (int back = 1; anchor > now && back <= 10; back++)
            {
                var candidate = CyleNia.TIProGUI.GuiEnvironment
                    .GetPreMarketStartLocalTime(now.AddDays(-back));
                if (candidate <= now) { anchor = candidate; break; }
            }
            var open  = anchor.AddMinutes(CyleNia.TIProGUI.MarketHoursSettingsModel.PRE_MARKET_MINUTES);
            var close = GuiEnvironment.GetMarketCloseLocalTime(open);
            return new Session
            {
                PremarketStart = anchor,
                Open           = open,
                Close          = close,
                PostEnd        = close.AddMinutes(MarketHoursSettingsModel.POST_MARKET_MINUTES),
            };
        }
    }
}
