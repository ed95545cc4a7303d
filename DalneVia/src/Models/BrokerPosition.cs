/*
 * Describes one position at a broker, with share counts, average open and close prices, cost
 * basis, market value, realized profit and loss, and entry, exit and flatten times. Unlike
 * BrokerOrder it uses snake_case names. The properties shares, last_trade and entry_when are
 * non-nullable and default to zero or DateTime.MinValue, while the other figures may be null.
 */
using System;

namespace DalneVia.Models
{

    public class  BrokerPosition
    {
        public long id { get; set; }
        public string ti_user { get; set; }
        public int broker_id { get; set; }
        public string broker_account_identifier { get; set; }
        public string broker_position_id { get; set; }
        public string security_type { get; set; }
        public string symbol { get; set; }
        public string side { get; set; }
        public decimal shares { get; set; }
        public decimal? shares_bought { get; set; }
        public decimal? shares_sold { get; set; }
        public decimal? average_open_price { get; set; }
        public decimal? average_close_price { get; set; }
        public decimal? cost_basis { get; set; }
        public decimal? market_value { get; set; }
        public decimal? realized_profit_loss { get; set; }
        public string opening_order_id { get; set; }
        public decimal last_trade { get; set; }

        public DateTime entry_when { get; set; }
        public DateTime? last_exit_when { get; set; }
        public DateTime? flattened_when { get; set; }
    }

}
