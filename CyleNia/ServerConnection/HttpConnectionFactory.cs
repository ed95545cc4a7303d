using System.IO;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// Reaches the data server through an HTTP tunnel at a URL (see HttpConnection).
    /// </summary>
    public class HttpConnectionFactory : IConnectionFactory
    {
        private readonly string _url;

        public HttpConnectionFactory(string url)
        {
            _url = url;
        }

        public bool UsesHTTP()
        {
            return true;
        }

        public bool UsesSocks()
        {
            return false;
        }

        public Stream Connect()
        {
            return new HttpConnection(_url);
        }

        public override string ToString()
        {
            return _url;
        }
    }
}
