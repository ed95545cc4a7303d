using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.MultiStrategyV2
{
    /// <summary>
    /// The strategies a new multi-strategy window starts with, from the configured text: alert
    /// config strings, one a line.
    /// </summary>
    public static class MsStarter
    {
        public static IList<MsCandidate> From(string text)
        {
            return (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim()).Where(line => line != "" && line != "***")
                .Select(config => new MsCandidate(GuiEnvironment.GetWindowName(config), config)).ToList();
        }
    }
}
