using System.Collections.Generic;

namespace CyleNia.TIProGUI.LayoutConversion
{
    /// <summary>What converting a layout's classic windows to v2 windows did.</summary>
    public class LayoutConversionReport
    {
        /// <summary>The windows converted, as "classic name -> v2 name".</summary>
        public List<string> Converted { get; } = new List<string>();

        /// <summary>The classic windows kept as they were (no v2 window of their kind).</summary>
        public List<string> Kept { get; } = new List<string>();

        public bool ChangedAnything
        {
            get { return Converted.Count > 0; }
        }
    }
}
