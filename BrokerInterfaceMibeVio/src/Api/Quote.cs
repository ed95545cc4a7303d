/*
 * Holds one symbol's last, bid and ask prices, each nullable, which the constructor sets together.
 */
using System;

namespace BrokerInterfaceMibeVio.Api
{
    public class Quote
    {
        public Quote(String symbol, Decimal? last, Decimal? bid, Decimal? ask)
        {
            this.symbol = symbol;
            this.last = last;
            this.bid = bid;
            this.ask = ask;
        }

        public String symbol { get; set; }
        public Decimal? last { get; set; }
        public Decimal? bid { get; set; }
        public Decimal? ask { get; set; }
    }
}
