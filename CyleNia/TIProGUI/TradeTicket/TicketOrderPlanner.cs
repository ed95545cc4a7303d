using System.Globalization;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The words and checks around a ticket's order.
    /// </summary>
    public static class TicketOrderPlanner
    {
        /// <summary>Why the request may not be sent; null when it may.</summary>
        public static string Problem(TicketOrderRequest request)
        {
            if (request == null)
                return "Nothing to send";
            if (string.IsNullOrWhiteSpace(request.Symbol))
                return "Enter a symbol";
            if (string.IsNullOrEmpty(request.AccountKey))
                return "Select an account";
            if (request.Shares <= 0)
                return "Enter the number of shares";
            if (request.Kind == TicketOrderKind.Limit && !(request.LimitPrice > 0))
                return "Enter a limit price";
            return null;
        }

        /// <summary>The confirmation of a sent order: "Sent: buy 100 AAPL at $12.34 limit, DAY, on Main".</summary>
        public static string SentText(TicketOrderRequest request, string accountName)
        {
            string price = request.Kind == TicketOrderKind.Limit && request.LimitPrice.HasValue
                ? "at $" + request.LimitPrice.Value.ToString("0.00##", CultureInfo.InvariantCulture) + " limit"
                : "at market";
            return "Sent: " + (request.Buy ? "buy " : "sell ") + request.Shares.ToString("0.####", CultureInfo.InvariantCulture) +
                " " + (request.Symbol ?? "").Trim().ToUpperInvariant() + " " + price +
                (string.IsNullOrEmpty(request.TimeInForce) ? "" : ", " + request.TimeInForce) +
                (request.PrePost && request.Kind == TicketOrderKind.Limit ? ", pre/post market" : "") +
                (string.IsNullOrEmpty(accountName) ? "" : ", on " + accountName);
        }
    }
}
