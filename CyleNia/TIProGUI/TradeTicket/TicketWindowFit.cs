using System;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// Turns the ticket's device-independent sizes into the pixels of the WinForms window that holds it.
    /// </summary>
    public static class TicketWindowFit
    {
        /// <summary>The pixels of a width in device-independent units at the window's scale (1 at 96 dpi).</summary>
        public static int Pixels(double dips, double dipScale)
        {
            if (double.IsNaN(dipScale) || double.IsInfinity(dipScale) || dipScale <= 0)
                dipScale = 1;
            return (int)Math.Round(dips * dipScale, MidpointRounding.AwayFromZero);
        }
    }
}
