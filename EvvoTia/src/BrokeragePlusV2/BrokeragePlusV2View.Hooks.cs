using System.Windows;
using CyleNia.MiscSupport;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What the rest of the program asks of the view: the panes that open in windows of their
    /// own, the ticket's state for the trade ticket, TIGmo's market phase, and the engine's
    /// strategy store and the Money Machine register the pieces work with.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>The pane kinds that can open on their own (the Tools "Brokerage Panel" items).</summary>
        internal static readonly string[] StandalonePanels =
            { "Positions", "Orders", "FocusChart", "EquityCurve", "MoneyMachine", "Journal" };

        /// <summary>True while the ticket is on screen in any form.</summary>
        internal bool TicketShowing { get { return _ticketMode != TicketMode.Hidden; } }

        /// <summary>The ticket's edge tab in screen pixels; empty while it is not shown.</summary>
        internal System.Drawing.Rectangle TicketTabBounds()
        {
            if (ticketEdgeTab == null || !ticketEdgeTab.IsVisible || PresentationSource.FromVisual(ticketEdgeTab) == null)
                return System.Drawing.Rectangle.Empty;
            Point a = ticketEdgeTab.PointToScreen(new Point(0, 0));
            Point b = ticketEdgeTab.PointToScreen(new Point(ticketEdgeTab.ActualWidth, ticketEdgeTab.ActualHeight));
            return System.Drawing.Rectangle.FromLTRB((int)a.X, (int)a.Y, (int)b.X, (int)b.Y);
        }

        /// <summary>The market's phase now, on the market's (server) clock.</summary>
        internal static TimoMarket.Phase TimoPhaseNow()
        {
            return TimoMarket.Of(ServerFormats.Now, false);
        }

        /// <summary>The engine's alert strategies.</summary>
        private StrategyStore Store { get { return _robot?.Strategies; } }

        /// <summary>The Money Machine sessions.</summary>
        private static MoneyMachineEngineClass Register { get { return MoneyMachineEngineClass.Existing; } }
    }
}
