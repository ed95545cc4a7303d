/*
 * Holds one brokerage account's identity, settings, balances and profit and loss figures, together
 * with its positions and orders as lists of BrokerPosition and BrokerOrder; it has no logic of its
 * own.
 */
using System.Collections.Generic;

namespace DalneVia.BrokerModels
{
    public class BrokerAccount
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public string Currency { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string Nickname { get; set; }
        public string Mode { get; set; }
        public string QuoteMode { get; set; }
        public bool DayTradingQualified { get; set; }
        public bool PatternDayTrader { get; set; }
        /// <summary>
        /// Money figures here are double, while BrokerPosition and BrokerOrder carry money as
        /// decimal, so moving values between them needs a conversion.
        /// </summary>
        public double Value { get; set; }
        public double BuyingPower { get; set; }
        public double BuyingPowerInUse { get; set; }
        public double AvailableFunds { get; set; }
        public double RealizedProfitLoss { get; set; }
        public double UnrealizedProfitLoss { get; set; }
        public bool Linked { get; set; }
        public List<BrokerPosition> BrokerPositions { get; set; }
        public List<BrokerOrder> BrokerOrders { get; set; }
    }
}
