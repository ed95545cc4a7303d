/*
 * Checks two config-string helpers on hand-written strings: whether a strategy names one of the
 * user's own symbol lists, and how the window name is read from the WN value.
 */
using System.Collections.Generic;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    public class ConfigStringRulesTests
    {
        [Fact]
        public void AStrategyOnTheUsersOwnListWarnsBeforeSharing()
        {
            List<SymbolListsCacheManager.SymbolListInfo> own = new List<SymbolListsCacheManager.SymbolListInfo>
            {
                new SymbolListsCacheManager.SymbolListInfo { Id = 5, Name = "Mine" }
            };
            // The id 5 in SL_0_5 matches the user's list, so sharing warns.
            Assert.True(HandlesStrategyUtils.StrategyConfigContainsPrivateList("form=1&SL_0_5=on&WN=x", own));
            // A shared list of the same number, or another of the user's lists, is no reason.
            Assert.False(HandlesStrategyUtils.StrategyConfigContainsPrivateList("form=1&SL_1_5=on", own));
            Assert.False(HandlesStrategyUtils.StrategyConfigContainsPrivateList("form=1&SL_0_6=on", own));
            // With no list of the user's own lists, nothing can match.
            Assert.False(HandlesStrategyUtils.StrategyConfigContainsPrivateList("form=1&SL_0_5=on", null));
        }

        [Fact]
        public void TheWindowNameIsTheDecodedWnValue()
        {
            Assert.Equal("Big Cap Players", GuiEnvironment.GetWindowName("form=1&sort=MaxFCP&WN=Big+Cap+Players&count=5"));
            // The name is found inside a full URL too, and %26 decodes to an ampersand; with no WN
            // the result is an empty string.
            Assert.Equal("A&B", GuiEnvironment.GetWindowName("https://host/View.php?form=1&WN=A%26B"));
            Assert.Equal("", GuiEnvironment.GetWindowName("form=1&sort=MaxFCP"));
        }
    }
}
