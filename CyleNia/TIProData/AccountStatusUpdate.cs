namespace CyleNia.TIProData
{
    /// <summary>Raised by the LoginManager when the server reports the account status. May run on any thread.</summary>
    public delegate void AccountStatusUpdate(LoginManager source, AccountStatusArgs args);
}
