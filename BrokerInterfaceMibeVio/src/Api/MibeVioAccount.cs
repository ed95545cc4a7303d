/*
 * Keeps one brokerage account's identity, latest balance figures, positions and tracked orders in
 * memory. The constructor copies identity fields from an eAccount and starts with empty order and
 * position lists. UpdateAccount2 then applies a balance and portfolio read, merging positions by
 * symbol. When the portfolio arrived as one complete page, held positions absent from it are
 * zeroed. Orders mix local ones (ids starting with "L") and broker ones, and ConvertOrder swaps a
 * local id for the broker's id.
 */
using BrokerInterfaceMibeVio.Api.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrokerInterfaceMibeVio.Api
{
    public class MibeVioAccount
    {
        public String Name { get; }
        public String Id { get; }
        public String IdKey { get; }
        public String Description { get; }
        public String Mode { get; }
        /// <summary>
        /// Maps the balance's quoteMode codes 0 to 5 to labels, for example 4 to "AHT Before Open".
        /// A missing balance or any other code gives "None".
        /// </summary>
        public String QuoteMode => (BalanceDetail == null) ? "None" : (BalanceDetail.quoteMode == 0 ? "Realtime" : BalanceDetail.quoteMode == 1 ? "Delayed" : BalanceDetail.quoteMode == 2 ? "Closing" : BalanceDetail.quoteMode == 3 ? "AHT Realtime" : BalanceDetail.quoteMode == 4 ? "AHT Before Open" : BalanceDetail.quoteMode == 5 ? "AHT Closing" : "None");
        public Boolean Linked { get; set; }
        public String Status { get; }
        public String InstitutionType { get; }
        /// <summary>
        /// These three are written only by the BalanceDetail setter.
        /// </summary>
        public Double AccountValue { get; private set; }
        public Double BuyingPower { get; private set; }
        public Double AvailableFunds { get; private set; }
        /// <summary>
        /// UpdateAccount2 sets this from today's gain/loss and UnRealizedProfitLoss from total
        /// gain/loss; both become 0 when no portfolio is read.
        /// </summary>
        public Double RealizedProfitLoss { get; set; }
        public Double UnRealizedProfitLoss { get; set; }
        /// <summary>
        /// The last balance read. The account value, the buying power (the margin one for a
        /// margin account, the cash one otherwise) and the funds available are taken from it.
        /// </summary>
        public BalanceResponse BalanceDetail
        {
            get { return _balanceDetail; }
            set
            {
                _balanceDetail = value;
                // A null balance, or one without Computed figures, is still stored, but the
                // derived amounts keep their previous values.
                var computed = value?.Computed;
                if (computed == null)
                    return;
                // A missing real-time block keeps the old account value, while buying power and
                // available funds are overwritten whenever Computed is present.
                AccountValue = computed.RealTimeValues?.totalAccountValue ?? AccountValue;
                // Any accountMode other than exactly "MARGIN" takes the cash buying power.
                BuyingPower = value.accountMode == "MARGIN" ? computed.marginBuyingPower : computed.cashBuyingPower;
                AvailableFunds = computed.cashAvailableForInvestment;
            }
        }
        private BalanceResponse _balanceDetail;
        public List<ePosition> Positions { get; private set; }
        /// <summary>
        /// True only after the last UpdateAccount2 found a single complete page listing every held
        /// position; each update first resets it to false.
        /// </summary>
        public Boolean ListedWhole { get; private set; }
        public DateTime? RefreshAfter { get; set; }
        public List<OrderWrapper> Orders { get; set; }

        public MibeVioAccount(eAccount account)
        {
            // A blank account name falls back to the description.
            Name = String.IsNullOrWhiteSpace(account.accountName) ? account.accountDesc : account.accountName;
            Id = account.accountId;
            IdKey = account.accountIdKey;
            InstitutionType = account.institutionType;
            Status = account.accountStatus;
            Mode = account.accountMode;
            Description = account.accountDesc;
            Orders = new List<OrderWrapper>();
            Positions = new List<ePosition>();
        }

        public int ManagedOrderCount()
            => Orders.Where(o => o.IsLocalOrder()).Count();

        /// <summary>
        /// Returns true if any incoming position has a costPerShare of 0. Only the first portfolio
        /// page's positions are merged, and symbols missing from the read are never removed here.
        /// </summary>
        public Boolean UpdateAccount2(BalanceResponse balance, PortfolioResponse portfolio)
        {
            Boolean isRisky = false;
            ListedWhole = false;

            // The balance is applied before the portfolio check, so balance figures update even
            // when no portfolio came back.
            BalanceDetail = balance;

            if (portfolio == null || portfolio.AccountPortfolio == null)
            {
                RealizedProfitLoss = 0;
                UnRealizedProfitLoss = 0;
                return isRisky;
            }

            RealizedProfitLoss = portfolio.Totals.todaysGainLoss;
            UnRealizedProfitLoss = portfolio.Totals.totalGainLoss;

            var positions = portfolio.AccountPortfolio?.FirstOrDefault()?.Position ?? new List<ePosition>();

            foreach (ePosition position in positions)
            {
                if (position.costPerShare == 0)
                {
                    isRisky = true;
                }

                if (Positions == null)
                {
                    Positions = new List<ePosition> { position };
                }
                else
                {
                    Int32 index = Positions.FindIndex(p => p.Product.symbol == position.Product.symbol);

                    if (index < 0)
                    {
                        // Add new
                        Positions.Add(position);
                    }
                    else
                    {
                        // Copies into the existing object rather than replacing it, so that
                        // position's accumulated RealizedProfitLoss is kept.
                        Positions[index].costPerShare = position.costPerShare;
                        Positions[index].quantity = position.quantity;
                    }
                }
            }

            readUnlistedAsFlat(portfolio.AccountPortfolio);

            return isRisky;
        }

        /// <summary>
        /// The read counts as the full list only when it is one page with totalPages at most 1,
        /// holds at least one position, and every position has a symbol. Held positions missing
        /// from it keep their place but get quantity 0. For example, holding AAA and BBB with only
        /// AAA listed sets BBB's quantity to 0.
        /// </summary>
        private void readUnlistedAsFlat(List<AccountPortfolio> pages)
        {
            if (pages.Count != 1) return;
            if (pages[0].totalPages > 1) return;

            var listedPositions = pages[0].Position ?? new List<ePosition>();
            if (listedPositions.Count == 0) return;
            if (listedPositions.Any(p => String.IsNullOrEmpty(p?.Product?.symbol))) return;

            foreach (var held in Positions ?? new List<ePosition>())
            {
                if (held?.Product?.symbol == null) continue;
                if (!listedPositions.Any(p => p.Product.symbol == held.Product.symbol))
                    held.quantity = 0;
            }
            ListedWhole = true;
        }

        public Int32 PortfolioRefreshIssues { get; set; }

        /// <summary>
        /// Replaces the list outright, so the old position objects and their RealizedProfitLoss
        /// leave the account.
        /// </summary>
        public void AddPositions(List<ePosition> positions)
        {
            Positions = positions;
        }

        public Int32 AddOrder(OrderWrapper order)
        {
            Orders.Add(order);

            // Returns the first index with this OrderId, which is the new order's own index only
            // if no earlier order shares that id.
            return getOrderIndex(order.OrderId);
        }

        /// <summary>
        /// Used for Placing an order.  Converting the fake local id into the real Mibevio order id.
        /// </summary>
        /// <param name="order">Placed order from the browser trade form.</param>
        public void ConvertOrder(OrderWrapper order, String newOrderId)
        {
            // The lookup uses the order's current local id, so it has to run before OrderId is
            // overwritten.
            Int32 index = Orders.FindIndex(o => o.OrderId == order.OrderId);

            // Could be a replace order to not already process yet.
            if (index < 0)
            {
                // When the id is not found, the order is appended under the new id, with
                // LocalOrderId and LocalOrderTriggerType left unchanged.
                order.OrderId = newOrderId;
                Orders.Add(order);
                return;
            }

            // When the id is found, the local id is kept in LocalOrderId, the trigger type is
            // cleared, and the passed object takes the tracked one's index.
            order.LocalOrderId = order.OrderId;
            order.OrderId = newOrderId;
            order.LocalOrderTriggerType = null;
            Orders[index] = order;
        }

        public Int32 getOrderIndex(string orderId) => Orders.FindIndex(o => o.OrderId == orderId);

        /// <summary>
        /// Status must match exactly, and only orders placed on an earlier calendar date than
        /// filter are kept, so an order from filter's own day is excluded.
        /// </summary>
        public List<OrderWrapper> getOrders(Boolean includeLocalOrders, String status, DateTime filter)
        {
            if (includeLocalOrders)
                return Orders.Where(o => o.Status == status && o.PlacedTime.Date < filter.Date).ToList();
            else
                return Orders.Where(o => !o.IsLocalOrder() && o.Status == status && o.PlacedTime.Date < filter.Date).ToList();
        }

        public void updatePositionRealizedProfitLoss(OrderWrapper order)
        {
            // Orders without a positive average price are skipped, as are symbols with no
            // position.
            if (order.AverageExecutionPrice.GetValueOrDefault() <= 0) return;

            Int32 index = Positions.FindIndex(p => p.Product.symbol == order.Symbol);

            if (index < 0) return;

            if (order.OrderAction == "BUY_TO_COVER")
            {
                // A cover gains when the fill is below cost: (cost − fill) × filled. Other actions
                // use (fill − cost) × filled, so cost 10, fill 12 and 5 shares add 10.
                Positions[index].RealizedProfitLoss += ((Positions[index].costPerShare - order.AverageExecutionPrice) * order.FilledQuantity).Value;
            }
            else
                Positions[index].RealizedProfitLoss += ((order.AverageExecutionPrice - Positions[index].costPerShare) * order.FilledQuantity).Value;
        }

        /// <summary>
        /// GetPosition and getOrder return null when nothing matches.
        /// </summary>
        public ePosition GetPosition(String symbol)
            => Positions.FirstOrDefault(p => p.Product.symbol == symbol);

        public OrderWrapper getOrder(String orderId)
            => Orders.FirstOrDefault(o => o.OrderId == orderId);
    }
}
