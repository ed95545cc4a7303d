/*
 * Carries two settable strings: an endpoint and its content.
 */
using System;

namespace BrokerInterfaceMibeVio.Api
{
    public class LogData
    {
        public LogData() { }

        public String endpoint { get; set; }
        public String content { get; set; }
    }
}
