using System.Windows.Forms;
using CyleNia.TIProData;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// One armable window of the desk - what the list offers.
    /// </summary>
    internal sealed class ArmableWindow
    {
        public Form Window;
        public string Title;
        public string Config;
        /// <summary>
        /// Kind decides whether the window is an alerts window.
        /// </summary>
        public SourceKind Kind;
        /// <summary>The window's alerts client, or null when none is found.</summary>
        public StreamingAlerts Stream;
        /// <summary>The name of the sort method the alerts client uses.</summary>
        public string SortWireName;
        /// <summary>True for an alerts window.</summary>
        public bool Alerts { get { return Kind == SourceKind.Alerts; } }
    }
}
