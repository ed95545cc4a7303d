using System;
using System.Collections.Generic;
using System.Reflection;
using EvvoTia.BrokeragePlusV2;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>
    /// The positions ticker's strategies: the config each built-in key sends to the alert server,
    /// as the view builds it for an account's symbol list.
    /// </summary>
    public class TickerStrategyTests
    {
        private static string ConfigFor(string key)
        {
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            Type view = typeof(BrokeragePlusV2View);
            object strategy = view.GetMethod("TickerStrategyFor", statics).Invoke(null, new object[] { key });
            Assert.NotNull(strategy);
            return (string)view.GetMethod("BuildTickerConfig", statics).Invoke(null, new[] { new List<int> { 7 }, strategy });
        }

        [Fact]
        public void EachBuiltInKeyAsksForItsOwnAlerts()
        {
            // The regular-hours set, the two session sets: each asks for a bullish and a bearish
            // type, and no two keys share one.
            var seen = new Dictionary<string, string>();
            foreach (string key in new[] { "15Min", "Daily", "52Week", "PreMarket", "PostMarket" })
            {
                string config = ConfigFor(key);
                Assert.StartsWith("form=1&Sh_", config);
                Assert.Contains("SL_0_7=on", config);
                string[] codes = config.Split('&');
                Assert.Equal("=on", codes[1].Substring(codes[1].Length - 3));
                Assert.Equal("=on", codes[2].Substring(codes[2].Length - 3));
                foreach (string code in new[] { codes[1], codes[2] })
                {
                    Assert.False(code == "Sh_=on", key + " asks for an empty alert type");
                    Assert.False(seen.ContainsKey(code), key + " shares " + code + " with " + (seen.ContainsKey(code) ? seen[code] : ""));
                    seen[code] = key;
                }
            }
            // The day's highs and lows and the 15-minute runs are the stand-in server's types.
            Assert.Contains("Sh_NHP=on&Sh_NLP=on&", ConfigFor("Daily"));
            Assert.Contains("Sh_RUN=on&Sh_RDN=on&", ConfigFor("15Min"));
        }
    }
}
