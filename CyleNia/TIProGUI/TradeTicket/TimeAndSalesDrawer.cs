using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The time-and-sales tape beside a trade ticket: the ticket's trades as they print, newest on
    /// top, in a drawer the user opens and closes. Built in code in its plainest form.
    /// </summary>
    public class TimeAndSalesDrawer : Border
    {
        /// <summary>The width of the open tape.</summary>
        public const double OpenWidth = 220;

        /// <summary>The width of the closed drawer's handle.</summary>
        public const double HandleWidth = 22;

        /// <summary>The most prints kept.</summary>
        public const int MaxPrints = 200;

        private readonly TradeTicketView _ticket;
        private readonly ListBox _prints = new ListBox();
        private readonly Button _toggle = new Button { Width = HandleWidth, ToolTip = "Time and sales" };
        private bool _open;
        private DateTime? _lastTradeTime;

        public TimeAndSalesDrawer(TradeTicketView ticket, bool open)
        {
            _ticket = ticket;
            _toggle.Click += (s, e) => SetOpen(!_open, true);
            var dock = new DockPanel();
            DockPanel.SetDock(_toggle, Dock.Left);
            dock.Children.Add(_toggle);
            dock.Children.Add(_prints);
            Child = dock;
            if (_ticket != null)
                _ticket.QuoteReceived += Ticket_QuoteReceived;
            SetOpen(open, false);
        }

        /// <summary>The drawer opened (true) or closed (false) by the user.</summary>
        public event Action<bool> OpenChanged;

        public bool IsOpen
        {
            get { return _open; }
        }

        /// <summary>The width the drawer adds beside the ticket: the tape when open, the handle when closed.</summary>
        public double ExtraWidth
        {
            get { return _open ? OpenWidth : HandleWidth; }
        }

        private void SetOpen(bool open, bool byUser)
        {
            _open = open;
            _prints.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            Width = ExtraWidth;
            _toggle.Content = open ? "›" : "‹";
            if (byUser)
                OpenChanged?.Invoke(open);
        }

        private void Ticket_QuoteReceived(TicketQuote quote)
        {
            // A print is a new trade: a trade time not seen before.
            if (quote == null || quote.TradeSize <= 0 || quote.Last <= 0 || quote.TradeTime == null || quote.TradeTime == _lastTradeTime)
                return;
            _lastTradeTime = quote.TradeTime;
            _prints.Items.Insert(0, quote.TradeTime.Value.ToString("HH:mm:ss", CultureInfo.CurrentCulture) + "  " +
                quote.Last.ToString("0.00##", CultureInfo.CurrentCulture) + "  " + quote.TradeSize.ToString("N0", CultureInfo.CurrentCulture));
            while (_prints.Items.Count > MaxPrints)
                _prints.Items.RemoveAt(_prints.Items.Count - 1);
        }
    }
}
