/*
 * Plain data classes that mirror the nested shape of the broker's account, balance, portfolio, lot
 * and order messages. Each *Wrapper class has a single property named after the object it holds,
 * so a message's outer key maps to a class and its contents to the inner type. Nullable value
 * fields stay null when a message leaves them out, while non-nullable ones fall back to 0 or
 * false. PlaceOrderResponse.getOrder converts a place response into the eOrder shape used in order
 * lists, and is the only member here that runs logic beyond storing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrokerInterfaceMibeVio.Api.Models
{
    public class Accounts
    {
        /// <summary>
        /// The account list is reached through
        /// AccountsResponseWrapper.AccountListResponse.Accounts.Account, and any level is null when
        /// it was never set, so readers must check each one.
        /// </summary>
        public List<eAccount> Account { get; set; }
    }

    public class AccountListResponse
    {
        public Accounts Accounts { get; set; }
    }

    public class AccountsResponseWrapper
    {
        public AccountListResponse AccountListResponse { get; set; }
    }

    /// <summary>
    /// These amounts are decimal while Computed, OpenCalls and RealTimeValues use double, so
    /// combining them needs an explicit cast.
    /// </summary>
    public class Cash
    {
        public decimal fundsForOpenOrdersCash { get; set; }
        public decimal moneyMktBalance { get; set; }
    }

    public class OpenCalls
    {
        public double minEquityCall { get; set; }
        public double fedCall { get; set; }
        public double cashCall { get; set; }
        public double houseCall { get; set; }
    }

    public class RealTimeValues
    {
        public double totalAccountValue { get; set; }
        public double netMv { get; set; }
        public double netMvLong { get; set; }
        public double netMvShort { get; set; }
    }

    /// <summary>
    /// Holds the derived balance figures plus the nested OpenCalls and RealTimeValues groups,
    /// either of which can be null.
    /// </summary>
    public class Computed
    {
        public double cashAvailableForInvestment { get; set; }
        public double cashAvailableForWithdrawal { get; set; }
        public double totalAvailableForWithdrawal { get; set; }
        public double netCash { get; set; }
        public double cashBalance { get; set; }
        public double settledCashForInvestment { get; set; }
        public double unSettledCashForInvestment { get; set; }
        public double fundsWithheldFromPurchasePower { get; set; }
        public double fundsWithheldFromWithdrawal { get; set; }
        public double marginBuyingPower { get; set; }
        public double cashBuyingPower { get; set; }
        public double dtMarginBuyingPower { get; set; }
        public double dtCashBuyingPower { get; set; }
        public double shortAdjustBalance { get; set; }
        public double accountBalance { get; set; }
        public OpenCalls OpenCalls { get; set; }
        public RealTimeValues RealTimeValues { get; set; }
    }

    public class BalanceResponse
    {
        /// <summary>
        /// accountId is a string here, while OrderDetail.accountId is uint?, so matching the two
        /// needs a conversion.
        /// </summary>
        public string accountId { get; set; }
        public string accountType { get; set; }
        public string optionLevel { get; set; }
        public string accountDescription { get; set; }
        /// <summary>
        /// A non-nullable int, so a missing value reads as 0.
        /// </summary>
        public int quoteMode { get; set; }
        public string dayTraderStatus { get; set; }
        public string accountMode { get; set; }
        public Cash Cash { get; set; }
        public Computed Computed { get; set; }
    }

    public class AccountBalanceResponseWrapper
    {
        public BalanceResponse BalanceResponse { get; set; }
    }

    /// <summary>
    /// Expiry parts and strikePrice are nullable and stay null when a product lacks them.
    /// </summary>
    public class Product
    {
        public string symbol { get; set; }
        public string securityType { get; set; }
        public int? expiryYear { get; set; }
        public int? expiryMonth { get; set; }
        public int? expiryDay { get; set; }
        public decimal? strikePrice { get; set; }
    }

    /// <summary>
    /// lastTradeTime and volume are int, so any larger value cannot be held here.
    /// </summary>
    public class Quick
    {
        public decimal lastTrade { get; set; }
        public int lastTradeTime { get; set; }
        public decimal change { get; set; }
        public decimal changePct { get; set; }
        public int volume { get; set; }
        public string quoteStatus { get; set; }
    }

    /// <summary>
    /// Created and Flattened are non-nullable DateTime and read as DateTime.MinValue when never
    /// set.
    /// </summary>
    public class CachedPosition
    {
        public DateTime Created { get; set; }
        public DateTime Flattened { get; set; }
        public string AccountId { get; set; }
        public string Symbol { get; set; }
        public decimal AverageCost { get; set; }
        public decimal Shares { get; set; }
        public decimal RealizedProfit { get; set; }
    }

    /// <summary>
    /// totalPages tells how many pages the portfolio spans; Position holds only the entries of this
    /// message.
    /// </summary>
    public class AccountPortfolio
    {
        public string accountId { get; set; }
        public List<ePosition> Position { get; set; }
        public int totalPages { get; set; }
    }

    public class Totals
    {
        public double todaysGainLoss { get; set; }
        public double todaysGainLossPct { get; set; }
        public double totalMarketValue { get; set; }
        public double totalGainLoss { get; set; }
        public double totalGainLossPct { get; set; }
        public double totalPricePaid { get; set; }
        public double cashBalance { get; set; }
    }

    public class PortfolioResponse
    {
        /// <summary>
        /// Totals summarizes every AccountPortfolio entry in the list below it.
        /// </summary>
        public Totals Totals { get; set; }
        public List<AccountPortfolio> AccountPortfolio { get; set; }
    }

    public class PortfolioResponseWrapper
    {
        public PortfolioResponse PortfolioResponse { get; set; }
    }

    public class PositionLotsResponse
    {
        public int shortType { get; set; }
        /// <summary>
        /// The lot list sits beside shortType inside
        /// PositionLotsResponsesWrapper.PositionLotsResponse.
        /// </summary>
        public List<PositionLot> PositionLot { get; set; }
    }

    public class PositionLotsResponseWrapper
    {
        public PositionLotsResponse PositionLotsResponse { get; set; }
    }

    /// <summary>
    /// Both fields are nullable, so an id or size that is left out stays null.
    /// </summary>
    public class Lot
    {
        public uint? id { get; set; }
        public int? size { get; set; }
    }
    public class Lots
    {
        /// <summary>
        /// Holds a single Lot, not a list.
        /// </summary>
        public Lot lot { get; set; }
    }

    public class MfQuantity
    {
        public decimal? cash { get; set; }
        public decimal? margin { get; set; }
        public string cusip { get; set; }
    }

    /// <summary>
    /// quantity is a plain int, unlike the decimal? quantities below, so a missing value reads as
    /// 0.
    /// </summary>
    public class eInstrument
    {
        public Product Product { get; set; }
        public string symbolDescription { get; set; }
        public string orderAction { get; set; }
        public string quantityType { get; set; }
        public int quantity { get; set; }
        public decimal? cancelQuantity { get; set; }
        public decimal? orderedQuantity { get; set; }
        public decimal? filledQuantity { get; set; }
        public decimal? averageExecutionPrice { get; set; }
        public decimal? estimatedCommission { get; set; }
        public decimal? estimatedFees { get; set; }
        public decimal? bid { get; set; }
        public decimal? ask { get; set; }
        public decimal? last { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// lots and mfQuantity are nested objects and stay null when the message has none.
        /// </summary>
        public Lots lots { get; set; }
        public MfQuantity mfQuantity { get; set; }
        public string osiKey { get; set; }
        public string mfTransaction { get; set; }
        public bool? reserveOrder { get; set; }
        public decimal? reserveQuantity { get; set; }
    }
    public class OrderDetail
    {
        public string orderNumber { get; set; }
        /// <summary>
        /// A nullable uint, so it cannot take the string account ids used in the balance and
        /// place-order types without parsing.
        /// </summary>
        public uint? accountId { get; set; }
        /// <summary>
        /// The preview, placed and executed times are long? numbers, not DateTime values, so
        /// converting them is left to the caller.
        /// </summary>
        public long? previewTime { get; set; }
        public long? placedTime { get; set; }
        public long? executedTime { get; set; }
        public decimal? orderValue { get; set; }
        public string status { get; set; }
        public string orderType { get; set; }
        public string orderTerm { get; set; }
        public string priceType { get; set; }
        /// <summary>
        /// priceValue is kept as text, while the limit, stop and trail prices are decimal?.
        /// </summary>
        public string priceValue { get; set; }
        public decimal? limitPrice { get; set; }
        public decimal? stopPrice { get; set; }
        public decimal? stopLimitPrice { get; set; }
        public string offsetType { get; set; }
        public decimal? offsetValue { get; set; }
        public string marketSession { get; set; }
        public string routingDestination { get; set; }
        public decimal? bracketedLimitPrice { get; set; }
        public decimal? initialStopPrice { get; set; }
        public decimal? trailPrice { get; set; }
        public decimal? triggerPrice { get; set; }
        public decimal? conditionPrice { get; set; }
        public string conditionSymbol { get; set; }
        public string conditionType { get; set; }
        public string conditionFollowPrice { get; set; }
        public string conditionSecurityType { get; set; }
        public int? replacedByOrderId { get; set; }
        public int? replacesOrderId { get; set; }
        public bool? allOrNone { get; set; }
        public long? previewId { get; set; }
        /// <summary>
        /// An order detail can carry several instruments; a multi-leg order holds one entry per
        /// leg.
        /// </summary>
        public List<eInstrument> Instrument { get; set; }

        public string preClearanceCode { get; set; }
        public int? overrideRestrictedCd { get; set; }
        public decimal? investmentAmount { get; set; }
        public long? positionQuantity { get; set; }
        public bool? aipFlag { get; set; }
        public string egQual { get; set; }
        public string reinvestOption { get; set; }
        public decimal? estimatedCommission { get; set; }
        public decimal? estimatedFees { get; set; }
        public decimal? estimatedTotalAmount { get; set; }
        public decimal? netPrice { get; set; }
        public decimal? netBid { get; set; }
        public decimal? netAsk { get; set; }
        public int? gcd { get; set; }
        public string ratio { get; set; }
        public string mfPriceType { get; set; }
    }

    public class Event
    {
        public string name { get; set; }
        /// <summary>
        /// dateTime uses the same long? form as the OrderDetail times.
        /// </summary>
        public long? dateTime { get; set; }
        public List<eInstrument> Instrument { get; set; }
    }

    public class Events
    {
        public List<Event> Event { get; set; }
    }

    public class eOrder
    {
        /// <summary>
        /// orderId is a string here, while the place response gives a long; getOrder converts
        /// between them.
        /// </summary>
        public string orderId { get; set; }
        public string details { get; set; }
        public string orderType { get; set; }
        public List<OrderDetail> OrderDetail { get; set; }
        public Events Events { get; set; }
    }

    public class OrdersResponse
    {
        /// <summary>
        /// marker and next are kept as strings for fetching a further page of orders.
        /// </summary>
        public string marker { get; set; }
        public string next { get; set; }
        public List<eOrder> Order { get; set; }
    }

    public class OrdersResponseWrapper
    {
        public OrdersResponse OrdersResponse { get; set; }
    }

    public class PreviewId
    {
        /// <summary>
        /// The same type appears in PreviewOrderResponse.PreviewIds and
        /// PlaceOrderRequest.PreviewIds, so the returned array can be assigned directly.
        /// </summary>
        public long? previewId { get; set; }
        public string cashMargin { get; set; }
    }

    public class PlaceOrderRequest
    {
        public string orderType { get; set; }
        public string clientOrderId { get; set; }
        /// <summary>
        /// Order is a list of OrderDetail, the same type the preview request and both responses
        /// use.
        /// </summary>
        public List<OrderDetail> Order { get; set; }

        /// <summary>
        /// Unlike PreviewOrderRequest, the place request carries preview ids.
        /// </summary>
        public PreviewId[] PreviewIds { get; set; }
    }

    public class PlaceOrderRequestWrapper
    {
        public PlaceOrderRequest PlaceOrderRequest { get; set; }

        /// <summary>
        /// This wrapper can be built empty, unlike PreviewOrderRequestWrapper, whose only
        /// constructor takes a request.
        /// </summary>
        public PlaceOrderRequestWrapper() { }
        public PlaceOrderRequestWrapper( PlaceOrderRequest request )
        {
            this.PlaceOrderRequest = request;
        }
    }

    public class PreviewOrderResponseWrapper
    {
        public PreviewOrderResponse PreviewOrderResponse { get; set; }
    }

    public class PreviewOrderRequestWrapper
    {
        public PreviewOrderRequest PreviewOrderRequest { get; set; }

        public PreviewOrderRequestWrapper( PreviewOrderRequest request )
        {
            this.PreviewOrderRequest = request;
        }

    }

    public class PreviewOrderRequest
    {
        public string orderType { get; set; }
        public string clientOrderId { get; set; }
        public List<OrderDetail> Order { get; set; }
    }

    public class OrderId
    {
        /// <summary>
        /// A plain long, so a missing id reads as 0.
        /// </summary>
        public long orderId { get; set; }
        public string cashMargin { get; set; }
    }

    public class PlaceOrderResponseWrapper
    {
        public PlaceOrderResponse PlaceOrderResponse { get; set; }
    }

    public class PlaceOrderResponse
    {
        public string orderType { get; set; }
        public decimal totalOrderValue { get; set; }
        public decimal totalCommission { get; set; }
        /// <summary>
        /// The single orderId here is separate from the OrderIds list; getOrder reads only the
        /// list.
        /// </summary>
        public long orderId { get; set; }
        public List<OrderDetail> Order { get; set; }
        public bool dstFlag { get; set; }
        public int optionLevelCd { get; set; }
        public string marginLevelCd { get; set; }
        public bool isEmployee { get; set; }
        public string commissionMsg { get; set; }
        public List<OrderId> OrderIds { get; set; }
        public long placedTime { get; set; }
        public string accountId { get; set; }
        public PortfolioMargin PortfolioMargin { get; set; }
        public Disclosure Disclosure { get; set; }
        public string clientOrderId { get; set; }

        /// <summary>
        /// Only the first entry of OrderIds is used, so a null list throws ArgumentNullException
        /// and an empty one InvalidOperationException. For example, OrderIds [{orderId 123}] gives
        /// an eOrder with orderId "123", this orderType and Order as its details, while Events and
        /// details stay null.
        /// </summary>
        public eOrder getOrder()
        {
            return new eOrder()
            {
                orderId = OrderIds.First().orderId.ToString(),
                orderType = orderType,
                OrderDetail = Order
            };
        }
    }

    public class PreviewOrderResponse
    {
        public string orderType { get; set; }
        public decimal totalOrderValue { get; set; }
        public decimal totalCommission { get; set; }
        public long orderId { get; set; }
        public List<OrderDetail> Order { get; set; }
        /// <summary>
        /// These ids can be passed into PlaceOrderRequest.PreviewIds as they are.
        /// </summary>
        public PreviewId[] PreviewIds { get; set; }
        public bool dstFlag { get; set; }
        public string accountId { get; set; }
        public int optionLevelCd { get; set; }
        public string marginLevelCd { get; set; }
        public PortfolioMargin PortfolioMargin { get; set; }
        public bool isEmployee { get; set; }
        /// <summary>
        /// Named commissionMessage here, while PlaceOrderResponse uses commissionMsg.
        /// </summary>
        public string commissionMessage { get; set; }
        public Disclosure Disclosure { get; set; }
        public string clientOrderId { get; set; }
    }
}
