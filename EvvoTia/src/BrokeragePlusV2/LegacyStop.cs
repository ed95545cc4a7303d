/*
 * Carries old price-drop stop settings over to the forced-stop fields: Normalize migrates one
 * settings object, and NormalizeAll applies it to a sequence and ignores the results.
 */
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
    public static class LegacyStop
    {
        public static bool Normalize(MoneyMachineSettingsClass settings)
        {
            if (settings == null)
                return false;
            // A nonzero forced percent wins, and a zero legacy percent leaves nothing to copy; the
            // result is true only after copying.
            if (0m != settings.ForcedPriceDropBufferPercent)
                return false;
            if (0m == settings.PriceDropBufferPercent)
                return false;
            settings.ForcedPriceDropBufferPercent = settings.PriceDropBufferPercent;
            settings.ForcedPriceDropMinimumDollars = settings.PriceDropMinimumDollars;
            return true;
        }

        public static void NormalizeAll(IEnumerable<MoneyMachineSettingsClass> all)
        {
            if (all == null)
                return;
            foreach (MoneyMachineSettingsClass settings in all)
                Normalize(settings);
        }
    }
}
