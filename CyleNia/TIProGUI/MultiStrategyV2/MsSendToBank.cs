using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.MultiStrategyV2
{
    /// <summary>
    /// Where strategies sent to "the bank" go: a new multi-strategy window, which the main window
    /// opens (it sets OpenNewWindow).
    /// </summary>
    public static class MsSendToBank
    {
        public static Func<IList<MsCandidate>, MultiStrategyWindowV2> OpenNewWindow { get; set; }
    }
}
