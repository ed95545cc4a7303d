// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MibeVioServer
{
    /// <summary>
    /// The stand-in's brokerage: one margin account for each user, made on the user's first call.
    /// <list type="bullet">
    /// <item>An order is previewed first (checked, and given a preview id), then placed with that
    /// preview id; a placed order must be the one previewed, and a preview id serves once.</item>
    /// <item>A market order fills at once, a buy at the ask and a sell at the bid. A limit fills
    /// when that side reaches the limit, a stop when the last trade reaches the stop (then at the
    /// market), a stop-limit works as a limit once its stop is reached, and a trailing stop follows
    /// the best last trade at its offset. Open orders are worked at every market step; an
    /// IMMEDIATE_OR_CANCEL or FILL_OR_KILL order that does not fill at once is cancelled.</item>
    /// <item>Orders fill whole, without commission. A sell needs the shares held, a cover the
    /// shares short; a buy or a short needs the buying power.</item>
    /// <item>Only an open order can be cancelled, or changed: a change keeps the symbol and action,
    /// cancels the order and places the changed one under a new id.</item>
    /// </list>
    /// All state is guarded by the market's lock, so that prices and fills agree.
    /// </summary>
    public sealed class Brokerage
    {
        private static readonly string[] Actions = { "BUY", "SELL", "SELL_SHORT", "BUY_TO_COVER" };
        private static readonly string[] PriceTypes = { "MARKET", "LIMIT", "STOP", "STOP_LIMIT", "TRAILING_STOP_CNST" };
        private static readonly string[] Terms = { "GOOD_FOR_DAY", "GOOD_UNTIL_CANCEL", "IMMEDIATE_OR_CANCEL", "FILL_OR_KILL" };

        private readonly Market _market;
        private readonly Dictionary<string, BrokerAccount> _accounts = new Dictionary<string, BrokerAccount>();
        /// <summary>Preview id to the account, the order previewed and the order it would change (0 for a new order).</summary>
        private readonly Dictionary<long, Tuple<BrokerAccount, JObject, long>> _previews = new Dictionary<long, Tuple<BrokerAccount, JObject, long>>();
        private long _nextPreviewId = 1000000001;
        private long _nextOrderId = 1;
        private long _nextPositionId = 1;

        public Brokerage(Market market)
        {
            _market = market;
            _market.Stepped += WorkOrders;
        }

        public Market Market => _market;

        /// <summary>The user's account, opened on first use.</summary>
        public BrokerAccount Account(string user)
        {
            lock (_market.Lock)
            {
                if (!_accounts.TryGetValue(user, out var account))
                {
                    var number = 84000001 + _accounts.Count;
                    account = new BrokerAccount { Id = number.ToString(), Key = "K" + number.ToString("X"), User = user };
                    _accounts.Add(user, account);
                }
                return account;
            }
        }

        /// <summary>
        /// Checks an order (the Order list of a preview request) for the account and keeps it
        /// under a new preview id. Returns the preview id, or throws a refusal.
        /// </summary>
        public long Preview(BrokerAccount account, JObject detail, long changing = 0)
        {
            lock (_market.Lock)
            {
                if (changing != 0)
                    Changeable(account, changing, detail);
                Check(account, detail);
                var previewId = _nextPreviewId++;
                _previews[previewId] = Tuple.Create(account, (JObject)detail.DeepClone(), changing);
                return previewId;
            }
        }

        /// <summary>
        /// The open order that a change would replace; the change keeps its symbol and action.
        /// </summary>
        private static HeldOrder Changeable(BrokerAccount account, long orderId, JObject detail)
        {
            var order = account.Orders.FirstOrDefault(o => o.Id == orderId);
            if (order == null)
                throw new Refusal(5001, "Order " + orderId + " was not found.");
            if (!order.IsOpen)
                throw new Refusal(5003, "Order " + orderId + " is " + order.Status + " and cannot be changed.");
            var instrument = detail["Instrument"]?[0];
            if (!string.Equals((string)instrument?["Product"]?["symbol"], order.Symbol, StringComparison.OrdinalIgnoreCase) || (string)instrument?["orderAction"] != order.Action)
                throw new Refusal(5004, "A change keeps the order's symbol and action.");
            return order;
        }

        private void Check(BrokerAccount account, JObject detail)
        {
            var instrument = (detail["Instrument"] as JArray)?.FirstOrDefault() as JObject;
            var symbol = (string)instrument?["Product"]?["symbol"];
            var action = (string)instrument?["orderAction"];
            var quantity = (int?)instrument?["quantity"] ?? 0;
            var priceType = (string)detail["priceType"];
            var limit = (decimal?)detail["limitPrice"];
            var stop = (decimal?)detail["stopPrice"];
            if (string.IsNullOrWhiteSpace(symbol))
                throw new Refusal(1011, "The order names no symbol.");
            if (!Actions.Contains(action))
                throw new Refusal(1012, "The order action " + action + " is not valid.");
            if (quantity <= 0)
                throw new Refusal(1013, "The quantity must be above zero.");
            if (!PriceTypes.Contains(priceType))
                throw new Refusal(1014, "The price type " + priceType + " is not valid.");
            if (!Terms.Contains((string)detail["orderTerm"]))
                throw new Refusal(1015, "The order term " + (string)detail["orderTerm"] + " is not valid.");
            if ((priceType == "LIMIT" || priceType == "STOP_LIMIT") && !(limit > 0))
                throw new Refusal(1016, "A limit order needs a limit price.");
            if ((priceType == "STOP" || priceType == "STOP_LIMIT") && !(stop > 0))
                throw new Refusal(1017, "A stop order needs a stop price.");
            if (priceType == "TRAILING_STOP_CNST" && !((decimal?)detail["offsetValue"] > 0))
                throw new Refusal(1018, "A trailing stop needs an offset.");

            var held = account.Held(symbol.ToUpperInvariant());
            if (action == "SELL" && held < quantity)
                throw new Refusal(1019, "You do not hold " + quantity + " shares of " + symbol + " to sell.");
            if (action == "BUY_TO_COVER" && -held < quantity)
                throw new Refusal(1020, "You are not short " + quantity + " shares of " + symbol + " to cover.");
            if (action == "BUY" || action == "SELL_SHORT")
            {
                var value = quantity * (limit ?? _market.Quote(symbol).Ask);
                if (value > account.MarginBuyingPower(_market))
                    throw new Refusal(1021, "The order's value exceeds the account's buying power.");
            }
        }

        /// <summary>
        /// Places the previewed order: the preview id must be this account's, unused, and the
        /// order the one previewed. Returns the order, worked once at the present prices.
        /// </summary>
        /// <remarks>
        /// A change (changing, the id of the order changed) replaces that open order: it is
        /// cancelled and the changed order placed under a new id.
        /// </remarks>
        public HeldOrder Place(BrokerAccount account, long previewId, string clientOrderId, JObject detail, long changing = 0)
        {
            lock (_market.Lock)
            {
                if (!_previews.TryGetValue(previewId, out var preview) || preview.Item1 != account || preview.Item3 != changing)
                    throw new Refusal(1031, "The preview id " + previewId + " is not known for this account.");
                if (!Same(preview.Item2, detail))
                    throw new Refusal(1032, "The order placed is not the order previewed.");
                _previews.Remove(previewId);
                if (!string.IsNullOrEmpty(clientOrderId) && account.Orders.Any(o => o.ClientOrderId == clientOrderId))
                    throw new Refusal(1033, "An order with the client order id " + clientOrderId + " was already placed.");
                var replaced = changing != 0 ? Changeable(account, changing, detail) : null;
                // Prices may have moved since the preview.
                Check(account, detail);
                if (replaced != null)
                    Cancel(replaced);

                var instrument = (JObject)detail["Instrument"][0];
                var now = DateTime.UtcNow;
                var order = new HeldOrder
                {
                    Id = _nextOrderId++,
                    ClientOrderId = clientOrderId,
                    Symbol = ((string)instrument["Product"]["symbol"]).ToUpperInvariant(),
                    Action = (string)instrument["orderAction"],
                    Quantity = (int)instrument["quantity"],
                    PriceType = (string)detail["priceType"],
                    LimitPrice = (decimal?)detail["limitPrice"],
                    StopPrice = (decimal?)detail["stopPrice"],
                    OffsetValue = (decimal?)detail["offsetValue"],
                    Term = (string)detail["orderTerm"],
                    Session = (string)detail["marketSession"] ?? "REGULAR",
                    Status = "OPEN",
                    Placed = now,
                };
                order.Events.Add(Tuple.Create("ORDER_PLACED", now));
                account.Orders.Add(order);
                Work(account, order);
                if (order.IsOpen && (order.Term == "IMMEDIATE_OR_CANCEL" || order.Term == "FILL_OR_KILL"))
                    Cancel(order);
                return order;
            }
        }

        private static bool Same(JObject previewed, JObject placed)
        {
            foreach (var field in new[] { "priceType", "orderTerm", "limitPrice", "stopPrice", "offsetValue" })
            {
                if (!JToken.DeepEquals(previewed[field], placed[field]))
                    return false;
            }
            var a = previewed["Instrument"]?[0];
            var b = placed["Instrument"]?[0];
            return a != null && b != null && (string)a["orderAction"] == (string)b["orderAction"]
                && (int?)a["quantity"] == (int?)b["quantity"]
                && string.Equals((string)a["Product"]?["symbol"], (string)b["Product"]?["symbol"], StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Cancels an open order of the account, or throws a refusal.</summary>
        public HeldOrder Cancel(BrokerAccount account, long orderId)
        {
            lock (_market.Lock)
            {
                var order = account.Orders.FirstOrDefault(o => o.Id == orderId);
                if (order == null)
                    throw new Refusal(5001, "Order " + orderId + " was not found.");
                if (!order.IsOpen)
                    throw new Refusal(5002, "Order " + orderId + " is " + order.Status + " and cannot be cancelled.");
                Cancel(order);
                return order;
            }
        }

        private static void Cancel(HeldOrder order)
        {
            order.Status = "CANCELLED";
            order.Events.Add(Tuple.Create("ORDER_CANCELLED", DateTime.UtcNow));
        }

        private void WorkOrders()
        {
            foreach (var account in _accounts.Values)
            {
                foreach (var order in account.Orders.Where(o => o.IsOpen).ToList())
                {
                    Work(account, order);
                }
            }
        }

        /// <summary>Fills the order when the present prices reach it.</summary>
        private void Work(BrokerAccount account, HeldOrder order)
        {
            var quote = _market.Quote(order.Symbol);
            var market = order.IsBuy ? quote.Ask : quote.Bid;
            bool fills;
            switch (order.PriceType)
            {
                case "LIMIT":
                    fills = order.IsBuy ? market <= order.LimitPrice : market >= order.LimitPrice;
                    break;
                case "STOP":
                    fills = order.IsBuy ? quote.Last >= order.StopPrice : quote.Last <= order.StopPrice;
                    break;
                case "STOP_LIMIT":
                    order.StopTriggered |= order.IsBuy ? quote.Last >= order.StopPrice : quote.Last <= order.StopPrice;
                    fills = order.StopTriggered && (order.IsBuy ? market <= order.LimitPrice : market >= order.LimitPrice);
                    break;
                case "TRAILING_STOP_CNST":
                    var trail = order.IsBuy ? quote.Last + order.OffsetValue.Value : quote.Last - order.OffsetValue.Value;
                    if (order.TrailPrice == null || (order.IsBuy ? trail < order.TrailPrice : trail > order.TrailPrice))
                        order.TrailPrice = trail;
                    fills = order.IsBuy ? quote.Last >= order.TrailPrice : quote.Last <= order.TrailPrice;
                    break;
                default:
                    fills = true;
                    break;
            }
            if (fills)
                Fill(account, order, market);
        }

        /// <summary>Fills the whole order at the price and books it: cash, position and profit.</summary>
        private void Fill(BrokerAccount account, HeldOrder order, decimal price)
        {
            var now = DateTime.UtcNow;
            var shares = order.Quantity - order.Filled;
            order.Filled = order.Quantity;
            order.AveragePrice = price;
            order.Executed = now;
            order.Status = "EXECUTED";
            order.Events.Add(Tuple.Create("ORDER_EXECUTED", now));

            if (!account.Positions.TryGetValue(order.Symbol, out var position))
            {
                position = new HeldPosition { Id = _nextPositionId++, Symbol = order.Symbol, OpeningOrder = order.Id, Acquired = now };
                account.Positions.Add(order.Symbol, position);
            }
            var signed = order.IsBuy ? shares : -shares;
            var before = position.Quantity;
            if (before == 0 || Math.Sign(before) == Math.Sign(signed))
            {
                position.Cost = Math.Round((position.Cost * Math.Abs(before) + price * shares) / Math.Abs(before + signed), 4);
                if (before == 0)
                {
                    position.OpeningOrder = order.Id;
                    position.Acquired = now;
                }
            }
            else
            {
                var closed = Math.Min(Math.Abs(before), shares);
                var profit = closed * (price - position.Cost) * Math.Sign(before);
                position.Realized += profit;
                account.Realized += profit;
                if (Math.Abs(signed) > Math.Abs(before))
                {
                    // The fill went through zero: what is left is a new position at the fill price.
                    position.Cost = price;
                    position.OpeningOrder = order.Id;
                    position.Acquired = now;
                }
            }
            position.Quantity = before + signed;
            account.Cash -= signed * price;
            if (position.Quantity == 0)
                account.Positions.Remove(order.Symbol);
        }
    }
}
