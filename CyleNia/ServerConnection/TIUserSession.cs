using System;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// The signed-in user's session, shared by every part: the login sets the user name and
    /// password, and the market-data logon adds its token and session id.
    /// </summary>
    public static class TIUserSession
    {
        /// <summary>The user name of the current login.</summary>
        public static string UserName { get; set; }

        /// <summary>The password of the current login.</summary>
        public static string Password { get; set; }

        /// <summary>The session id the market-data logon returned.</summary>
        public static string Id { get; set; }

        /// <summary>The access token of the market-data logon.</summary>
        public static string Token { get; set; }

        /// <summary>When Token was received, in server time; null when there is none.</summary>
        public static DateTime? TokenDateTime { get; set; }

        /// <summary>The token the data server's login reply carries, when it sends one.</summary>
        public static string TokenNew { get; set; }
    }
}
