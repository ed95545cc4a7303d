using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The chart settings that the server's global settings hold for every user (the CHARTS
    /// node, one child a setting with its VALUE). Initialize reads them again, after the global
    /// settings arrive.
    /// </summary>
    public static class ChartGlobalSettings
    {
        /// <summary>
        /// The settings of the charts.
        /// </summary>
        public class ChartSettings
        {
            /// <summary>
            /// The least time between two full refreshes of a chart's profit and loss, in
            /// milliseconds; 0 for no limit.
            /// </summary>
            public int CHART_PNL_REFRESH_THROTTLE_MS { get; set; }
        }

        /// <summary>
        /// The settings of the charts, as last read.
        /// </summary>
        public static ChartSettings Charts { get; private set; } = new ChartSettings();

        /// <summary>
        /// Reads the settings from the global settings (GuiEnvironment.GlobalSettings).
        /// </summary>
        public static void Initialize()
        {
            var charts = XmlHelper.Node(GuiEnvironment.GlobalSettings, "CHARTS");
            Charts = new ChartSettings
            {
                CHART_PNL_REFRESH_THROTTLE_MS = XmlHelper.Property(XmlHelper.Node(charts, "CHART_PNL_REFRESH_THROTTLE_MS"), "VALUE", 0),
            };
        }
    }
}
