namespace CyleNia.TIProData
{
    /// <summary>Raised by the LoginManager when the server reports the notification counts. May run on any thread.</summary>
    public delegate void UserNotificationsUpdate(LoginManager source, UserNotificationsArgs args);
}
