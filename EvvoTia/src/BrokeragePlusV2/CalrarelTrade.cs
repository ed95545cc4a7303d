using System;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // One trade on the panel: what the Pro actually did with a symbol, from
    // the call that opened it until the call that closed it.
    public sealed class CalrarelTrade
    {
        public string   Symbol;
        public bool     Short;
        public double   Shares;
        public double   Entry;
        public double?  Exit;          // null while the trade is open
        public DateTime EnteredAt;
        public DateTime? ExitedAt;
        // Profit, in dollars.
        public double   Profit;
        // The Pro's own words for why it entered or exited.
        public string   Why;
        public string   Strategy;      // the Pro's own name for the trade, when it printed one
        // How far the stock ran while the trade was open.
        public double?  MaxUpPercent;
        public double?  MaxDownPercent;
        // The Pro closed this trade and opened one of the opposite kind.
        public bool     Reversed;
        public bool    TopCall;          // every call stayed in its side
        public bool    FromBroker;       // a real broker position, not reconstructed from the Pro
        // A person placed this order, not the robot.
        public bool    Person;

        public bool Open
        {
            // A trade is open exactly while it has no exit time, whatever Exit holds.
            get { return !ExitedAt.HasValue; }
        }
    }
}
