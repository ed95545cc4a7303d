using System.Collections.Generic;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// What applying the Options window's changes did: the groups of settings that could not
    /// be applied (with why), and whether the connection was reset.
    /// </summary>
    public class ApplyReport
    {
        public List<string> Problems { get; } = new List<string>();

        public bool Reconnected { get; set; }

        /// <summary>True when every group was applied.</summary>
        public bool AllApplied
        {
            get { return Problems.Count == 0; }
        }
    }
}
