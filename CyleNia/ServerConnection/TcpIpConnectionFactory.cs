using System.IO;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// Reaches the data server over a plain TCP/IP socket, through the SOCKS proxy when one is set
    /// on TcpIpConnection.
    /// </summary>
    public class TcpIpConnectionFactory : IConnectionFactory
    {
        private readonly string _hostName;
        private readonly int _port;

        public TcpIpConnectionFactory(string hostName, int port)
        {
            _hostName = hostName;
            _port = port;
        }

        public bool UsesHTTP()
        {
            return false;
        }

        public bool UsesSocks()
        {
            return true;
        }

        public Stream Connect()
        {
            return TcpIpConnection.Open(_hostName, _port);
        }

        public override string ToString()
        {
            return _hostName + ":" + _port;
        }
    }
}
