using System;
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Forgetting a live broker sign-in (TI Pro's IUnregistersUser). Unregistering deletes
    /// the remembered sign-in from this computer, so the next connect asks for it again.
    /// When connected, the broker is disconnected first - live positions and orders stay at
    /// the broker; the client simply stops being connected to TI Pro.
    /// </summary>
    public static class BrokerSignOut
    {
        /// <summary>The menu line.</summary>
        public const string MenuText = "Unregister User...";

        /// <summary>True when this broker has an account to sign out of. Simulated brokers have none.</summary>
        public static bool Offered(IBroker broker)
        {
            if (!(broker is IUnregistersUser)) return false;
            string code = null;
            // A broker that throws while giving its code is still judged by SimAlwaysOn.IsSim with
            // a null code.
            try { code = broker.InternalCode(); }
            catch (Exception) { }
            return !SimAlwaysOn.IsSim(code);
        }

        /// <summary>The tooltip for the menu item - what the next Connect will do, which is what the operator is choosing this for.</summary>
        public static string MenuTip(string name)
        {
            return "Forget the " + name + " sign-in on this computer. The next Connect opens " + name + "'s sign-in page, for the same user or a different one.";
        }

        /// <summary>
        /// The confirmation, written for what the click actually does - which depends on
        /// whether the broker is connected at the moment it is clicked, and on how much it
        /// is holding.
        /// </summary>
        public static string Question(string name, bool connected, int positions, int openOrders, int moneyMachineSessions)
        {
            List<string> said = new List<string>();
            said.Add("TI Pro will forget the " + name + " sign-in on this computer. The next Connect opens " + name + "'s sign-in page, where you can sign in as the same user or a different one.");
            if (connected)
            {
                string held = Held(positions, openOrders);
                // The verb agrees with the total: one position and no orders reads "is", anything
                // more reads "are".
                said.Add(name + " is connected now and will be disconnected first. Nothing is canceled or closed"
                    + (held == null ? "" : ": its " + held + (1 == positions + openOrders ? " is" : " are") + " left untouched")
                    + ", but nothing is sent to " + name + " until you sign in again, so an order TI Pro holds itself, such as a local stop, cannot act.");
                if (moneyMachineSessions > 0)
                    said.Add(Count(moneyMachineSessions, "Money Machine session") + " running on " + name + (1 == moneyMachineSessions ? " has" : " have") + " no broker until then.");
            }
            said.Add("Unregister " + name + "?");
            return string.Join("\n\n", said);
        }

        /// <summary>Why the menu item is to be disabled, or null when it is allowed - it is not while the broker is connecting.</summary>
        public static string Refusal(string name, bool connecting)
        {
            // Null means the item is enabled; only a connect in progress blocks it.
            if (!connecting) return null;
            return name + " is connecting now. Unregister it when the connect has finished.";
        }

        /// <summary>The status line the window sets after the call, depending on whether the broker is still connected.</summary>
        public static string Done(string name, bool stillConnected)
        {
            return stillConnected
                ? "Unregistered " + name + ", but it did not disconnect: the sign-in it is using now works until it ends, and the next Connect opens " + name + "'s sign-in page."
                : "Unregistered " + name + ": the next Connect opens " + name + "'s sign-in page.";
        }

        /// <summary>
        /// Unregisters the user, putting the broker down first when it is connected.
        /// </summary>
        /// <returns>Whether the broker is still connected when the call returns.</returns>
        public static bool Run(IBroker broker, Action<IBroker> putDown)
        {
            IUnregistersUser unregisters = broker as IUnregistersUser;
            // A broker that cannot unregister is left untouched; the result still reports its
            // connection state.
            if (unregisters == null) return IsUp(broker);

            // Disconnect happens before the sign-in is forgotten, and only when the broker reports
            // itself connected.
            if (IsUp(broker)) putDown(broker);
            unregisters.UnregisterUser();
            // Checked again after unregistering because putDown may not have disconnected; Done
            // words the status from this result.
            return IsUp(broker);
        }

        /// <summary>
        /// Signs out at the user's request. When the engine is current the engine does it;
        /// otherwise the broker is disconnected and unregistered here.
        /// </summary>
        public static void ByUser(IBroker broker)
        {
            BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
            // The engine handles the sign-out only when it is the current robot; otherwise the
            // broker is disconnected directly here.
            if (engine != null && ReferenceEquals(RobotUtils.Current, engine))
            {
                engine.SignOutByUser(broker);
                return;
            }
            Run(broker, b => b.Disconnect());
        }

        static bool IsUp(IBroker broker)
        {
            // A broker whose status check throws counts as not connected.
            try { return broker != null && broker.IsConnected(); }
            catch (Exception) { return false; }
        }

        static string Held(int positions, int openOrders)
        {
            List<string> of = new List<string>();
            if (positions > 0) of.Add(Count(positions, "position"));
            if (openOrders > 0) of.Add(Count(openOrders, "open order"));
            // Example: 2 positions and 1 open order gives "2 positions and 1 open order"; none of
            // either gives null.
            return of.Count == 0 ? null : string.Join(" and ", of);
        }

        static string Count(int n, string thing)
        {
            return n + " " + thing + (1 == n ? "" : "s");
        }
    }
}
