/*
 * Logon result holding a token, the user name and a session id.
 */
namespace DalneVia.Models
{
    internal class TokenResponse
    {
        public string Token { get; set; }

        public string UserName { get; set; }

        public string SessionId { get; set; }
    }
}
