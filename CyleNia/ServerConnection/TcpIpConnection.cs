using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// Opens TCP/IP connections to the data server. The SOCKS proxy settings are static, set from
    /// the user's options before any connection opens; with no proxy address the socket goes
    /// straight to the server.
    /// </summary>
    public static class TcpIpConnection
    {
        /// <summary>The proxy host; empty or null means no proxy.</summary>
        public static string SocksAddress { get; set; }

        /// <summary>The proxy port, as the options store it (text).</summary>
        public static string SocksPort { get; set; }

        /// <summary>The proxy user name (SOCKS 5 user/password sign-in, or the SOCKS 4 user id).</summary>
        public static string SocksUsername { get; set; }

        /// <summary>The proxy password (SOCKS 5 only).</summary>
        public static string SocksPassword { get; set; }

        private static int _socksVersion = 4;

        /// <summary>
        /// Sets the proxy protocol from the options' text: "5" means SOCKS 5, anything else SOCKS 4.
        /// </summary>
        public static void SetSocksVersion(string version)
        {
            _socksVersion = version != null && version.Trim() == "5" ? 5 : 4;
        }

        /// <summary>
        /// Opens a socket to host:port, through the proxy when one is set, and returns its stream.
        /// </summary>
        public static Stream Open(string host, int port)
        {
            int socksPort;
            bool useSocks = !string.IsNullOrWhiteSpace(SocksAddress) && int.TryParse(SocksPort, out socksPort);
            TcpClient client = new TcpClient();
            client.NoDelay = true;
            try
            {
                if (!useSocks)
                {
                    client.Connect(host, port);
                    return client.GetStream();
                }
                client.Connect(SocksAddress.Trim(), int.Parse(SocksPort));
                NetworkStream stream = client.GetStream();
                if (_socksVersion == 5)
                    Socks5(stream, host, port);
                else
                    Socks4(stream, host, port);
                return stream;
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
        }

        private static void Socks4(Stream stream, string host, int port)
        {
            // SOCKS 4 takes an IPv4 address; for a name, SOCKS 4a sends 0.0.0.1 and the name after
            // the user id.
            IPAddress address;
            bool isAddress = IPAddress.TryParse(host, out address) && address.AddressFamily == AddressFamily.InterNetwork;
            MemoryStream request = new MemoryStream();
            request.WriteByte(4);
            request.WriteByte(1);
            request.WriteByte((byte)(port >> 8));
            request.WriteByte((byte)port);
            byte[] ip = isAddress ? address.GetAddressBytes() : new byte[] { 0, 0, 0, 1 };
            request.Write(ip, 0, 4);
            byte[] user = Encoding.ASCII.GetBytes(SocksUsername ?? "");
            request.Write(user, 0, user.Length);
            request.WriteByte(0);
            if (!isAddress)
            {
                byte[] name = Encoding.ASCII.GetBytes(host);
                request.Write(name, 0, name.Length);
                request.WriteByte(0);
            }
            stream.Write(request.ToArray(), 0, (int)request.Length);
            byte[] reply = ReadExactly(stream, 8);
            if (reply[1] != 90)
                throw new IOException("The SOCKS 4 proxy refused the connection (code " + reply[1] + ").");
        }

        private static void Socks5(Stream stream, string host, int port)
        {
            bool withPassword = !string.IsNullOrEmpty(SocksUsername);
            // Offers "no sign-in", and user/password when a user name is set.
            byte[] greeting = withPassword ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 };
            stream.Write(greeting, 0, greeting.Length);
            byte[] choice = ReadExactly(stream, 2);
            if (choice[1] == 2)
            {
                byte[] user = Encoding.UTF8.GetBytes(SocksUsername ?? "");
                byte[] password = Encoding.UTF8.GetBytes(SocksPassword ?? "");
                MemoryStream auth = new MemoryStream();
                auth.WriteByte(1);
                auth.WriteByte((byte)user.Length);
                auth.Write(user, 0, user.Length);
                auth.WriteByte((byte)password.Length);
                auth.Write(password, 0, password.Length);
                stream.Write(auth.ToArray(), 0, (int)auth.Length);
                if (ReadExactly(stream, 2)[1] != 0)
                    throw new IOException("The SOCKS 5 proxy refused the user name or password.");
            }
            else if (choice[1] != 0)
            {
                throw new IOException("The SOCKS 5 proxy accepts none of the offered sign-in methods.");
            }
            byte[] name = Encoding.ASCII.GetBytes(host);
            MemoryStream request = new MemoryStream();
            request.Write(new byte[] { 5, 1, 0, 3, (byte)name.Length }, 0, 5);
            request.Write(name, 0, name.Length);
            request.WriteByte((byte)(port >> 8));
            request.WriteByte((byte)port);
            stream.Write(request.ToArray(), 0, (int)request.Length);
            byte[] reply = ReadExactly(stream, 4);
            if (reply[1] != 0)
                throw new IOException("The SOCKS 5 proxy refused the connection (code " + reply[1] + ").");
            // The bound address that follows is read and dropped: IPv4, a name, or IPv6, then the port.
            int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReadExactly(stream, 1)[0];
            ReadExactly(stream, addressLength + 2);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                    throw new IOException("The proxy closed the connection.");
                done += read;
            }
            return buffer;
        }
    }
}
