using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// What the trade ticket trades through: the accounts, quotes, positions and working orders,
    /// sending and cancelling. The robot supplies it (TradingBackend.Current).
    /// </summary>
    public interface ITradingBackend
    {
        /// <summary>The accounts the ticket may send to.</summary>
        IReadOnlyList<TicketAccount> Accounts { get; }

        /// <summary>The account a new ticket starts on; null when none.</summary>
        string DefaultAccountKey { get; }

        /// <summary>Accounts, positions or orders changed.</summary>
        event Action Changed;

        /// <summary>Streams the quotes of a symbol until the returned handle is disposed.</summary>
        IDisposable SubscribeQuote(string symbol, Action<TicketQuote> onQuote);

        /// <summary>The open position of the symbol in the account (any account when null); null when flat.</summary>
        TicketPosition GetPosition(string symbol, string accountKey);

        /// <summary>The symbol's working orders in the account (every account when null).</summary>
        IReadOnlyList<TicketWorkingOrder> WorkingOrders(string symbol, string accountKey);

        TicketSendResult Send(TicketOrderRequest request);

        void Cancel(IEnumerable<string> orderIds);
    }
}
