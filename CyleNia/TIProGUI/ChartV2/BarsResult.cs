using System.Collections.Generic;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The answer to a BarsRequest: the bars oldest first, or Failed with the reason.
    /// </summary>
    public class BarsResult
    {
        public bool Failed { get; set; }
        public string Error { get; set; }
        public List<ChartBar> Bars { get; set; } = new List<ChartBar>();
    }
}
