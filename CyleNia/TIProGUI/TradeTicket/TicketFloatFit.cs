using System;
using System.Windows;
using System.Windows.Controls;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// Holds the ticket in its floating window and tells the window how tall the ticket wants to be:
    /// the child's height measured with no limit, raised in WantedHeightChanged whenever it changes,
    /// so the window can fit itself to the ticket.
    /// </summary>
    public class TicketFloatFit : Decorator
    {
        private double _wantedHeight;

        /// <summary>The height the child wants, in device-independent units.</summary>
        public double WantedHeight
        {
            get { return _wantedHeight; }
        }

        /// <summary>The wanted height changed; the new height is given.</summary>
        public event Action<double> WantedHeightChanged;

        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = Child;
            if (child != null)
            {
                child.Measure(new Size(constraint.Width, double.PositiveInfinity));
                double wanted = Math.Ceiling(child.DesiredSize.Height);
                if (Math.Abs(wanted - _wantedHeight) >= 1)
                {
                    _wantedHeight = wanted;
                    WantedHeightChanged?.Invoke(wanted);
                }
            }
            return base.MeasureOverride(constraint);
        }
    }
}
