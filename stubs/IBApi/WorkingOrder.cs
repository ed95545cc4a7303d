// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// An order the simulated workstation holds, with its state.
    /// </summary>
    internal class WorkingOrder
    {
        /// <summary>The client id of the connection that placed it; its state goes to that client id.</summary>
        public int ClientId { get; set; }

        public Contract Contract { get; set; }

        public Order Order { get; set; }

        /// <summary>"Staged" (not transmitted yet, never reported), "PreSubmitted", "Submitted", "Filled" or "Cancelled".</summary>
        public string Status { get; set; }

        public int PermId { get; set; }

        public decimal Filled { get; set; }

        public double AvgFillPrice { get; set; }

        /// <summary>A stop-limit order whose stop has been reached works as a limit order.</summary>
        public bool StopTriggered { get; set; }

        public bool IsBuy => Order.Action == "BUY";

        public bool IsWorking => Status == "PreSubmitted" || Status == "Submitted";
    }
}
