using System.Collections.Generic;
using System.Windows.Forms;
using EvvoTia;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI.PerformanceMonitorV2;
using StrategyTradesForm = AIStrategyWindow.StrategyTradesForm;
using AIStrategyForm = AIStrategyWindow.AIStrategyForm;

namespace TelnoVex {
    /// <summary>
    /// Classifies the auto-trade <see cref="Robot"/> form, the Brokerage Plus v2 window and the AI
    /// window's trade/strategy forms for the performance census. Registered by <see cref="MonitorInit"/>.
    /// </summary>
    internal static class ExtraWindows {
        /// <summary>
        /// The census entries a form contributes, or null for a form this extension doesn't handle.
        /// </summary>
        public static IReadOnlyList<WindowCensusEntry> Classify(Form form) {
            // Robot forms and the AI window's forms report their own grids, while a Brokerage Plus
            // v2 window is counted only as an AutoTrade window.
            if (form is Robot) {
                return PerformanceCensus.GridsOf(WindowKind.AutoTrade, form);
            } else if (form is BrokeragePlusV2Window) {
                return PerformanceCensus.Windows(WindowKind.AutoTrade);
            } else if (form is StrategyTradesForm || form is AIStrategyForm) {
                return PerformanceCensus.GridsOf(WindowKind.AIWindow, form);
            } else {
                // Null means this classifier does not handle the form, unlike an empty list of
                // entries.
                return null;
            }
        }
    }
}
