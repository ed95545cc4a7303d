/*
 * Logon payload carrying application id and version, an API key, user name and password.
 */
namespace DalneVia.Models
{
    internal class LogonRequest
    {
        public int applicationId { get; set; }
        public string applicationVersion { get; set; }
        public string apiKey { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }
}
