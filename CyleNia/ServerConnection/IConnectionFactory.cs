using System.IO;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// One way to reach the data server, as named by a CONNECTION node of the config. Each call to
    /// Connect opens a new connection and hands back its byte stream.
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>True when the connection goes over HTTP, where HttpConnection.Timeout applies.</summary>
        bool UsesHTTP();

        /// <summary>True when the connection is a plain socket, which the SOCKS proxy settings apply to.</summary>
        bool UsesSocks();

        /// <summary>Opens a new connection to the server; throws when it cannot be reached.</summary>
        Stream Connect();
    }
}
