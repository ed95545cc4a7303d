/*
 * Tests the Money Machine v2 risk card's arithmetic against one base setup: dollar sizing of 5000,
 * a 2% stop buffer, a $50 max loss, take legs 1 and 3, and a trail measured from the stop. The
 * plan tests trace shares, stop, legs and trail from a 50 entry; the others cover Auto rewrites,
 * range clamps and converting typed values into the stored units.
 */
using System.Linq;
using CyleNia.TIProGUI;
using EvvoTia;
using EvvoTia.BrokeragePlusV2;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>
    /// The Money Machine v2 risk card's arithmetic: the plan in dollars, the Auto values, the
    /// allowed ranges and the typed units.
    /// </summary>
    public class MmRiskTests
    {
        private static MoneyMachineSettingsClass Settings()
        {
            return new MoneyMachineSettingsClass
            {
                PositionSizingMode = GuiEnvironment.MMPositionSizing.Dollars,
                PositionSize = 5000,
                ForcedPriceDropBufferPercent = 2m,
                MaxLossPerTradeDollars = 50m,
                ProfitTakeGainPercent1 = 3m,
                ProfitTakeSizePercent1 = 50m,
                ProfitTakeGainPercent3 = 9m,
                ProfitTakeSizePercent3 = 15m,
                UseTrailingStop = true,
                TrailingStopFromStop = true,
                CustomStopFilterCode = "",
            };
        }

        [Fact]
        public void ThePlanSizesWithinTheMaxLossAndPlacesStopLegsAndTrail()
        {
            // The stop is 50 - 2% = 49, and 5000 / 50 gives 100 shares before the max loss is
            // applied.
            MmRiskPlan plan = MmRiskPlan.For(Settings(), 50m, true, null, 0m);
            Assert.True(plan.HasStop);
            Assert.Equal(49m, plan.StopPrice);
            Assert.Equal(100m, plan.SharesBeforeMaxLoss);
            // A $50 max loss at a $1 stop affords 50 shares.
            Assert.Equal(50m, plan.Shares);
            Assert.Equal(50m, plan.Risk);
            Assert.Equal(49m, plan.MaxLossPrice);
            Assert.False(plan.FloorBit);
            // Leg 2 has no gain set, so only legs 1 and 3 are planned.
            Assert.Equal(new[] { 1, 3 }, plan.Legs.Select(l => l.Number).ToArray());
            // Leg 1 sits at 50 + 3% = 51.5 and sells 50% of 50 shares, 25; leg 3's 15% is 7.5,
            // which comes out as 8.
            Assert.Equal(51.5m, plan.Legs[0].Price);
            Assert.Equal(25m, plan.Legs[0].SharesSold);
            Assert.Equal(8m, plan.Legs[1].SharesSold);
            Assert.True(plan.Trails);
            // The trail arms at 52, two stop distances above the entry, and trails by the $1 stop
            // distance.
            Assert.Equal(52m, plan.TrailArmPrice);
            Assert.Equal(1m, plan.TrailDistanceDollars);
            Assert.Equal(51.5m, plan.ExitPrice);

            // A short mirrors the plan: stop at 51, leg 1 at 48.5, arming at 48.
            MmRiskPlan shortPlan = MmRiskPlan.For(Settings(), 50m, false, null, 0m);
            Assert.Equal(51m, shortPlan.StopPrice);
            Assert.Equal(48.5m, shortPlan.Legs[0].Price);
            Assert.Equal(48m, shortPlan.TrailArmPrice);

            // Null settings give no stop, and a zero entry gives no legs.
            Assert.False(MmRiskPlan.For(null, 50m, true, null, 0m).HasStop);
            Assert.Empty(MmRiskPlan.For(Settings(), 0m, true, null, 0m).Legs);
        }

        [Fact]
        public void ASmartStopUsesItsPublishedValueCappedAndTheFloorOtherwise()
        {
            MoneyMachineSettingsClass s = Settings();
            s.CustomStopFilterCode = "smartstopd";
            // The published 10 is cut to 2.5, which is 5% of the 50 entry.
            MmRiskPlan smart = MmRiskPlan.For(s, 50m, true, 10m, 5m);
            Assert.True(smart.UsesSmartStop);
            Assert.True(smart.Capped);
            Assert.Equal(2.5m, smart.StopDistance);

            // With the smart value missing, the 2% distance of 1 is used.
            MmRiskPlan missing = MmRiskPlan.For(s, 50m, true, null, 5m);
            Assert.True(missing.SmartStopMissing);
            Assert.Equal(1m, missing.StopDistance);

            s.CustomStopFilterCode = "";
            s.ForcedPriceDropMinimumDollars = 1.5m;
            // Without the smart code the published value is ignored, and the 1.5 dollar floor
            // beats the 1 from 2%.
            MmRiskPlan floored = MmRiskPlan.For(s, 50m, true, 10m, 0m);
            Assert.False(floored.UsesSmartStop);
            Assert.True(floored.FloorBit);
            Assert.Equal(1.5m, floored.StopDistance);

            // A trail with no distance to trail by is not described.
            s.TrailingStopTrailMultiple = 0m;
            Assert.False(MmRiskPlan.For(s, 50m, true, null, 0m).Trails);
        }

        [Fact]
        public void AutoIsWrittenOnlyOverSettingsThatAreOnAndReportsWhatChanged()
        {
            MoneyMachineSettingsClass s = Settings();
            s.ForcedPriceDropBufferPercent = 0m;
            // With the buffer at 0, the stop already counts as Auto and Apply changes nothing.
            Assert.True(MmRiskAuto.LooksAuto(MmLevel.Stop, s));
            Assert.Empty(MmRiskAuto.Apply(MmLevel.Stop, s));

            s.ForcedPriceDropBufferPercent = 3m;
            Assert.False(MmRiskAuto.LooksAuto(MmLevel.Stop, s));
            // With the buffer on, Apply writes only the filter code and leaves the 3% buffer as it
            // is.
            Assert.Equal(new[] { "CustomStopFilterCode" }, MmRiskAuto.Apply(MmLevel.Stop, s));
            Assert.Equal(3m, s.ForcedPriceDropBufferPercent);
            Assert.True(MmRiskAuto.LooksAuto(MmLevel.Stop, s));

            // Switching the trail to stop mode writes both multiples.
            s.TrailingStopFromStop = false;
            s.TrailingStopActivationMultiple = 3m;
            s.TrailingStopTrailMultiple = 0.5m;
            Assert.Equal(new[] { "TrailingStopFromStop", "TrailingStopActivationMultiple", "TrailingStopTrailMultiple" },
                MmRiskAuto.Apply(MmLevel.TrailDistance, s));
            s.TrailingStopTrailMultiple = 0.5m;
            // After the trail multiple is set back by hand, Apply rewrites only that one and
            // reports it.
            Assert.Equal(new[] { "TrailingStopTrailMultiple" }, MmRiskAuto.Apply(MmLevel.TrailDistance, s));

            // The default gain is kept under the next leg; Auto clears the dollar floor.
            s.ProfitTakeGainPercent1 = 4m;
            s.ProfitTakeMinimumGainDollars1 = 0.2m;
            s.ProfitTakeGainPercent2 = 2.5m;
            s.ProfitTakeSizePercent2 = 25m;
            Assert.Equal(new[] { "ProfitTakeGainPercent1", "ProfitTakeMinimumGainDollars1" }, MmRiskAuto.Apply(MmLevel.Take1, s));
            // The next leg's 2.5 keeps the default under it at 2.25.
            Assert.Equal(2.25m, s.ProfitTakeGainPercent1);
            Assert.Equal(0m, s.ProfitTakeMinimumGainDollars1);

            // With time decay off, Auto writes nothing; once it is on, ApplyAll resets 10 minutes
            // to 30.
            Assert.Empty(MmRiskAuto.Apply(MmLevel.TimeDecay, s));
            s.TimeDecayExitAfterMinutes = 10;
            Assert.Contains("TimeDecayExitAfterMinutes", MmRiskAuto.ApplyAll(s));
            Assert.Equal(30, s.TimeDecayExitAfterMinutes);
        }

        [Fact]
        public void TheRangesKeepLegsApartAndTheStopInsideItsCap()
        {
            // Leg 2 must stay 0.25 under leg 3: 9 - 0.25 = 8.75.
            Assert.Equal(8.75m, MmRiskRanges.ClampLegGain(2, 10m, new[] { 3m, 6m, 9m }));
            // The floor of leg 1 + 0.25 = 3.25 beats the ceiling of 3.25 - 0.25, so 3.25 is
            // returned.
            Assert.Equal(3.25m, MmRiskRanges.ClampLegGain(2, 1m, new[] { 3m, 0m, 3.25m }));
            // With no other legs set, leg 1's gain stops at 50.
            Assert.Equal(50m, MmRiskRanges.ClampLegGain(1, 70m, new[] { 0m, 0m, 0m }));
            Assert.Equal(20m, MmRiskRanges.MaxLegSell(3, new[] { 50m, 25m, 15m }, new[] { 3m, 6m, 9m }));
            Assert.Equal(5m, MmRiskRanges.MaxLegSell(3, new[] { 50m, 45m, 15m }, new[] { 3m, 6m, 9m }));
            // Leg 2's sell counts only while its gain is set; zeroing that gain raises leg 3's
            // limit from 5 to 45.
            Assert.Equal(45m, MmRiskRanges.MaxLegSell(3, new[] { 50m, 45m, 15m }, new[] { 3m, 0m, 9m }));
            // With no cap the stop stops at 25, a cap of 5 limits it to 5, and 0.1 is the least
            // allowed.
            Assert.Equal(25m, MmRiskRanges.ClampStop(30m, 0m));
            Assert.Equal(5m, MmRiskRanges.ClampStop(30m, 5m));
            Assert.Equal(0.1m, MmRiskRanges.ClampStop(0.01m, 5m));
            // 8.5 minutes give 8, and 200 stop at 90.
            Assert.Equal(8, MmRiskRanges.ClampTimeDecay(8.5m));
            Assert.Equal(90, MmRiskRanges.ClampTimeDecay(200m));
        }

        [Fact]
        public void TypedValuesAreStoredInTheUnitsTheSettingsKeep()
        {
            MmRiskUnits.StopFields stop = MmRiskUnits.TypedStop(1m, true, 40m, 0m);
            // A dollar stop of 1 on a 40 price is stored as 2.5%, with 1 kept as the dollar
            // minimum.
            Assert.Equal(2.5m, stop.Percent);
            Assert.Equal(1m, stop.MinimumDollars);
            // With no price the percent drops to its least, 0.1; with false no dollar minimum is
            // kept.
            Assert.Equal(0.1m, MmRiskUnits.TypedStop(2m, true, 0m, 0m).Percent);
            Assert.Equal(0m, MmRiskUnits.TypedStop(2m, false, 40m, 0m).MinimumDollars);
            // 3 over a 1.5 stop distance is stored as a multiple of 2; a 2 dollar trail on a 40
            // price is stored as 5.
            Assert.Equal(2m, MmRiskUnits.TypedTrail(MmLevel.TrailArm, 3m, true, true, 40m, 1.5m));
            Assert.Equal(10m, MmRiskUnits.TypedTrail(MmLevel.TrailArm, 30m, false, true, 40m, 1.5m));
            Assert.Equal(5m, MmRiskUnits.TypedTrail(MmLevel.TrailDistance, 2m, true, false, 40m, 1.5m));
            // Halves round up: 2.345 gives 2.35, where banker's rounding would give 2.34.
            Assert.Equal(2.35m, MmRiskUnits.Round(2.345m));

            decimal value;
            // Spaces, a leading $ and a trailing x are stripped before the number is read.
            Assert.True(MmRiskUnits.TryReadPositive(" $2x ", out value));
            Assert.Equal(2m, value);
            Assert.False(MmRiskUnits.TryReadPositive("-2", out value));
            Assert.False(MmRiskUnits.TryReadPositive("abc", out value));
            // Text that is not a number comes back unchanged.
            Assert.Equal("abc", MmRiskUnits.Convert("abc", 40m, true));
        }
    }
}
