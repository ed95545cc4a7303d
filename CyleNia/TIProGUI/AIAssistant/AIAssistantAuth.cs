using CyleNia.ServerConnection;

namespace CyleNia.TIProGUI.AIAssistant
{
    /// <summary>
    /// The sign-in token the AI assistant is asked with: the session's token from the login.
    /// </summary>
    public static class AIAssistantAuth
    {
        /// <summary>
        /// True when the session has a token for the assistant. The login gives it; without one
        /// there is nothing to fetch it from, so the assistant stays unavailable.
        /// </summary>
        public static bool EnsureToken()
        {
            return !string.IsNullOrEmpty(TIUserSession.TokenNew);
        }
    }
}
