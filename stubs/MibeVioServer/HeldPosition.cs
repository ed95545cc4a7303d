// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;

namespace MibeVioServer
{
    /// <summary>
    /// A position of an account: shares held (negative when short) at an average cost, the order
    /// that opened it and when, and the profit its closing fills took today.
    /// </summary>
    public sealed class HeldPosition
    {
        public long Id { get; set; }
        public string Symbol { get; set; }
        public int Quantity { get; set; }
        public decimal Cost { get; set; }
        public long OpeningOrder { get; set; }
        public DateTime Acquired { get; set; }
        public decimal Realized { get; set; }
    }
}
