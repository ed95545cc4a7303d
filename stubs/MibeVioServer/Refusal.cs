// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;

namespace MibeVioServer
{
    /// <summary>
    /// A request the API turns down, with the error code and message that its XML error body
    /// carries.
    /// </summary>
    public sealed class Refusal : Exception
    {
        public Refusal(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
