namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The user's authorization to post to Twitter: the access token and its secret that the
    /// authorization (TwitterForm) gives; empty when the user has not authorized the program.
    /// </summary>
    public class SocialSettings
    {
        public string oAuthTokenTwitter { get; set; } = "";
        public string oAuthTokenSecretTwitter { get; set; } = "";
    }
}
