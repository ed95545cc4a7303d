// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// An order as sent to the workstation and echoed back by it. Text fields start empty, prices at
    /// zero (not given).
    /// </summary>
    public class Order
    {
        public int OrderId { get; set; }

        /// <summary>The order that must fill before this one works; 0 for none.</summary>
        public int ParentId { get; set; }

        /// <summary>"BUY" or "SELL".</summary>
        public string Action { get; set; } = "";

        public decimal TotalQuantity { get; set; }

        /// <summary>"MKT", "LMT", "STP", "STP LMT" or "TRAIL".</summary>
        public string OrderType { get; set; } = "";

        public double LmtPrice { get; set; }

        /// <summary>The stop price; for "TRAIL", the trailing distance.</summary>
        public double AuxPrice { get; set; }

        /// <summary>The current stop of a "TRAIL" order, kept up by the workstation as the price moves.</summary>
        public double TrailStopPrice { get; set; }

        /// <summary>What price a stop watches; the simulated workstation always watches the last price.</summary>
        public int TriggerMethod { get; set; }

        /// <summary>"GTC", "DAY", "GTD" ...</summary>
        public string Tif { get; set; } = "";

        /// <summary>"yyyyMMdd HH:mm:ss" and a zone: the order waits until then.</summary>
        public string GoodAfterTime { get; set; } = "";

        /// <summary>"yyyyMMdd HH:mm:ss" and a zone: a "GTD" order is cancelled then.</summary>
        public string GoodTillDate { get; set; } = "";

        public bool OutsideRth { get; set; }

        /// <summary>False holds the order in the workstation until a later order of its group transmits.</summary>
        public bool Transmit { get; set; } = true;

        /// <summary>Orders sharing a group name cancel the others when one fills.</summary>
        public string OcaGroup { get; set; } = "";

        public string Account { get; set; } = "";

        /// <summary>An allocation profile used instead of an account.</summary>
        public string FaProfile { get; set; } = "";

        public string OrderRef { get; set; } = "";

        public string OpenClose { get; set; } = "";

        internal Order Copy()
        {
            return (Order)MemberwiseClone();
        }
    }
}
