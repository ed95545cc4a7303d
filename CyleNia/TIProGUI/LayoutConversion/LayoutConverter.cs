using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CyleNia.TIProGUI.LayoutConversion
{
    /// <summary>
    /// Turns the classic windows of a layout into their v2 kinds (LayoutManager.Restore with
    /// asV2): a WINDOW node of a classic kind that has a v2 kind whose restore rule is registered
    /// gets the v2 FORM_TYPE, and keeps the rest (place, size, config, strategies, symbol), which
    /// the v2 window reads the same way. The layout given is left as it was; the converted copy
    /// is returned with a report of what changed and what stayed classic.
    /// </summary>
    public static class LayoutConverter
    {
        /// <summary>
        /// The classic kinds that have a v2 kind, with that kind.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> V2Kinds = new Dictionary<string, string>
        {
            { "ALERT_WINDOW", "ALERT_WINDOW_V2" },
            { "TOP_LIST_WINDOW", "TOP_LIST_WINDOW_V2" },
            { "MULTI_STRATEGY_WINDOW", "MULTI_STRATEGY_V2" },
            { "CHART_WINDOW", "CHART_WINDOW_V2" },
            { "MARKET_EXPLORER", "MARKET_EXPLORER_V2" },
            { "CHANNEL_BAR", "CHANNEL_BAR_V2" },
            { "WELCOME_SCREEN", "WELCOME_WINDOW_V2" },
            { "COMPARE_COUNT", "COMPARE_COUNT_V2" }
        };

        /// <summary>
        /// Kinds that are the program's frames rather than windows of a kind, never reported.
        /// </summary>
        private static readonly HashSet<string> _frames = new HashSet<string> { "MAIN_FORM", MainDockForm.FORM_TYPE };

        /// <summary>
        /// A copy of the layout (its root element) with the classic windows that have a v2 kind
        /// turned into it; hasRule tells whether a kind can be restored.
        /// </summary>
        public static XmlNode ToV2(XmlNode layout, Func<string, bool> hasRule, out LayoutConversionReport report)
        {
            report = new LayoutConversionReport();
            XmlNode root = layout is XmlDocument ? ((XmlDocument)layout).DocumentElement : layout;
            if (root == null)
            {
                return layout;
            }
            XmlNode copy = root.CloneNode(true);
            foreach (XmlElement window in copy.ChildNodes.OfType<XmlElement>().Where(node => node.Name == "WINDOW"))
            {
                string kind = window.GetAttribute("FORM_TYPE");
                string v2Kind;
                if (V2Kinds.TryGetValue(kind, out v2Kind) && hasRule(v2Kind))
                {
                    window.SetAttribute("FORM_TYPE", v2Kind);
                    report.Converted.Add(kind + " -> " + v2Kind);
                }
                else if (kind != "" && !kind.EndsWith("_V2", StringComparison.Ordinal) && !_frames.Contains(kind) && !report.Kept.Contains(kind))
                {
                    report.Kept.Add(kind);
                }
            }
            return copy;
        }
    }
}
