// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MibeVioServer
{
    /// <summary>
    /// The API's answers as JSON, in the shapes and names the client reads (accounts, balance,
    /// portfolio, lots, orders, quotes). Times are epoch milliseconds.
    /// </summary>
    public static class Wire
    {
        public static long Milliseconds(DateTime utc) => new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

        public static JObject AccountList(BrokerAccount account) => new JObject
        {
            ["AccountListResponse"] = new JObject
            {
                ["Accounts"] = new JObject
                {
                    ["Account"] = new JArray(new JObject
                    {
                        ["accountId"] = account.Id,
                        ["accountIdKey"] = account.Key,
                        ["accountMode"] = "MARGIN",
                        ["accountDesc"] = "Brokerage",
                        ["accountName"] = account.User + " brokerage",
                        ["accountType"] = "INDIVIDUAL",
                        ["institutionType"] = "BROKERAGE",
                        ["accountStatus"] = "ACTIVE",
                    })
                }
            }
        };

        public static JObject Balance(BrokerAccount account, Market market)
        {
            var longValue = account.LongValue(market);
            var shortValue = account.ShortValue(market);
            var forOrders = account.ForOpenOrders(market);
            var cashPower = account.CashBuyingPower(market);
            return new JObject
            {
                ["BalanceResponse"] = new JObject
                {
                    ["accountId"] = account.Id,
                    ["accountType"] = "INDIVIDUAL",
                    ["optionLevel"] = "NO_OPTIONS",
                    ["accountDescription"] = "Brokerage",
                    ["quoteMode"] = 0,
                    ["dayTraderStatus"] = "NO_PDT",
                    ["accountMode"] = "MARGIN",
                    ["Cash"] = new JObject { ["fundsForOpenOrdersCash"] = forOrders, ["moneyMktBalance"] = 0 },
                    ["Computed"] = new JObject
                    {
                        ["cashAvailableForInvestment"] = cashPower,
                        ["cashAvailableForWithdrawal"] = cashPower,
                        ["totalAvailableForWithdrawal"] = cashPower,
                        ["netCash"] = account.Cash,
                        ["cashBalance"] = account.Cash,
                        ["settledCashForInvestment"] = cashPower,
                        ["unSettledCashForInvestment"] = 0,
                        ["fundsWithheldFromPurchasePower"] = forOrders,
                        ["fundsWithheldFromWithdrawal"] = forOrders,
                        ["marginBuyingPower"] = account.MarginBuyingPower(market),
                        ["cashBuyingPower"] = cashPower,
                        ["dtMarginBuyingPower"] = account.MarginBuyingPower(market),
                        ["dtCashBuyingPower"] = cashPower,
                        ["shortAdjustBalance"] = 0,
                        ["accountBalance"] = account.Cash,
                        ["OpenCalls"] = new JObject { ["minEquityCall"] = 0, ["fedCall"] = 0, ["cashCall"] = 0, ["houseCall"] = 0 },
                        ["RealTimeValues"] = new JObject
                        {
                            ["totalAccountValue"] = account.Value(market),
                            ["netMv"] = longValue + shortValue,
                            ["netMvLong"] = longValue,
                            ["netMvShort"] = shortValue,
                        }
                    }
                }
            };
        }

        /// <summary>Every position on one page; today's gain is the profit taken, the total gain the open profit.</summary>
        public static JObject Portfolio(BrokerAccount account, Market market)
        {
            var positions = new JArray(account.Positions.Values.OrderBy(p => p.Symbol).Select(p => Position(account, market, p)));
            var paid = account.Positions.Values.Sum(p => p.Quantity * p.Cost);
            var unrealized = account.Unrealized(market);
            return new JObject
            {
                ["PortfolioResponse"] = new JObject
                {
                    ["Totals"] = new JObject
                    {
                        ["todaysGainLoss"] = account.Realized,
                        ["todaysGainLossPct"] = 0,
                        ["totalMarketValue"] = account.LongValue(market) + account.ShortValue(market),
                        ["totalGainLoss"] = unrealized,
                        ["totalGainLossPct"] = paid == 0 ? 0 : Math.Round(100 * unrealized / Math.Abs(paid), 2),
                        ["totalPricePaid"] = paid,
                        ["cashBalance"] = account.Cash,
                    },
                    ["AccountPortfolio"] = new JArray(new JObject
                    {
                        ["accountId"] = account.Id,
                        ["totalPages"] = 1,
                        ["Position"] = positions,
                    })
                }
            };
        }

        private static JObject Position(BrokerAccount account, Market market, HeldPosition position)
        {
            var quote = market.Quote(position.Symbol);
            return new JObject
            {
                ["positionId"] = position.Id,
                ["Product"] = Product(position.Symbol),
                ["symbolDescription"] = position.Symbol,
                ["positionType"] = position.Quantity < 0 ? "SHORT" : "LONG",
                ["quantity"] = position.Quantity,
                ["costPerShare"] = position.Cost,
                ["pricePaid"] = position.Quantity * position.Cost,
                ["marketValue"] = account.MarketValue(market, position),
                ["totalGain"] = position.Quantity * (quote.Last - position.Cost),
                ["daysGain"] = position.Quantity * (quote.Last - quote.PreviousClose),
                ["dateAcquired"] = Milliseconds(position.Acquired),
            };
        }

        /// <summary>A position's one lot, opened by the order that opened the position.</summary>
        public static JObject Lots(HeldPosition position) => new JObject
        {
            ["PositionLotsResponse"] = new JObject
            {
                ["shortType"] = position.Quantity < 0 ? 1 : 0,
                ["PositionLot"] = new JArray(new JObject
                {
                    ["positionId"] = position.Id,
                    ["positionLotId"] = position.Id,
                    ["orderNo"] = position.OpeningOrder,
                    ["price"] = position.Cost,
                    ["remainingQty"] = Math.Abs(position.Quantity),
                    ["originalQty"] = Math.Abs(position.Quantity),
                    ["acquiredDate"] = Milliseconds(position.Acquired),
                })
            }
        };

        public static JObject Orders(BrokerAccount account, IEnumerable<HeldOrder> orders, string marker)
        {
            var response = new JObject { ["Order"] = new JArray(orders.Select(o => Order(account, o))) };
            if (marker != null)
            {
                response["marker"] = marker;
                response["next"] = marker;
            }
            return new JObject { ["OrdersResponse"] = response };
        }

        public static JObject Order(BrokerAccount account, HeldOrder order)
        {
            var detail = Detail(order);
            return new JObject
            {
                ["orderId"] = order.Id,
                ["details"] = "/v1/accounts/" + account.Key + "/orders/" + order.Id,
                ["orderType"] = "EQ",
                ["OrderDetail"] = new JArray(detail),
                ["Events"] = new JObject
                {
                    ["Event"] = new JArray(order.Events.Select(e => new JObject
                    {
                        ["name"] = e.Item1,
                        ["dateTime"] = Milliseconds(e.Item2),
                        ["Instrument"] = detail["Instrument"].DeepClone(),
                    }))
                }
            };
        }

        private static JObject Detail(HeldOrder order)
        {
            var detail = new JObject
            {
                ["orderNumber"] = order.Id.ToString(),
                ["placedTime"] = Milliseconds(order.Placed),
                ["status"] = order.Status,
                ["orderTerm"] = order.Term,
                ["priceType"] = order.PriceType,
                ["marketSession"] = order.Session,
                ["allOrNone"] = false,
                ["orderValue"] = order.Quantity * (order.AveragePrice ?? order.LimitPrice ?? 0),
                ["Instrument"] = new JArray(new JObject
                {
                    ["Product"] = Product(order.Symbol),
                    ["symbolDescription"] = order.Symbol,
                    ["orderAction"] = order.Action,
                    ["quantityType"] = "QUANTITY",
                    ["quantity"] = order.Quantity,
                    ["orderedQuantity"] = order.Quantity,
                    ["filledQuantity"] = order.Filled,
                    ["averageExecutionPrice"] = order.AveragePrice ?? 0,
                    ["estimatedCommission"] = 0,
                    ["estimatedFees"] = 0,
                })
            };
            if (order.Executed.HasValue) detail["executedTime"] = Milliseconds(order.Executed.Value);
            if (order.LimitPrice.HasValue) detail["limitPrice"] = order.LimitPrice;
            if (order.StopPrice.HasValue) detail["stopPrice"] = order.StopPrice;
            if (order.OffsetValue.HasValue)
            {
                detail["offsetType"] = "TRAILING_STOP_CNST";
                detail["offsetValue"] = order.OffsetValue;
            }
            if (order.TrailPrice.HasValue) detail["trailPrice"] = order.TrailPrice;
            return detail;
        }

        /// <summary>The preview's answer: the order as checked, its estimate and its preview id.</summary>
        public static JObject Preview(BrokerAccount account, JObject request, long previewId, Market market)
        {
            var detail = (JObject)request["Order"][0].DeepClone();
            var instrument = (JObject)detail["Instrument"][0];
            var quote = market.Quote((string)instrument["Product"]["symbol"]);
            var value = (int)instrument["quantity"] * ((decimal?)detail["limitPrice"] ?? quote.Last);
            detail["estimatedCommission"] = 0;
            detail["estimatedTotalAmount"] = value;
            detail["netBid"] = quote.Bid;
            detail["netAsk"] = quote.Ask;
            return new JObject
            {
                ["PreviewOrderResponse"] = new JObject
                {
                    ["orderType"] = (string)request["orderType"],
                    ["totalOrderValue"] = value,
                    ["totalCommission"] = 0,
                    ["Order"] = new JArray(detail),
                    ["PreviewIds"] = new JArray(new JObject { ["previewId"] = previewId, ["cashMargin"] = "MARGIN" }),
                    ["accountId"] = account.Id,
                    ["clientOrderId"] = (string)request["clientOrderId"],
                }
            };
        }

        public static JObject Placed(BrokerAccount account, HeldOrder order) => new JObject
        {
            ["PlaceOrderResponse"] = new JObject
            {
                ["orderType"] = "EQ",
                ["orderId"] = order.Id,
                ["totalOrderValue"] = order.Quantity * (order.AveragePrice ?? order.LimitPrice ?? 0),
                ["totalCommission"] = 0,
                ["Order"] = new JArray(Detail(order)),
                ["OrderIds"] = new JArray(new JObject { ["orderId"] = order.Id, ["cashMargin"] = "MARGIN" }),
                ["placedTime"] = Milliseconds(order.Placed),
                ["accountId"] = account.Id,
                ["clientOrderId"] = order.ClientOrderId,
            }
        };

        public static JObject Cancelled(BrokerAccount account, HeldOrder order) => new JObject
        {
            ["CancelOrderResponse"] = new JObject
            {
                ["accountId"] = account.Id,
                ["orderId"] = order.Id,
                ["cancelTime"] = Milliseconds(order.Events.Last().Item2),
            }
        };

        public static JObject Quotes(IEnumerable<MarketQuote> quotes) => new JObject
        {
            ["QuoteResponse"] = new JObject
            {
                ["QuoteData"] = new JArray(quotes.Select(q => new JObject
                {
                    ["dateTimeUTC"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["quoteStatus"] = "REALTIME",
                    ["Product"] = Product(q.Symbol),
                    ["Intraday"] = new JObject
                    {
                        ["lastTrade"] = q.Last,
                        ["bid"] = q.Bid,
                        ["ask"] = q.Ask,
                        ["high"] = q.High,
                        ["low"] = q.Low,
                        ["changeClose"] = q.Last - q.PreviousClose,
                        ["changeClosePercentage"] = Math.Round(100 * (q.Last - q.PreviousClose) / q.PreviousClose, 2),
                        ["totalVolume"] = q.Volume,
                    }
                }))
            }
        };

        private static JObject Product(string symbol) => new JObject { ["symbol"] = symbol, ["securityType"] = "EQ" };
    }
}
