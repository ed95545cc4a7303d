using System.Windows.Forms;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The gate in front of every Money Machine start on an account: live accounts only where
    /// live is allowed and this copy may send real-money orders, never without a stop, and only
    /// after a second confirmation.
    /// </summary>
    public static class LiveStartGuard
    {
        /// <summary>Null when the strategy may start on the account, else why not.</summary>
        public static string Refuse(MoneyMachineSettingsClass settings, Account account)
        {
            string code = account?.Broker?.InternalCode() ?? settings?.BrokerInternalCode;
            string refused = MoneyMachineLiveAccess.Refuse(code, MoneyMachineLiveAccess.LiveAllowed);
            if (refused != null)
            {
                return refused;
            }
            bool live = MoneyMachineLossLimits.IsLive(code);
            if (live && TestBuildGuard.RefusesLiveOrders(true))
            {
                return "this copy is a test build, which sends no real-money orders";
            }
            return settings == null ? "there are no settings to start" : MoneyMachineLossLimits.RefuseStart(settings, code);
        }

        /// <summary>
        /// The warning put in front of a start prompt when the strategy has no stop, else "".
        /// </summary>
        public static string NoStopWarning(MoneyMachineSettingsClass settings)
        {
            if (settings == null || !MoneyMachineLossLimits.HasNoStop(settings))
            {
                return "";
            }
            return "There is no stop: no Move against you (%), no Smart Stop and no Never lose more than ($) a trade."
                + " Positions are held until another exit rule takes them." + System.Environment.NewLine + System.Environment.NewLine;
        }

        /// <summary>
        /// The second confirmation. A paper account needs none; a live account is asked once
        /// more, with No as the default.
        /// </summary>
        public static bool Confirm(IWin32Window owner, MoneyMachineSettingsClass settings, Account account)
        {
            string code = account?.Broker?.InternalCode() ?? settings?.BrokerInternalCode;
            if (!MoneyMachineLossLimits.IsLive(code))
            {
                return true;
            }
            string text = "This is a LIVE account" + (account?.Name == null ? "" : " (" + account.Name + ")")
                + ": the Money Machine will trade real money on it. Start it?";
            return DialogResult.Yes == MessageBox.Show(owner, text, "Money Machine", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        }
    }
}
