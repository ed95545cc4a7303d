using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CyleNia.TIProGUI.AIAssistant
{
    /// <summary>
    /// What the assistant's sign-in token (a JSON web token) says about the user.
    /// </summary>
    public static class AssistantEndpoint
    {
        /// <summary>
        /// The user's first name from the token's claims (given_name or first_name), or null when
        /// the token has none or is not a JSON web token.
        /// </summary>
        public static string FirstNameFromToken(string token)
        {
            string[] parts = (token ?? "").Split('.');
            if (parts.Length < 2)
                return null;
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                return (string)(claims["given_name"] ?? claims["first_name"]);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
