/*
 * Mutable snapshot of a broker account. It holds identity, status, mode and currency strings,
 * balance and profit/loss figures, and lists of the account's positions and orders. Every property
 * is settable, most with snake_case names, and ManagedOrderCount summarises the order list.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalneVia.Models
{
    public class BrokerAccount
    {
        public string account_identifier { get; set; }
        public string account_name { get; set; }
        public string account_key { get; set; }
        public string account_type { get; set; }
        public string account_status { get; set; }
        public string account_description { get; set; }
        public string account_mode { get; set; }
        public string account_currency { get; set; }
        public string quote_mode { get; set; }
        public bool day_trading_qualified { get; set; }
        public string nickname { get; set; }
        public double account_value { get; set; }
        public double buying_power { get; set; }
        public double buying_power_in_use { get; set; }
        public double available_funds { get; set; }
        public double realized_profit_loss { get; set; }
        public double unrealized_profit_loss { get; set; }
        public bool linked { get; set; }
        public List<BrokerPosition> Positions { get; set; }
        public List<BrokerOrder> Orders { get; set; }
        /// <summary>
        /// Counts the orders whose IsLocal flag is true. Orders must be set, because LINQ's Where
        /// throws on a null source.
        /// </summary>
        public int ManagedOrderCount()
        {
            return Orders.Where(o=>o.IsLocal).Count();
        }
    }
}
