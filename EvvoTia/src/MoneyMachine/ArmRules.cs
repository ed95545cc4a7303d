using System.Collections.Generic;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The rules for arming more strategies on a running session: which strategies trade from a
    /// top list, which sessions take added arms, which side a strategy trades, and why an arm is
    /// refused.
    /// </summary>
    public static class ArmRules
    {
        /// <summary>
        /// True when a strategy trades from a top list: it enters from neither alerts, price
        /// alerts nor a race.
        /// </summary>
        public static bool IsTopList(MoneyMachineSettingsClass s)
        {
            return s != null && !s.UseAlertsForEntry && !s.UsePriceAlertsForEntry && !s.UseRaceForEntry;
        }

        /// <summary>
        /// True when a session can take added arms: one that follows a race or price alerts
        /// cannot.
        /// </summary>
        public static bool TakesArms(MoneyMachineSettingsClass session)
        {
            return session != null && !session.UseRaceForEntry && !session.UsePriceAlertsForEntry;
        }

        /// <summary>
        /// True when the strategy trades short: "Short" does, "Long" does not, and "Strategy"
        /// takes the side from its config (a config holding the short sort trades short).
        /// </summary>
        public static bool ShortFor(MoneyMachineSettingsClass strategy, string shortConfig)
        {
            if (strategy == null)
            {
                return false;
            }
            if (strategy.TradeDirection == "Short")
            {
                return true;
            }
            if (strategy.TradeDirection == "Strategy")
            {
                return (strategy.Config ?? "").Contains(shortConfig);
            }
            return false;
        }

        /// <summary>
        /// Why the strategy cannot be armed on the session, or null when it can.
        /// </summary>
        public static string Refusal(MoneyMachineSettingsClass strategy, MoneyMachineSettingsClass session,
            bool sessionShort, string shortConfig)
        {
            if (strategy == null)
            {
                return "there is no strategy to arm";
            }
            if (session != null && strategy.UserAccountId != session.UserAccountId)
            {
                return "it trades another account";
            }
            if (strategy.UseRaceForEntry || strategy.UsePriceAlertsForEntry)
            {
                return "a race or price-alert strategy runs on its own session";
            }
            if (string.IsNullOrWhiteSpace(strategy.Config))
            {
                return "it has no alert or top list to follow";
            }
            if (ShortFor(strategy, shortConfig) != sessionShort)
            {
                return "it trades " + (sessionShort ? "long" : "short") + " and this session trades " + (sessionShort ? "short" : "long");
            }
            return null;
        }

        /// <summary>
        /// Whether arming another saved profile on the session ("Arm another…") is put away by
        /// default, as the trade-wave panel is (<see cref="TradeWavePlan.PanelPutAway"/>).
        /// </summary>
        public static readonly bool ArmAnotherPutAway = true;

        /// <summary>
        /// The saved armed strategies that ride along when a session starts, using
        /// <see cref="ArmAnotherPutAway"/>.
        /// </summary>
        public static List<MoneyMachineSettingsClass> SavedArmsThatStart(List<MoneyMachineSettingsClass> saved)
        {
            return SavedArmsThatStart(ArmAnotherPutAway, saved);
        }

        /// <summary>
        /// While arming another is put away the saved arms can be neither seen nor removed, so
        /// none of them starts; otherwise all of them do.
        /// </summary>
        public static List<MoneyMachineSettingsClass> SavedArmsThatStart(bool putAway, List<MoneyMachineSettingsClass> saved)
        {
            if (putAway || saved == null) return new List<MoneyMachineSettingsClass>();
            return saved;
        }

        /// <summary>
        /// Whether the "Also armed" row shows, using <see cref="ArmAnotherPutAway"/>.
        /// </summary>
        public static bool AlsoArmedRowShows(int liveArms, int savedArms)
        {
            return AlsoArmedRowShows(ArmAnotherPutAway, liveArms, savedArms);
        }

        /// <summary>
        /// The row shows when arming another is not put away, or when something is armed (live
        /// arms from a window's strip, or saved ones) so that what trades is always visible.
        /// </summary>
        public static bool AlsoArmedRowShows(bool putAway, int liveArms, int savedArms)
        {
            return !putAway || liveArms > 0 || savedArms > 0;
        }
    }
}
