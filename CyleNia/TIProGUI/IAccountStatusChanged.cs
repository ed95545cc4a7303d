namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window told when the account status (login, demo, paid) changes.
    /// </summary>
    public interface IAccountStatusChanged
    {
        void onAccountStatusChanged();
    }
}
