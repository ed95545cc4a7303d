namespace CyleNia.TIProGUI
{
    /// <summary>
    /// How the user signs in: through a social app, with the program's own user name and
    /// password (TIPRO), or not chosen yet (NONE). LoginSettings keeps the choice.
    /// </summary>
    public enum Logins
    {
        FACEBOOK = 0,
        GOOGLE = 1,
        TWITTER = 2,
        TIPRO = 3,
        NONE = 4,
        GOOGLE_DISCONNECTED = 5
    }
}
