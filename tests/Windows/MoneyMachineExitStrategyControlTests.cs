using System.Reflection;
using EvvoTia;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// The positions grid's exit strategy panel saves the edits of a wave-mode position whose
    /// stored time frame is none of its list's entries.
    /// </summary>
    public class MoneyMachineExitStrategyControlTests
    {
        [Fact]
        public void AWavePositionWithAnUnlistedTimeFrameSavesItsEdits()
        {
            MoneyMachineSymbolPositionClass position = new MoneyMachineSymbolPositionClass { Symbol = "SPY", UseTradeWave = true, TradeWaveTimeFrame = "4m",
                TradeWaveExcludeDistanceAboveTopPercent = 1, TradeWaveExcludeDistanceBetweenBands = 2, TradeWaveReentryTimeoutMinutes = 5 };
            using (MoneyMachineExitStrategyControl control = new MoneyMachineExitStrategyControl())
            {
                control.PopulateStrategyFields(null, position, false, 0, "");
                position.TradeWaveReentryTimeoutMinutes = 0;
                typeof(MoneyMachineExitStrategyControl).GetMethod("SaveSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
            }
            Assert.Equal(5, position.TradeWaveReentryTimeoutMinutes);
            Assert.Equal("4m", position.TradeWaveTimeFrame);
        }
    }
}
