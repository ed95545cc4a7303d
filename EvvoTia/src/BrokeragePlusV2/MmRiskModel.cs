using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
	/// <summary>The manual page's widget and the document property it owns.</summary>
	public static class MmRiskFields
	{
		public static string FieldOf(MmLevel level)
		{
			switch (level)
			{
				case MmLevel.Stop:     return "ForcedPriceDropBufferPercent";
				case MmLevel.TrailArm: return "TrailingStopActivationMultiple";
				case MmLevel.TrailDistance: return "TrailingStopTrailMultiple";
				case MmLevel.Take1:    return "ProfitTakeGainPercent1";
				case MmLevel.Take2:    return "ProfitTakeGainPercent2";
				case MmLevel.Take3:    return "ProfitTakeGainPercent3";
				case MmLevel.TimeDecay: return "TimeDecayExitAfterMinutes";
				case MmLevel.ReEntry:  return "ReEntryAboveExitPricePercent";
			}
			// An enum value outside the eight levels has no property and throws.
			throw new ArgumentOutOfRangeException("level");
		}

		/// <summary>The property a trailing widget controls for a given source.</summary>
		public static string TrailField(MmLevel level, bool fromStop)
		{
			// With fromStop the widgets hold multiples of the stop distance; otherwise they hold
			// the percent fields.
			if (level == MmLevel.TrailArm) return fromStop ? "TrailingStopActivationMultiple" : "TrailingStopPriceIncreaseActivationPercent";
			if (level == MmLevel.TrailDistance) return fromStop ? "TrailingStopTrailMultiple" : "TrailingStopInitialPercent";
			return FieldOf(level);
		}

		public static MmLevel TakeLevel(int leg)
		{
			switch (leg)
			{
				case 1: return MmLevel.Take1;
				case 2: return MmLevel.Take2;
				case 3: return MmLevel.Take3;
			}
			throw new ArgumentOutOfRangeException("leg");
		}

		public static int LegOf(MmLevel level)
		{
			if (level == MmLevel.Take1) return 1;
			if (level == MmLevel.Take2) return 2;
			if (level == MmLevel.Take3) return 3;
			// Zero for any non-take level. Callers index with leg - 1, so they must pass only take
			// levels.
			return 0;
		}

		/// <summary>
		/// Every level one document property writes. For the trailing block's source switch both
		/// levels are listed.
		/// </summary>
		public static IEnumerable<MmLevel> LevelsTouchedBy(string property)
		{
			// A property that no level owns yields nothing.
			switch (property)
			{
				case "ForcedPriceDropBufferPercent":
				case "ForcedPriceDropMinimumDollars":
					yield return MmLevel.Stop; break;
				case "TrailingStopActivationMultiple":
				case "TrailingStopPriceIncreaseActivationPercent":
					yield return MmLevel.TrailArm; break;
				case "TrailingStopTrailMultiple":
				case "TrailingStopInitialPercent":
					yield return MmLevel.TrailDistance; break;
				case "TrailingStopFromStop":
					yield return MmLevel.TrailArm;
					yield return MmLevel.TrailDistance; break;
				case "ProfitTakeMinimumGainDollars1":
				case "ProfitTakeGainPercent1":
					yield return MmLevel.Take1; break;
				case "ProfitTakeMinimumGainDollars2":
				case "ProfitTakeGainPercent2":
					yield return MmLevel.Take2; break;
				case "ProfitTakeMinimumGainDollars3":
				case "ProfitTakeGainPercent3":
					yield return MmLevel.Take3; break;
				case "TimeDecayExitAfterMinutes":
					yield return MmLevel.TimeDecay; break;
				case "ReEntryAboveExitPricePercent":
					yield return MmLevel.ReEntry; break;
			}
		}

		public static string NameOf(MmLevel level)
		{
			switch (level)
			{
				case MmLevel.Stop:       return "Stop";
				case MmLevel.TrailArm:   return "Trail arms";
				case MmLevel.TrailDistance: return "Trail distance";
				case MmLevel.Take1:      return "Take profit 1";
				case MmLevel.Take2:      return "Take profit 2";
				case MmLevel.Take3:      return "Take profit 3";
				case MmLevel.TimeDecay:  return "Time decay";
				case MmLevel.ReEntry:    return "Re-entry";
			}
			return level.ToString();
		}

		public static readonly MmLevel[] AllLevels =
		{
			MmLevel.Stop, MmLevel.TrailArm, MmLevel.TrailDistance,
			MmLevel.Take1, MmLevel.Take2, MmLevel.Take3, MmLevel.TimeDecay, MmLevel.ReEntry
		};
	}

	/// <summary>The ranges the guide allows, which is what Pass honours.</summary>
	public static class MmRiskRanges
	{
		/// <summary>
		/// The stop, in percent. The upper bound is the filter's cap when one is given; 25 is the
		/// ceiling when there is none.
		/// </summary>
		public const decimal StopMinPercent = 0.1m;
		public const decimal StopMaxWithoutCap = 25m;
		public const decimal LegGap = 0.25m;
		public const decimal LegsMaxTotalSell = 95m;

		public static decimal StopMax(decimal capPercent)
		{
			// A cap of zero is the filter's own way of saying it is not in use, which is not a
			// request for a zero stop.
			return capPercent > 0m ? capPercent : StopMaxWithoutCap;
		}

		public static decimal ClampStop(decimal percent, decimal capPercent)
		{
			return Clamp(percent, StopMinPercent, StopMax(capPercent));
		}

		/// <summary>Guide: arm at 2x their risk; allowed 0.5x–10x.</summary>
		public static decimal ClampTrailArmMultiple(decimal multiple)
		{
			return Clamp(multiple, 0.5m, 10m);
		}

		/// <summary>Guide: trail at 1x; allowed 0.25x–5x.</summary>
		public static decimal ClampTrailMultiple(decimal multiple)
		{
			return Clamp(multiple, 0.25m, 5m);
		}

		/// <summary>Allowed 0.1–50%.</summary>
		public static decimal ClampTrailPercent(decimal percent)
		{
			return Clamp(percent, 0.1m, 50m);
		}

		/// <summary>Guide: flat after 30 min; allowed 5–90.</summary>
		public static int ClampTimeDecay(decimal minutes)
		{
			// Math.Round on a decimal rounds half to even, so 7.5 becomes 8 and 8.5 becomes 8,
			// before the 5–90 clamp.
			return (int)Clamp(Math.Round(minutes), 5m, 90m);
		}

		/// <summary>Guide: 0.75%; allowed 0.05–10%.</summary>
		public static decimal ClampReEntry(decimal percent)
		{
			return Clamp(percent, 0.05m, 10m);
		}

		/// <summary>
		/// A take leg's gain. It must rise leg to leg by at least the 0.25-point gap, and it must
		/// leave room for the legs after it to rise too, or the set collapses into one level.
		/// </summary>
		public static decimal ClampLegGain(int leg, decimal gain, decimal[] gains)
		{
			// Only configured legs, with a gain above zero, constrain this one. The nearest later
			// configured leg sets the ceiling, which is why the loop stops there. For gains {3, 6,
			// 9}, leg 2 asked at 10 gives min 3.25 and max 8.75, so 8.75. gains must hold three
			// entries.
			decimal min = 0.25m, max = 50m;
			for (int i = 1; i <= 3; i++)
			{
				if (i == leg || gains[i - 1] <= 0m) continue;
				if (i < leg) min = Math.Max(min, gains[i - 1] + LegGap);
				else { max = Math.Min(max, gains[i - 1] - LegGap); break; }
			}
			// When the neighbours are under half a point apart, the floor wins so the leg stays
			// above the earlier one. Leg 2 between 3 and 3.25 gets min 3.25 and max 3.0, so 3.25.
			if (max < min) max = min;
			return Clamp(gain, min, max);
		}

		/// <summary>
		/// A leg's sell size, capped so the configured legs total no more than 95 — the rest of a
		/// position rides on. A leg with no gain is unconfigured and contributes none. The cap is
		/// never below 5.
		/// </summary>
		public static decimal MaxLegSell(int leg, decimal[] sizes, decimal[] gains)
		{
			// For sizes {50, 25, 15} with all gains set, leg 3 sees 75 from the others and may
			// sell 20. If the others reach 90 or more the result stays at 5, so the total can then
			// pass 95.
			decimal others = 0m;
			for (int i = 0; i < 3; i++)
			{
				if (i == leg - 1 || gains[i] <= 0m) continue;
				others += sizes[i];
			}
			return Math.Max(5m, LegsMaxTotalSell - others);
		}

		private static decimal Clamp(decimal value, decimal min, decimal max)
		{
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}
	}

	/// <summary>
	/// The guide's `Auto` value for each setting, the test for it, and the writing of it.
	/// </summary>
	public static class MmRiskAuto
	{
		public const string SmartStopCode = "SmartStopD";
		public const int TimeDecayMinutes = 30;
		public const decimal FallbackStopPercent = 2m;
		public const decimal TrailArmMultiple = 2m;
		public const decimal TrailMultiple = 1m;
		private static readonly decimal[] LegGains = { 3m, 6m, 9m };
		private static readonly decimal[] LegSells = { 50m, 25m, 15m };
		public const decimal ReEntryPercent = 0.75m;

		public static decimal LegGain(int leg) { return LegGains[leg - 1]; }
		public static decimal LegSell(int leg) { return LegSells[leg - 1]; }

		public static bool IsSmartStop(string code)
		{
			return string.Equals(code ?? "", SmartStopCode, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Whether a setting is absent or holds its `Auto` value.
		/// </summary>
		public static bool LooksAuto(MmLevel level, MoneyMachineSettingsClass s)
		{
			if (s == null) return true;
			switch (level)
			{
				case MmLevel.Stop:
					// && binds before ||, so a blank filter code counts as Auto only when no
					// buffer percent is set.
					return IsSmartStop(s.CustomStopFilterCode)
						|| string.IsNullOrWhiteSpace(s.CustomStopFilterCode) && s.ForcedPriceDropBufferPercent <= 0m;
				case MmLevel.TrailArm:
					// A trailing stop that is off counts as Auto. In percent mode the widgets
					// never count as Auto.
					return !s.UseTrailingStop || s.TrailingStopFromStop && TrailArmMultiple == s.TrailingStopActivationMultiple;
				case MmLevel.TrailDistance:
					return !s.UseTrailingStop || s.TrailingStopFromStop && TrailMultiple == s.TrailingStopTrailMultiple;
				case MmLevel.Take1:
				case MmLevel.Take2:
				case MmLevel.Take3:
					int leg = MmRiskFields.LegOf(level);
					decimal gain = Gains(s)[leg - 1];
					// An unset leg counts as Auto. A leg at its default gain counts as Auto only
					// with no dollar floor.
					return gain <= 0m || gain == LegGain(leg) && Floors(s)[leg - 1] <= 0m;
				case MmLevel.TimeDecay:
					return s.TimeDecayExitAfterMinutes <= 0 || TimeDecayMinutes == s.TimeDecayExitAfterMinutes;
				case MmLevel.ReEntry:
					return s.ReEntryAboveExitPricePercent <= 0m || ReEntryPercent == s.ReEntryAboveExitPricePercent;
			}
			return true;
		}

		/// <summary>
		/// Sets a level that is on back to its `Auto` value, and returns the document properties
		/// that changed.
		/// </summary>
		public static IList<string> Apply(MmLevel level, MoneyMachineSettingsClass s)
		{
			var changed = new List<string>();
			if (s == null) return changed;

			switch (level)
			{
				case MmLevel.Stop:
					// Auto is written only over a stop that is on; a stop that is off stays off.
					if (IsOn(level, s))
					{
						Set(changed, "CustomStopFilterCode", s.CustomStopFilterCode ?? "", SmartStopCode, v => s.CustomStopFilterCode = v);
						// A buffer the operator already set is kept; the 2% fallback fills only an
						// empty one.
						if (s.ForcedPriceDropBufferPercent <= 0m)
							Set(changed, "ForcedPriceDropBufferPercent", s.ForcedPriceDropBufferPercent, FallbackStopPercent, v => s.ForcedPriceDropBufferPercent = v);
					}
					break;
				case MmLevel.TrailArm:
				case MmLevel.TrailDistance:
					if (s.UseTrailingStop)
					{
						// Switching to stop mode writes both multiples, because the percent values
						// no longer apply. When already in stop mode, only this level's own
						// multiple is reset.
						if (!s.TrailingStopFromStop)
						{
							Set(changed, "TrailingStopFromStop", s.TrailingStopFromStop, true, v => s.TrailingStopFromStop = v);
							Set(changed, "TrailingStopActivationMultiple", s.TrailingStopActivationMultiple, TrailArmMultiple, v => s.TrailingStopActivationMultiple = v);
							Set(changed, "TrailingStopTrailMultiple", s.TrailingStopTrailMultiple, TrailMultiple, v => s.TrailingStopTrailMultiple = v);
						}
						else if (level == MmLevel.TrailArm)
							Set(changed, "TrailingStopActivationMultiple", s.TrailingStopActivationMultiple, TrailArmMultiple, v => s.TrailingStopActivationMultiple = v);
						else
							Set(changed, "TrailingStopTrailMultiple", s.TrailingStopTrailMultiple, TrailMultiple, v => s.TrailingStopTrailMultiple = v);
					}
					break;
				case MmLevel.Take1:
				case MmLevel.Take2:
				case MmLevel.Take3:
					if (IsOn(level, s))
					{
						int leg = MmRiskFields.LegOf(level);
						var gains = Gains(s);
						// The default gain is clamped against the other legs so spacing holds. Leg
						// 1's default of 3 with leg 2 at 2.5 becomes 2.25.
						var gain = MmRiskRanges.ClampLegGain(leg, LegGain(leg), gains);
						Set(changed, "ProfitTakeGainPercent" + leg, gains[leg - 1], gain, v => SetGain(s, leg, v));
						var floors = Floors(s);
						// A dollar floor would override the percent, so Auto clears it.
						Set(changed, "ProfitTakeMinimumGainDollars" + leg, floors[leg - 1], 0m, v => SetFloor(s, leg, v));
					}
					break;
				case MmLevel.TimeDecay:
					if (IsOn(level, s))
						Set(changed, "TimeDecayExitAfterMinutes", s.TimeDecayExitAfterMinutes, TimeDecayMinutes, v => s.TimeDecayExitAfterMinutes = v);
					break;
				case MmLevel.ReEntry:
					if (IsOn(level, s))
						Set(changed, "ReEntryAboveExitPricePercent", s.ReEntryAboveExitPricePercent, ReEntryPercent, v => s.ReEntryAboveExitPricePercent = v);
					break;
			}
			return changed;
		}

		/// <summary>Whether a setting currently holds anything at all — an override or an `Auto` value.</summary>
		public static bool IsOn(MmLevel level, MoneyMachineSettingsClass s)
		{
			if (s == null) return false;
			switch (level)
			{
				case MmLevel.Stop:
					return s.ForcedPriceDropBufferPercent > 0m || !string.IsNullOrWhiteSpace(s.CustomStopFilterCode);
				case MmLevel.TrailArm:
				case MmLevel.TrailDistance:
					return s.UseTrailingStop;
				case MmLevel.Take1:
				case MmLevel.Take2:
				case MmLevel.Take3:
					int leg = MmRiskFields.LegOf(level);
					return MoneyMachineTakeLevels.IsConfigured(Gains(s)[leg - 1], Sells(s)[leg - 1]);
				case MmLevel.TimeDecay:
					return s.TimeDecayExitAfterMinutes > 0;
				case MmLevel.ReEntry:
					return s.ReEntryAboveExitPricePercent > 0m;
			}
			return false;
		}

		public static decimal[] Gains(MoneyMachineSettingsClass s)
		{
			return new[] { s.ProfitTakeGainPercent1, s.ProfitTakeGainPercent2, s.ProfitTakeGainPercent3 };
		}

		public static decimal[] Sells(MoneyMachineSettingsClass s)
		{
			return new[] { s.ProfitTakeSizePercent1, s.ProfitTakeSizePercent2, s.ProfitTakeSizePercent3 };
		}

		public static decimal[] Floors(MoneyMachineSettingsClass s)
		{
			return new[] { s.ProfitTakeMinimumGainDollars1, s.ProfitTakeMinimumGainDollars2, s.ProfitTakeMinimumGainDollars3 };
		}

		public static void SetGain(MoneyMachineSettingsClass s, int leg, decimal value)
		{
			if (leg == 1) s.ProfitTakeGainPercent1 = value;
			else if (leg == 2) s.ProfitTakeGainPercent2 = value;
			else if (leg == 3) s.ProfitTakeGainPercent3 = value;
		}

		public static void SetSell(MoneyMachineSettingsClass s, int leg, decimal value)
		{
			if (leg == 1) s.ProfitTakeSizePercent1 = value;
			else if (leg == 2) s.ProfitTakeSizePercent2 = value;
			else if (leg == 3) s.ProfitTakeSizePercent3 = value;
		}

		public static void SetFloor(MoneyMachineSettingsClass s, int leg, decimal value)
		{
			if (leg == 1) s.ProfitTakeMinimumGainDollars1 = value;
			else if (leg == 2) s.ProfitTakeMinimumGainDollars2 = value;
			else if (leg == 3) s.ProfitTakeMinimumGainDollars3 = value;
		}

		public static IEnumerable<MmLevel> LevelsInOrder { get { return MmRiskFields.AllLevels; } }

		public static IList<string> ApplyAll(MoneyMachineSettingsClass s)
		{
			var all = new List<string>();
			foreach (var level in MmRiskFields.AllLevels)
				all.AddRange(Apply(level, s));
			// A property reported by more than one level appears once.
			return all.Distinct().ToList();
		}

		private static void Set<T>(List<string> changed, string field, T now, T want, Action<T> write)
		{
			// Writes happen, and are reported, only on a real difference; decimal equality treats
			// 2m and 2.00m as equal.
			if (object.Equals(now, want)) return;
			write(want);
			changed.Add(field);
		}
	}

	/// <summary>
	/// Conversion of a setting between its percent and dollar forms, at an example price.
	/// </summary>
	public static class MmRiskUnits
	{
		public struct StopFields
		{
			public decimal Percent;
			public decimal MinimumDollars;
		}

		/// <summary>A typed stop is stored on both fields.</summary>
		public static StopFields TypedStop(decimal value, bool dollars, decimal examplePrice, decimal capPercent)
		{
			if (!dollars)
				return new StopFields { Percent = Round(MmRiskRanges.ClampStop(value, capPercent)), MinimumDollars = 0m };
			// The dollar figure is kept as typed; the percent is what it comes to at the example
			// price.
			decimal clamped = MmRiskRanges.ClampStop(PercentOf(examplePrice, value), capPercent);
			return new StopFields { Percent = Round(clamped), MinimumDollars = Math.Round(value, 2) };
		}

		/// <summary>A typed gain is stored on both fields.</summary>
		public static StopFields TypedLeg(int leg, decimal value, bool dollars, decimal examplePrice, decimal[] gains)
		{
			decimal percent = dollars ? PercentOf(examplePrice, value) : value;
			percent = MmRiskRanges.ClampLegGain(leg, percent, gains);
			// The dollar floor is where an operator's dollar gain is kept; the dollars of a percent
			// gain are computed, and what is stored in that case is the percent.
			return new StopFields { Percent = Round(percent), MinimumDollars = dollars ? Math.Round(value, 2) : 0m };
		}

		/// <summary>A typed trailing width becomes the multiple or percentage the document stores.</summary>
		public static decimal TypedTrail(MmLevel level, decimal value, bool dollars, bool fromStop,
			decimal examplePrice, decimal stopDistance)
		{
			decimal percent;
			if (dollars)
			{
				if (fromStop)
				{
					// The dollar amount is a multiple of the stop distance.
					percent = stopDistance > 0m ? value / stopDistance : value;
				}
				else
				{
					percent = PercentOf(examplePrice, value);
				}
			}
			else
			{
				percent = value;
			}

			if (!fromStop) return Round(MmRiskRanges.ClampTrailPercent(percent));
			return Round(level == MmLevel.TrailArm ? MmRiskRanges.ClampTrailArmMultiple(percent)
				: MmRiskRanges.ClampTrailMultiple(percent));
		}

		public static decimal TypedReEntry(decimal value, bool dollars, decimal examplePrice)
		{
			decimal percent = dollars ? PercentOf(examplePrice, value) : value;
			return Round(MmRiskRanges.ClampReEntry(percent));
		}

		public static decimal DollarsOf(decimal price, decimal percent)
		{
			// A price of zero or less gives 0 rather than dividing. PercentOf's 0 is then raised
			// to the range minimum by the Typed callers.
			if (price <= 0m) return 0m;
			return price * percent / 100m;
		}

		public static decimal PercentOf(decimal price, decimal dollars)
		{
			if (price <= 0m) return 0m;
			return dollars / price * 100m;
		}

		/// <summary>
		/// Reads a positive number, ignoring a leading `$` or `+` and a trailing `%` or `x`.
		/// </summary>
		public static bool TryReadPositive(string text, out decimal value)
		{
			value = 0;
			if (string.IsNullOrWhiteSpace(text)) return false;
			// "$1.50" reads 1.50 and "2x" reads 2. Current culture applies here, not the invariant
			// culture of kept values.
			var cleaned = text.Trim().TrimStart('$', '+').TrimEnd('%', 'x', 'X').Trim();
			if (!decimal.TryParse(cleaned, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
				return false;
			return value > 0m;
		}

		/// <summary>
		/// Converts the text in a control that holds one field, between the two units, at the
		/// current example price. A value that cannot be read as a positive number is returned
		/// unchanged.
		/// </summary>
		public static string Convert(string text, decimal price, bool toDollars)
		{
			decimal value;
			// At a price of 40, 2.5% becomes "1.00", and $1 becomes "2.5".
			if (!TryReadPositive(text, out value) || price <= 0m) return text;
			return toDollars
				? DollarsOf(price, value).ToString("0.00", CultureInfo.CurrentCulture)
				: PercentOf(price, value).ToString("0.##", CultureInfo.CurrentCulture);
		}

		public static decimal Round(decimal value)
		{
			// 2.345 becomes 2.35 rather than the half-even 2.34.
			return Math.Round(value, 2, MidpointRounding.AwayFromZero);
		}
	}
}
