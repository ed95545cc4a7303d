/*
 * Pairs a symbol name with a ManualResetEvent that starts signaled, so waiters pass until it is
 * reset.
 */
using System;
using System.Threading;

namespace BrokerInterfaceMibeVio.Api
{
    public class Symbol
    {
        public Symbol(String name)
        {
            this.Name = name;
        }

        public String Name { get; set; }
        public ManualResetEvent manualResetEvent = new ManualResetEvent(true);
    }
}
