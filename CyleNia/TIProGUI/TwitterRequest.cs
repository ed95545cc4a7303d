using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Requests to Twitter.
    /// </summary>
    public static class TwitterRequest
    {
        /// <summary>
        /// The message for the user about a failed request: what went wrong, and, when the user
        /// had authorized the program before, that the authorization may need to be renewed.
        /// </summary>
        public static string ProcessError(Exception exception, SocialSettings settings)
        {
            string message = "Twitter could not be reached" + (exception == null ? "." : ": " + exception.Message);
            if (settings != null && !string.IsNullOrEmpty(settings.oAuthTokenTwitter))
            {
                message += " If this keeps happening, authorize the program again in the options.";
            }
            return message;
        }
    }
}
