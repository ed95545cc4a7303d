using System.Collections.Generic;
using EvvoTia.MoneyMachine;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TIGmo Full Auto's start: the lineup's lead plan and its armed strategies, fitted to the
    /// account, the size, the entry lane and the hours, then launched like any Money Machine run.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// The plan TIGmo drives an account with: the lane's lineup (its lead strategy, with the
        /// others armed beside it), at the account's style (paper or live), with the size per
        /// trade, the lane's entry orders, extended-hours pricing when asked, and whether open
        /// positions are taken over. The lineup becomes the one TIGmo is driving.
        /// </summary>
        private MoneyMachineSettingsClass TimoMomentumPlanFor(AccountRowViewModel account, int sizeDollars, bool adopt, MmEntryMode mode,
            bool extended, out List<MoneyMachineSettingsClass> armed, out TimoLineup started)
        {
            string code = account.Model.Broker.InternalCode();
            TimoStyle style = TimoFullAuto.StyleFor(MoneyMachineLossLimits.IsLive(code));
            started = TimoLineupStore.For(mode);
            MoneyMachineSettingsClass lead = started.LeadPlan(style);
            armed = started.ArmPlans(style);
            var all = new List<MoneyMachineSettingsClass> { lead };
            all.AddRange(armed);
            foreach (MoneyMachineSettingsClass plan in all)
            {
                plan.UserAccountId = account.UserAccountId;
                plan.BrokerInternalCode = code;
                // Zero or less keeps the lineup's own size.
                if (sizeDollars > 0)
                    plan.PositionSize = sizeDollars;
                TimoFullAuto.ApplyEntryMode(plan, mode);
                if (extended)
                    TimoFullAuto.ApplyExtendedHours(plan);
                plan.AutoAddManualPositions = adopt;
            }
            TimoLineupStore.Driving = started;
            return lead;
        }

        /// <summary>
        /// Starts TIGmo Full Auto in an account and always answers with a sentence. A missing
        /// account answers "I can't see" (live) or "I need a SIM account" (paper), which the caller
        /// retries while the broker connects; TimoStartedIn is set once an account is chosen.
        /// </summary>
        internal string TimoFullAutoStart(string accountName, int sizeDollars, bool adopt, MmEntryMode mode, bool extended, bool live)
        {
            TimoStartedIn = null;
            AccountRowViewModel account = live ? TimoLiveAccount(accountName) : TimoSimAccount(accountName, true);
            if (account == null)
            {
                return live
                    ? "I can't see " + TimoAccountLabel(accountName) + " - is it connected?"
                    : "I need a SIM account to drive in, and SIM hasn't connected yet. Give it a few seconds and press Auto Trade again.";
            }
            string code = account.Model.Broker.InternalCode();
            if (TimoAlreadyDriving(account.UserAccountId, code))
                return "I'm already driving " + TimoAccountLabel(account.Name) + ".";
            MoneyMachineSettingsClass seed = TimoMomentumPlanFor(account, sizeDollars, adopt, mode, extended,
                out List<MoneyMachineSettingsClass> armed, out TimoLineup started);
            seed.TimoLiveStart = live;
            if (live)
            {
                string refusal = LiveStartGuard.Refuse(seed, account.Model);
                if (refusal != null)
                    return "I didn't start: " + refusal + ".";
            }
            TimoStartedIn = account.Name;
            string launched = LaunchMoneyMachine(seed, account, armed);
            if ("started" == launched || "pendingstart" == launched || "armed" == launched)
            {
                return "I'm driving " + TimoAccountLabel(account.Name) + " (" + TimoAccountSwitch.Tag(live) + "), $"
                    + seed.PositionSize.ToString("N0") + " a trade, with " + started.Names() + ".";
            }
            return "I didn't start: " + Explain(launched);
        }
    }
}
