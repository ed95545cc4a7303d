/*
 * Holds one brokered order as a flat record of identifiers, status, prices, quantities and
 * timestamps, and wraps lists of such orders for transfer. BrokerOrderRequest groups orders under
 * an Action and a Macro string, and BrokerOrderResponse returns a single message string. The only
 * logic in the file is IsLocal, which classifies an order by its localExecutionType string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalneVia.Models
{
    public class BrokerOrder
    {
        public int id { get; set; }

        public int executionId { get; set; }
        public string tiUser { get; set; }
        /// <summary>
        /// Broker Connection
        /// </summary>
        public int brokerId { get; set; }
        /// <summary>
        /// Broker Account Identifier
        /// </summary>
        public string brokerAccountIdentifier { get; set; }
        /// <summary>
        /// Broker Position Id
        /// </summary>
        public string positionId { get; set; }

        public int? replaceOrderId { get; set; }
        public bool replacing { get; set; }
        public string brokerParentOrderId { get; set; }
        public string brokerOrderId { get; set; }
        public string brokerOrderNumber { get; set; }
        public string securityType { get; set; }
        public string symbol { get; set; }
        public bool convertFromLocal { get; set; }
        public string localExecutionType { get; set; }
        public string localOrderId { get; set; }
        /// <summary>
        /// Nullable, so an order can leave entry versus exit unset instead of defaulting to false.
        /// </summary>
        public bool? isEntry { get; set; }
        public string orderStatus { get; set; }
        public string orderAction { get; set; }
        public bool outsideRegularTradingHours { get; set; }
        public string term { get; set; }
        public string orderType { get; set; }
        public string priceType { get; set; }

        /// <summary>
        /// These prices are nullable and nothing here fills in a default, so consumers must handle
        /// null for each of them.
        /// </summary>
        public decimal? stopPrice { get; set; }
        public decimal? limitPrice { get; set; }
        public decimal? price { get; set; }
        public string offsetType { get; set; }
        public decimal? offsetValue { get; set; }
        public decimal? trailPrice { get; set; }
        public string referenceTag { get; set; }

        public decimal? orderedQuantity { get; set; }
        public decimal? filledQuantity { get; set; }
        public decimal? executionQuantity { get; set; }
        public decimal? averageExecutionPrice { get; set; }
        public decimal? estimatedCommission { get; set; }
        public string ocaGroup { get; set; }
        public string strategyName { get; set; }
        public string entryMethod { get; set; }

        public string comments { get; set; }
        public string errorMessage { get; set; }

        public DateTime? goodTillTime { get; set; }
        public DateTime? goodAfterTime { get; set; }
        /// <summary>
        /// Non-nullable, so an unassigned value reads as DateTime.MinValue rather than null, unlike
        /// executedWhen.
        /// </summary>
        public DateTime createdWhen { get; set; }
        public DateTime updatedWhen { get; set; }
        public DateTime? executedWhen { get; set; }

        /// <summary>
        /// True only for an exact, case-sensitive match of "time-exit" or "price-exit"; null, empty
        /// or differently cased values such as "Time-Exit" give false.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return (localExecutionType == "time-exit"
                    || localExecutionType == "price-exit");
            }
        }
    }

    public class BrokerOrderRequest
    {
        public string Action { get; set; }
        public string Macro { get; set; }
        /// <summary>
        /// There is no initializer, so Orders stays null until it is assigned.
        /// </summary>
        public System.Collections.Generic.List<BrokerOrder> Orders { get; set; }
    }

    public class BrokerOrderResponse
    {
        public string Message { get; set; }
    }
}
