using System;
using System.Collections.Generic;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EvvoTia.BrokeragePlusV2
{
    // The dragged level, and which option fields drawing that level sets.
    //
    // Everything here is plain code with no screen in it: converting an option to the level
    // it is drawn at, naming the fields a drag changes, and measuring those fields back.

    public static class MmRiskDrag
    {
        public static MmLevel? LevelOf(string key)
        {
            switch (key)
            {
                case "stop": return MmLevel.Stop;
                case "trailArm": return MmLevel.TrailArm;
                case "trailDistance": return MmLevel.TrailDistance;
                case "take1": return MmLevel.Take1;
                case "take2": return MmLevel.Take2;
                case "take3": return MmLevel.Take3;
                case "decay": return MmLevel.TimeDecay;
                case "reentry": return MmLevel.ReEntry;
                default: return null;
            }
        }

        public static string KeyOf(MmLevel level)
        {
            switch (level)
            {
                case MmLevel.Stop: return "stop";
                case MmLevel.TrailArm: return "trailArm";
                case MmLevel.TrailDistance: return "trailDistance";
                case MmLevel.Take1: return "take1";
                case MmLevel.Take2: return "take2";
                case MmLevel.Take3: return "take3";
                case MmLevel.TimeDecay: return "decay";
                case MmLevel.ReEntry: return "reentry";
                default: return level.ToString();
            }
        }

        // A dragged level sets the options that level is drawn from. Each one routes through
        // the same Clamp a typed value goes through, so a drag cannot write what the boxes
        // refuse.
        public static IList<string> Apply(MmLevel level, decimal value, MoneyMachineSettingsClass s,
            MmRiskPlan plan, decimal capPercent)
        {
            var changed = new List<string>();
            // With no entry price nothing can be measured, and dividing by the entry would fail on
            // zero.
            if (s == null || plan == null || plan.Entry <= 0m) return changed;
            decimal entry = plan.Entry;
            int sign = plan.IsLong ? 1 : -1;

            switch (level)
            {
                case MmLevel.Stop:
                {
                    // The stop sits on the losing side of the entry; short, that is above it,
                    // so the sign turns the drop round.
                    decimal drop = sign * (entry - value) / entry * 100m;
                    s.ForcedPriceDropBufferPercent = MmRiskUnits.Round(MmRiskRanges.ClampStop(drop, capPercent));
                    // The dollar floor is zeroed so the percent alone sets the level where the
                    // stop was dragged.
                    s.ForcedPriceDropMinimumDollars = 0m;
                    // An expression would own the sell level, so it is cleared.
                    s.CustomStopFilterCode = "";
                    changed.Add("ForcedPriceDropBufferPercent");
                    changed.Add("ForcedPriceDropMinimumDollars");
                    changed.Add("CustomStopFilterCode");
                    break;
                }
                case MmLevel.Take1:
                case MmLevel.Take2:
                case MmLevel.Take3:
                {
                    // Short, a lower price is the profit, so the around-the-price gain follows
                    // sign the way the stop's drop does.
                    int leg = MmRiskFields.LegOf(level);
                    decimal gain = sign * (value - entry) / entry * 100m;
                    // The clamp sees the other legs' gains, so one take-profit leg is kept in
                    // range of the rest.
                    MmRiskAuto.SetGain(s, leg, MmRiskUnits.Round(MmRiskRanges.ClampLegGain(leg, gain, MmRiskAuto.Gains(s))));
                    // The dollar floor is zeroed so the dragged percent sets the level.
                    MmRiskAuto.SetFloor(s, leg, 0m);
                    changed.Add("ProfitTakeGainPercent" + leg);
                    changed.Add("ProfitTakeMinimumGainDollars" + leg);
                    break;
                }
                case MmLevel.TrailArm:
                {
                    // Short, a win is a lower price, so the gain that switches the ride on is
                    // entry - arm, not arm - entry.
                    decimal gain = sign * (value - entry);
                    if (s.TrailingStopFromStop)
                    {
                        if (plan.StopDistance > 0m)
                        {
                            // From the stop, the arm is in multiples of stop distance: a gain of 3
                            // with a stop 2 away gives 1.5. With no stop distance nothing is
                            // changed.
                            s.TrailingStopActivationMultiple = MmRiskUnits.Round(MmRiskRanges.ClampTrailArmMultiple(gain / plan.StopDistance));
                            changed.Add("TrailingStopActivationMultiple");
                        }
                    }
                    else
                    {
                        s.TrailingStopPriceIncreaseActivationPercent = MmRiskUnits.Round(MmRiskRanges.ClampTrailPercent(gain / entry * 100m));
                        changed.Add("TrailingStopPriceIncreaseActivationPercent");
                    }
                    break;
                }
                case MmLevel.TrailDistance:
                {
                    // The trail's width is the distance from the arm price to the dragged
                    // level, on either side.
                    decimal width = Math.Abs(plan.TrailArmPrice - value);
                    if (s.TrailingStopFromStop)
                    {
                        if (plan.StopDistance > 0m)
                        {
                            s.TrailingStopTrailMultiple = MmRiskUnits.Round(MmRiskRanges.ClampTrailMultiple(width / plan.StopDistance));
                            changed.Add("TrailingStopTrailMultiple");
                        }
                    }
                    else
                    {
                        // Measured off the arm price, or the entry when there is no arm price: a
                        // width of 1 off an arm at 50 gives 2%.
                        decimal run = plan.TrailArmPrice > 0m ? plan.TrailArmPrice : entry;
                        s.TrailingStopInitialPercent = MmRiskUnits.Round(MmRiskRanges.ClampTrailPercent(width / run * 100m));
                        changed.Add("TrailingStopInitialPercent");
                    }
                    break;
                }
                case MmLevel.TimeDecay:
                {
                    // Bounds and the round to a whole number sit in ClampTimeDecay.
                    s.TimeDecayExitAfterMinutes = MmRiskRanges.ClampTimeDecay(value);
                    changed.Add("TimeDecayExitAfterMinutes");
                    break;
                }
                case MmLevel.ReEntry:
                {
                    // Measured off the exit price, or the entry when there is none. Short, it
                    // falls, so the sign follows the same way as the stop above.
                    decimal exit = plan.ExitPrice > 0m ? plan.ExitPrice : entry;
                    // Long exit at 40, dragged to 42, gives 5%.
                    decimal gain = sign * (value - exit) / exit * 100m;
                    s.ReEntryAboveExitPricePercent = MmRiskUnits.Round(MmRiskRanges.ClampReEntry(gain));
                    changed.Add("ReEntryAboveExitPricePercent");
                    break;
                }
            }
            return changed;
        }

        public static decimal StepOf(MmLevel level, bool trailFromStop)
        {
            switch (level)
            {
                case MmLevel.Stop: return 0.1m;
                case MmLevel.TrailArm:
                case MmLevel.TrailDistance:
                    // Multiples move in quarters, percents in tenths.
                    return trailFromStop ? 0.25m : 0.1m;
                case MmLevel.TimeDecay: return 5m;
                default: return 0.25m;
            }
        }

        // The option a level is drawn from, as it stands now.
        public static decimal ValueOf(MmLevel level, MoneyMachineSettingsClass s)
        {
            switch (level)
            {
                case MmLevel.Stop: return s.ForcedPriceDropBufferPercent;
                case MmLevel.TrailArm: return s.TrailingStopFromStop ? s.TrailingStopActivationMultiple : s.TrailingStopPriceIncreaseActivationPercent;
                case MmLevel.TrailDistance: return s.TrailingStopFromStop ? s.TrailingStopTrailMultiple : s.TrailingStopInitialPercent;
                case MmLevel.Take1: return s.ProfitTakeGainPercent1;
                case MmLevel.Take2: return s.ProfitTakeGainPercent2;
                case MmLevel.Take3: return s.ProfitTakeGainPercent3;
                case MmLevel.TimeDecay: return s.TimeDecayExitAfterMinutes;
                case MmLevel.ReEntry: return s.ReEntryAboveExitPricePercent;
                default: return 0m;
            }
        }

        // Sets a level's option directly, through the same clamps a typed value goes through.
        public static IList<string> SetValue(MmLevel level, decimal value, MoneyMachineSettingsClass s,
            decimal capPercent)
        {
            var changed = new List<string>();
            if (s == null) return changed;
            switch (level)
            {
                case MmLevel.Stop:
                    s.ForcedPriceDropBufferPercent = MmRiskUnits.Round(MmRiskRanges.ClampStop(value, capPercent));
                    // The expression would set the sell level from the price instead.
                    s.CustomStopFilterCode = "";
                    changed.Add("ForcedPriceDropBufferPercent");
                    changed.Add("CustomStopFilterCode");
                    break;
                case MmLevel.Take1:
                case MmLevel.Take2:
                case MmLevel.Take3:
                {
                    int leg = MmRiskFields.LegOf(level);
                    MmRiskAuto.SetGain(s, leg, MmRiskUnits.Round(MmRiskRanges.ClampLegGain(leg, value, MmRiskAuto.Gains(s))));
                    changed.Add("ProfitTakeGainPercent" + leg);
                    break;
                }
                case MmLevel.TrailArm:
                    if (s.TrailingStopFromStop)
                    {
                        s.TrailingStopActivationMultiple = MmRiskUnits.Round(MmRiskRanges.ClampTrailArmMultiple(value));
                        changed.Add("TrailingStopActivationMultiple");
                    }
                    else
                    {
                        s.TrailingStopPriceIncreaseActivationPercent = MmRiskUnits.Round(MmRiskRanges.ClampTrailPercent(value));
                        changed.Add("TrailingStopPriceIncreaseActivationPercent");
                    }
                    break;
                case MmLevel.TrailDistance:
                    if (s.TrailingStopFromStop)
                    {
                        s.TrailingStopTrailMultiple = MmRiskUnits.Round(MmRiskRanges.ClampTrailMultiple(value));
                        changed.Add("TrailingStopTrailMultiple");
                    }
                    else
                    {
                        s.TrailingStopInitialPercent = MmRiskUnits.Round(MmRiskRanges.ClampTrailPercent(value));
                        changed.Add("TrailingStopInitialPercent");
                    }
                    break;
                case MmLevel.TimeDecay:
                    s.TimeDecayExitAfterMinutes = MmRiskRanges.ClampTimeDecay(value);
                    changed.Add("TimeDecayExitAfterMinutes");
                    break;
                case MmLevel.ReEntry:
                    s.ReEntryAboveExitPricePercent = MmRiskUnits.Round(MmRiskRanges.ClampReEntry(value));
                    changed.Add("ReEntryAboveExitPricePercent");
                    break;
            }
            return changed;
        }

        // Steps a level by its step size. The stop steps from the plan's own stop percent
        // when the plan has one.
        public static IList<string> Nudge(MmLevel level, int steps, MoneyMachineSettingsClass s, MmRiskPlan plan,
            decimal capPercent)
        {
            if (s == null) return new List<string>();
            // The stop steps from the plan's stop percent, which can differ from the stored buffer
            // when other stop terms set the level.
            decimal from = level == MmLevel.Stop && plan != null && plan.HasStop
                ? MmRiskUnits.Round(plan.StopPercent)
                : ValueOf(level, s);
            // The nudged value goes through SetValue, so it is clamped the same way as a typed
            // one.
            return SetValue(level, from + steps * StepOf(level, s.TrailingStopFromStop), s, capPercent);
        }
    }
}
