namespace EvvoTia.BrokeragePlusV2
{
	// Each exit mode is a switch. TurnOn brings back what TurnOff saved,
	// or fills a reasonable default. TurnOff saves the value into kept.
	//
	// Wave is different: TurnOff only clears its UseTradeWave switch.
	public static class MmRiskExits
	{
		/// <summary>
		/// An exit counts as on only when its values would act: Trail needs both numbers of its
		/// chosen mode above zero, ReEntry and TimeDecay need a positive value.
		/// </summary>
		public static bool IsOn (MmExit exit, MoneyMachineSettingsClass s)
		{
			if (s == null) return false;
			switch (exit)
			{
				case MmExit.Stop: return MmRiskAuto.IsOn (MmLevel.Stop, s);
				case MmExit.Take: return MmRiskAuto.IsOn (MmLevel.Take1, s);
				case MmExit.Trail:
					return s.UseTrailingStop
						&& (s.TrailingStopFromStop
							? s.TrailingStopActivationMultiple > 0
								&& s.TrailingStopTrailMultiple > 0
							: s.TrailingStopPriceIncreaseActivationPercent > 0
								&& s.TrailingStopInitialPercent > 0);
				case MmExit.ReEntry: return s.ReEntryAboveExitPricePercent > 0;
				case MmExit.TimeDecay: return s.TimeDecayExitAfterMinutes > 0;
				case MmExit.Wave:    return s.UseTradeWave;
				default:             return false;
			}
		}

		/// <summary>
		/// Null settings or kept store does nothing. Trail and Wave only clear their switch, so
		/// their numbers stay in the settings and TurnOn reuses them.
		/// </summary>
		public static void TurnOff (MmExit exit, MoneyMachineSettingsClass s, MmKeptValues kept)
		{
			if (s == null || kept == null) return;
			switch (exit)
			{
				case MmExit.Stop:
					kept.Keep ("ForcedPriceDropBufferPercent", s.ForcedPriceDropBufferPercent);
					kept.Keep ("CustomStopFilterCode", s.CustomStopFilterCode ?? "");
					s.ForcedPriceDropBufferPercent = 0;
					s.CustomStopFilterCode = "";
					break;
				case MmExit.Take:
					// Legs are 1-based here while Gains and Sells are 0-based arrays, so leg 1
					// reads index 0.
					for (int i = 1; i <= 3; i++)
					{
						kept.Keep ("ProfitTakeGainPercent" + i, MmRiskAuto.Gains (s) [i - 1]);
						kept.Keep ("ProfitTakeSizePercent" + i, MmRiskAuto.Sells (s) [i - 1]);
						MmRiskAuto.SetGain (s, i, 0);
						MmRiskAuto.SetSell (s, i, 0);
					}
					break;
				case MmExit.Trail:
					s.UseTrailingStop = false;
					break;
				case MmExit.ReEntry:
					kept.Keep ("ReEntryAboveExitPricePercent", s.ReEntryAboveExitPricePercent);
					s.ReEntryAboveExitPricePercent = 0;
					break;
				case MmExit.TimeDecay:
					kept.Keep ("TimeDecayExitAfterMinutes", s.TimeDecayExitAfterMinutes);
					s.TimeDecayExitAfterMinutes = 0;
					break;
				case MmExit.Wave:
					s.UseTradeWave = false;
					break;
			}
		}

