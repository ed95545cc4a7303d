using System.Collections.Generic;
using CyleNia.TIProGUI.LimitAlerts;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The price alerts kept on the server: the manager that the main window starts once logged in,
    /// and the alerts it last heard of.
    /// </summary>
    public static partial class GuiEnvironment
    {
        /// <summary>The price alerts' manager; null until the main window starts listening.</summary>
        public static LimitAlertsManager LimitAlertsMessageManager { get; set; }

        /// <summary>The user's price alerts as last heard from the server; empty before any manager.</summary>
        public static List<LimitAlert> LimitAlerts
        {
            get { return LimitAlertsMessageManager?.Alerts ?? new List<LimitAlert>(); }
        }
    }
}
