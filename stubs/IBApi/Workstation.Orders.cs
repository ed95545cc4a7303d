// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.
// The simulated workstation's orders and fills.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IBApi
{
    /// <summary>
    /// Order rules of the simulated workstation:
    /// <list type="bullet">
    /// <item>An order with Transmit false is staged, unreported, until an order of its group (its
    /// parent, a sibling or a child) arrives with Transmit set; then the group goes out, parent first.</item>
    /// <item>A child waits ("PreSubmitted") until its parent fills, and so does an order until its
    /// good-after time; otherwise it works ("Submitted").</item>
    /// <item>Whole orders fill at once: market orders at the ask (buy) or bid (sell); limits when
    /// that side reaches the limit; stops (on the last price) when it reaches the stop; a
    /// stop-limit works as a limit once its stop is reached; a "TRAIL" stop follows the last price
    /// at the distance in AuxPrice. Working orders are checked on every price step.</item>
    /// <item>A fill cancels the other children of its parent and the orders of its OCA group, and
    /// releases its own children. Cancelling an order cancels its children. A "GTD" order is
    /// cancelled at its good-till time.</item>
    /// <item>Commission is half a cent a share, at least a dollar, at most 1% of the trade.</item>
    /// <item>An order for another account, of an unknown type, without quantity or price, or
    /// whose parent is unknown or cancelled is rejected (error 201, "Order rejected - reason: ..."); a price off the market rule's steps
    /// gets error 110.</item>
    /// </list>
    /// </summary>
    internal partial class Workstation
    {
        private const string Staged = "Staged";
        private const string PreSubmitted = "PreSubmitted";
        private const string Submitted = "Submitted";
        private const string Filled = "Filled";
        private const string Cancelled = "Cancelled";

        private readonly Dictionary<int, WorkingOrder> _orders = new Dictionary<int, WorkingOrder>();
        private int _nextOrderId = 1;
        private int _nextPermId = 1;
        private int _executionCount;

        /// <summary>
        /// A new id places an order; the id of a working order changes that order to what is sent
        /// (quantity, prices, times).
        /// </summary>
        public void PlaceOrder(EClientSocket client, int id, Contract contract, Order order)
        {
            lock (_lock)
            {
                _orders.TryGetValue(id, out var existing);
                if (existing != null && !existing.IsWorking && existing.Status != Staged)
                {
                    Error(client, id, 103, $"Duplicate order id {id}: that order is {existing.Status}.");
                    return;
                }
                var placed = order.Copy();
                placed.OrderId = id;
                if (string.IsNullOrEmpty(placed.Account))
                {
                    placed.Account = _account;
                }
                var refusal = Refusal(placed);
                if (refusal != null)
                {
                    Error(client, id, refusal.Value.Code, refusal.Value.Text);
                    return;
                }

                if (existing != null && existing.IsWorking)
                {
                    existing.Order = placed;
                    existing.Contract = Describe(contract);
                    Report(existing);
                    TryFill(existing);
                    return;
                }

                var working = new WorkingOrder
                {
                    ClientId = client.ClientId,
                    Contract = Describe(contract),
                    Order = placed,
                    Status = Staged,
                    PermId = existing?.PermId ?? _nextPermId++,
                };
                _orders[id] = working;
                _nextOrderId = Math.Max(_nextOrderId, id + 1);
                if (placed.Transmit)
                {
                    Transmit(working);
                }
            }
        }

        private (int Code, string Text)? Refusal(Order order)
        {
            var limit = order.OrderType == "LMT" || order.OrderType == "STP LMT";
            var stop = order.OrderType == "STP" || order.OrderType == "STP LMT" || order.OrderType == "TRAIL";
            if (order.Account != _account)
            {
                return (201, $"Order rejected - reason: account {order.Account} is not handled by this login.");
            }
            if (order.Action != "BUY" && order.Action != "SELL")
            {
                return (201, $"Order rejected - reason: unknown action '{order.Action}'.");
            }
            if (order.ParentId != 0 && (!_orders.TryGetValue(order.ParentId, out var parent) || parent.Status == Cancelled))
            {
                return (201, $"Order rejected - reason: parent order {order.ParentId} is not working.");
            }
            if (order.TotalQuantity <= 0)
            {
                return (201, "Order rejected - reason: the quantity must be above zero.");
            }
            if (!limit && !stop && order.OrderType != "MKT")
            {
                return (201, $"Order rejected - reason: unsupported order type '{order.OrderType}'.");
            }
            if ((limit && order.LmtPrice <= 0) || (stop && order.AuxPrice <= 0))
            {
                return (201, "Order rejected - reason: the order has no price.");
            }
            if ((limit && !Conforms(order.LmtPrice)) || (stop && order.OrderType != "TRAIL" && !Conforms(order.AuxPrice)))
            {
                return (110, "The price does not conform to the minimum price variation for this contract.");
            }
            return null;
        }

        /// <summary>Sends the last order of a group together with the staged orders of its group.</summary>
        private void Transmit(WorkingOrder last)
        {
            var id = last.Order.OrderId;
            var parentId = last.Order.ParentId;
            var group = _orders.Values
                .Where(o => o.Status == Staged && o.ClientId == last.ClientId)
                .Where(o => o == last || o.Order.OrderId == parentId || (parentId != 0 && o.Order.ParentId == parentId) || o.Order.ParentId == id)
                .OrderBy(o => o.Order.OrderId)
                .ToList();
            foreach (var order in group)
            {
                order.Status = Held(order) ? PreSubmitted : Submitted;
                Report(order);
            }
            foreach (var order in group)
            {
                TryFill(order);
            }
        }

        /// <summary>True while the parent has not filled or the good-after time is still ahead.</summary>
        private bool Held(WorkingOrder working)
        {
            if (working.Order.ParentId != 0 && _orders.TryGetValue(working.Order.ParentId, out var parent) && parent.Status != Filled)
            {
                return true;
            }
            return ParseTime(working.Order.GoodAfterTime) > DateTime.UtcNow;
        }

        /// <summary>
        /// "yyyyMMdd HH:mm:ss" and a zone as UTC: no zone means this machine's zone; "UTC", "GMT"
        /// or a zone id this machine knows. Anything else is no time.
        /// </summary>
        private static DateTime? ParseTime(string text)
        {
            if (text == null || text.Length < 17
                || !DateTime.TryParseExact(text.Substring(0, 17), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            {
                return null;
            }
            var zone = text.Substring(17).Trim();
            if (zone == "")
            {
                return time.ToUniversalTime();
            }
            if (zone == "UTC" || zone == "GMT")
            {
                return DateTime.SpecifyKind(time, DateTimeKind.Utc);
            }
            try
            {
                return TimeZoneInfo.ConvertTimeToUtc(time, TimeZoneInfo.FindSystemTimeZoneById(zone));
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
        }

        /// <summary>One pass over the working orders after a price step.</summary>
        private void WorkOrders()
        {
            foreach (var working in _orders.Values.Where(o => o.IsWorking).ToList())
            {
                if (!working.IsWorking)
                {
                    continue;
                }
                if (working.Order.Tif == "GTD" && ParseTime(working.Order.GoodTillDate) <= DateTime.UtcNow)
                {
                    Cancel(working);
                    continue;
                }
                if (working.Status == PreSubmitted && !Held(working))
                {
                    working.Status = Submitted;
                    Report(working);
                }
                TryFill(working);
            }
        }

        private void TryFill(WorkingOrder working)
        {
            if (working.Status != Submitted)
            {
                return;
            }
            var quote = QuoteFor(working.Contract);
            var order = working.Order;
            var buy = working.IsBuy;
            var market = buy ? quote.Ask : quote.Bid;
            bool fills;
            switch (order.OrderType)
            {
                case "LMT":
                    fills = LimitReached(buy, market, order.LmtPrice);
                    break;
                case "STP":
                    fills = StopReached(buy, quote.Last, order.AuxPrice);
                    break;
                case "STP LMT":
                    working.StopTriggered |= StopReached(buy, quote.Last, order.AuxPrice);
                    fills = working.StopTriggered && LimitReached(buy, market, order.LmtPrice);
                    break;
                case "TRAIL":
                    var stop = Math.Round(buy ? quote.Last + order.AuxPrice : quote.Last - order.AuxPrice, 4);
                    if (order.TrailStopPrice == 0 || (buy ? stop < order.TrailStopPrice : stop > order.TrailStopPrice))
                    {
                        order.TrailStopPrice = stop;
                    }
                    fills = StopReached(buy, quote.Last, order.TrailStopPrice);
                    break;
                default:
                    fills = true;
                    break;
            }
            if (fills)
            {
                Fill(working, market);
            }
        }

        private static bool LimitReached(bool buy, double market, double limit)
        {
            return buy ? market <= limit + 1e-9 : market >= limit - 1e-9;
        }

        private static bool StopReached(bool buy, double last, double stop)
        {
            return buy ? last >= stop - 1e-9 : last <= stop + 1e-9;
        }

        private static double Commission(decimal shares, double price)
        {
            var commission = Math.Max(0.005 * (double)shares, 1.0);
            return Math.Round(Math.Min(commission, 0.01 * (double)shares * price), 4);
        }

        /// <summary>
        /// Fills what is left of the order at the price: books it, reports the execution, the
        /// order's state and the commission, then applies the group rules and sends the holdings.
        /// </summary>
        private void Fill(WorkingOrder working, double price)
        {
            var order = working.Order;
            var shares = order.TotalQuantity - working.Filled;
            var commission = Commission(shares, price);
            var realized = Book(working.Contract, order.Account, working.IsBuy, shares, price, commission);
            working.Filled += shares;
            working.AvgFillPrice = price;
            working.Status = Filled;

            var execution = new Execution
            {
                OrderId = order.OrderId,
                ExecId = $"{working.PermId:D8}.{++_executionCount:D6}.01",
                Time = DateTime.UtcNow.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC",
                AcctNumber = order.Account,
                Side = working.IsBuy ? "BOT" : "SLD",
                Shares = shares,
                Price = price,
                OrderRef = order.OrderRef,
            };
            var report = new CommissionReport { ExecId = execution.ExecId, Commission = commission, RealizedPNL = realized };
            _executions.Add(new FilledExecution { Contract = working.Contract, Execution = execution, Commission = report });
            foreach (var client in Owners(working))
            {
                var contract = working.Contract.Copy();
                client.Post(w => w.execDetails(-1, contract, execution));
            }
            Report(working);
            foreach (var client in Owners(working))
            {
                client.Post(w => w.commissionReport(report));
            }

            foreach (var other in _orders.Values.Where(o => o.IsWorking).ToList())
            {
                var sibling = order.ParentId != 0 && other.Order.ParentId == order.ParentId;
                var sameOca = !string.IsNullOrEmpty(order.OcaGroup) && other.Order.OcaGroup == order.OcaGroup;
                if (other.IsWorking && (sibling || sameOca))
                {
                    Cancel(other);
                }
            }
            foreach (var child in _orders.Values.Where(o => o.Status == PreSubmitted && o.Order.ParentId == order.OrderId).ToList())
            {
                if (!Held(child))
                {
                    child.Status = Submitted;
                    Report(child);
                    TryFill(child);
                }
            }
            PublishHoldings();
        }

        public void CancelOrder(EClientSocket client, int id)
        {
            lock (_lock)
            {
                if (!_orders.TryGetValue(id, out var working))
                {
                    Error(client, id, 135, $"Can't find order with id = {id}.");
                }
                else if (!working.IsWorking && working.Status != Staged)
                {
                    Error(client, id, 161, $"Cancel attempted when the order is not in a cancellable state: it is {working.Status}.");
                }
                else
                {
                    Cancel(working);
                }
            }
        }

        /// <summary>Cancels the order and its children that have not filled.</summary>
        private void Cancel(WorkingOrder working)
        {
            working.Status = Cancelled;
            Report(working);
            foreach (var child in _orders.Values.Where(o => o.Order.ParentId == working.Order.OrderId && (o.IsWorking || o.Status == Staged)).ToList())
            {
                Cancel(child);
            }
        }

        /// <summary>The working orders of this client id, or of every client, then openOrderEnd.</summary>
        public void SendOpenOrders(EClientSocket client, bool everyClient)
        {
            lock (_lock)
            {
                foreach (var working in _orders.Values.Where(o => o.IsWorking && (everyClient || o.ClientId == client.ClientId)))
                {
                    SendOrder(client, working);
                }
                client.Post(w => w.openOrderEnd());
            }
        }

        private IEnumerable<EClientSocket> Owners(WorkingOrder working)
        {
            return _clients.Where(c => c.ClientId == working.ClientId);
        }

        private void Report(WorkingOrder working)
        {
            foreach (var client in Owners(working))
            {
                SendOrder(client, working);
            }
        }

        /// <summary>openOrder and orderStatus with the order's state now.</summary>
        private static void SendOrder(EClientSocket client, WorkingOrder working)
        {
            var contract = working.Contract.Copy();
            var order = working.Order.Copy();
            var state = new OrderState { Status = working.Status };
            var filled = working.Filled;
            var remaining = order.TotalQuantity - filled;
            var price = working.AvgFillPrice;
            var permId = working.PermId;
            var clientId = working.ClientId;
            client.Post(w =>
            {
                w.openOrder(order.OrderId, contract, order, state);
                w.orderStatus(order.OrderId, state.Status, filled, remaining, price, permId, order.ParentId, price, clientId, "", 0);
            });
        }
    }
}
