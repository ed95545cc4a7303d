using System;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>What the first-run steps can do in the main program. A null action is not offered.</summary>
    public class FirstRunHost
    {
        public Form Owner { get; set; }
        public IConnectionMaster Connection { get; set; }
        public string DataDirectory { get; set; }
        public Action OpenHollySignals { get; set; }
        /// <summary>Shows the way to Holly on the toolbar; false when it cannot.</summary>
        public Func<bool> ShowTheWayToHolly { get; set; }
        public Action OpenAssistant { get; set; }
        public Action OpenIdeaSurfing { get; set; }
        public Action OpenChannelBar { get; set; }
        /// <summary>Called when the first-run steps have ended.</summary>
        public Action StepsEnded { get; set; }
        /// <summary>Starts the coach tour; null when the coach is off.</summary>
        public Action StartCoach { get; set; }
    }
}
