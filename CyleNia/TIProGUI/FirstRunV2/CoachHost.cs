using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>What the coach tour can do in the main program. A null step is skipped.</summary>
    public class CoachHost
    {
        public Form Owner { get; set; }
        public Func<Form> OpenTopList { get; set; }
        public Func<Rectangle?, Form> OpenAlerts { get; set; }
        /// <summary>Opens a chart of a symbol beside a window.</summary>
        public Func<string, Form, Form> OpenChart { get; set; }
        public Func<Rectangle?, Form> OpenAssistant { get; set; }
        public Func<Rectangle?> AssistantButtonBounds { get; set; }
        /// <summary>New windows float rather than dock.</summary>
        public bool WindowsFloat { get; set; }
        public Action Replay { get; set; }
        public Action OpenChannelBar { get; set; }
        public Func<Rectangle?> ChannelBarBounds { get; set; }
        public Func<bool> OpenAlertMenu { get; set; }
        public Action CloseAlertMenu { get; set; }
        public Func<Rectangle?> AlertMenuRowBounds { get; set; }
        public Func<bool> OpenChannelMenu { get; set; }
        public Action CloseChannelMenu { get; set; }
        public Func<Rectangle?> ChannelMenuRowBounds { get; set; }
        /// <summary>Called when the person ends the tour before its last step.</summary>
        public Action EndedEarly { get; set; }
    }
}
