using System;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The two polls of a paper account reset: first for the deleted account to leave the list,
    /// then, after it is added back with its opening balance, for it to return.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>How long each step of a reset may take before it is given up.</summary>
        private static readonly TimeSpan ResetStepLimit = TimeSpan.FromSeconds(20);

        private void AccountGoneTick(object sender, EventArgs e)
        {
            if (!_resetting.HasValue)
            {
                _resetTimer?.Stop();
                return;
            }
            int id = _resetting.Value;
            bool gone = !Accounts.Any(a => a != null && a.UserAccountId == id);
            if (!gone)
            {
                if (DateTime.UtcNow - _resetSince > ResetStepLimit)
                    EndReset(false, "The server has not deleted it yet. Nothing was changed - try again in a moment.");
                return;
            }
            _resetTimer?.Stop();
            var broker = _robot?.SimulatedTradingConnected == true ? _robot.GetSimulatedTrading : null;
            if (broker == null)
            {
                EndReset(false, "Simulated trading disconnected after the account was deleted. Add it again with Add account.");
                return;
            }
            _robot.Note("[Accounts] " + _resetName + " is gone - adding it back with " + _resetValue.ToString("N0") + ".");
            broker.AddAccount(_resetName, _resetValue);
            WaitForAccountToReturn();
        }

        private void AccountBackTick(string name, int value, DateTime since)
        {
            bool back = Accounts.Any(a => a != null && a.Name == name);
            if (!back)
            {
                if (DateTime.UtcNow - since > ResetStepLimit)
                    EndReset(false, "It was deleted but has not come back. Add it again with Add account.");
                return;
            }
            AccountResets.Record(new Action<string>(_robot.Note), AccountResetKind.Reset, name, value, DateTime.UtcNow);
            EvvoTia.MoneyMachine.TimoPlayLog.ForgetAccount(name);
            EndReset(true, null);
        }

        /// <summary>Ends the reset; a failed one says why on a card.</summary>
        private void EndReset(bool done, string why)
        {
            _resetTimer?.Stop();
            _resetTimer = null;
            string name = _resetName;
            _resetting = null;
            ResetNotice = null;
            if (done)
                _robot?.Note("[Accounts] " + name + " was reset.");
            else
                TellAboutAccount(AccountCardSign.Warning, AccountWords.NotResetHead(name), why);
        }
    }
}