		public static void TurnOn (MmExit exit, MoneyMachineSettingsClass s, MmKeptValues kept, MmFieldSourceMap sources)
		{
			if (s == null || kept == null || sources == null) return;
			switch (exit)
			{
				case MmExit.Stop:
				{
					// Stop is treated as kept if either the code or the buffer was saved; a
					// missing buffer still falls back to 2 percent.
					string code = kept.Text ("CustomStopFilterCode");
					decimal? buf = kept.Number ("ForcedPriceDropBufferPercent");
					// No kept value, or Stop is Auto: fill it the way Auto does.
					if (sources.IsAuto (MmLevel.Stop)
						|| (string.IsNullOrEmpty (code) && !buf.HasValue))
					{
						s.CustomStopFilterCode = "SmartStopD";
						s.ForcedPriceDropBufferPercent = buf ?? 2m;
						sources.SetAuto (MmLevel.Stop);
					}
					else
					{
						s.CustomStopFilterCode = code ?? "";
						s.ForcedPriceDropBufferPercent = buf ?? 2m;
					}
					break;
				}
				case MmExit.Take:
					for (int i = 1; i <= 3; i++)
					{
						decimal? gain = kept.Number ("ProfitTakeGainPercent" + i);
						decimal? size = kept.Number ("ProfitTakeSizePercent" + i);
						// Take 1 nothing kept: the Auto first leg, so turning Take on does something.
						if (i == 1 && (!gain.HasValue || !size.HasValue))
						{
							gain = MmRiskAuto.LegGain (1);
							size = size ?? MmRiskAuto.LegSell (1);
						}
						if (gain.HasValue && size.HasValue)
						{
							MmRiskAuto.SetGain (s, i, gain.Value);
							MmRiskAuto.SetSell (s, i, size.Value);
							// An Auto leg is recomputed after the kept values are written, so Auto
							// wins over them.
							if (sources.IsAuto (MmRiskFields.TakeLevel (i)))
								MmRiskAuto.Apply (MmRiskFields.TakeLevel (i), s);
						}
					}
					break;
				case MmExit.Trail:
					s.UseTrailingStop = true;
					// In Stop-derived mode only the non-positive multiple is replaced, so a kept
					// positive value survives, e.g. activation 3 with trail 0 becomes 3 and 1.
					if (s.TrailingStopFromStop)
					{
						// Nothing kept: the Auto Stop-derived way.
						if (s.TrailingStopActivationMultiple <= 0) s.TrailingStopActivationMultiple = 2;
						if (s.TrailingStopTrailMultiple <= 0) s.TrailingStopTrailMultiple = 1;
					}
					else if (s.TrailingStopPriceIncreaseActivationPercent <= 0
						|| s.TrailingStopInitialPercent <= 0)
					{
						// Nothing kept here either: switch to the Auto Stop-derived way.
						s.TrailingStopFromStop = true;
						s.TrailingStopActivationMultiple = 2;
						s.TrailingStopTrailMultiple = 1;
						sources.SetAuto (MmLevel.TrailArm);
						sources.SetAuto (MmLevel.TrailDistance);
					}
					// Runs after any mode switch so Auto levels are computed for the mode now in
					// force.
					if (sources.IsAuto (MmLevel.TrailArm)) MmRiskAuto.Apply (MmLevel.TrailArm, s);
					if (sources.IsAuto (MmLevel.TrailDistance)) MmRiskAuto.Apply (MmLevel.TrailDistance, s);
					break;
				case MmExit.ReEntry:
					// Auto ignores the kept value. The int cast truncates, so a kept 45.9 becomes
					// 45 minutes.
					s.ReEntryAboveExitPricePercent = sources.IsAuto (MmLevel.ReEntry)
						? 0.75m : (kept.Number ("ReEntryAboveExitPricePercent") ?? 0.75m);
					break;
				case MmExit.TimeDecay:
					s.TimeDecayExitAfterMinutes = sources.IsAuto (MmLevel.TimeDecay)
						? 30 : (int) (kept.Number ("TimeDecayExitAfterMinutes") ?? 30);
					break;
				case MmExit.Wave:
					s.UseTradeWave = true;
					// The wave must open and close the trade.
					// Give it Normal's rules when it lacks either one.
					if (! TradeWavePlan.HasEntryRule (s) || ! TradeWavePlan.HasExitRule (s))
						TradeWavePlan.Apply (TradeWaveStyle.Normal, s);
					break;
			}
		}

		// AllOn: Take, Trail, ReEntry and TimeDecay all turned on, or all
		// turned off. Stop is the one exit that cannot be off. The Wave is
		// turned off either way.
		public static void Preset (bool allOn, MoneyMachineSettingsClass s, MmKeptValues kept, MmFieldSourceMap sources)
		{
			// Stop is forced on first so no preset ever leaves the strategy without a stop.
			if (! IsOn (MmExit.Stop, s))
				TurnOn (MmExit.Stop, s, kept, sources);

			foreach (MmExit exit in new[] {
				MmExit.Take, MmExit.Trail, MmExit.ReEntry, MmExit.TimeDecay })
			{
				bool on = IsOn (exit, s);
				if (allOn && ! on)
					TurnOn (exit, s, kept, sources);
				else if (! allOn && on)
					TurnOff (exit, s, kept);
			}

			// Wave is only switched off, so later presets never turn it back on.
			if (IsOn (MmExit.Wave, s))
				TurnOff (MmExit.Wave, s, kept);
		}
	}
}
