namespace CyleNia.TIProData
{
    /// <summary>
    /// The state of the login, as the data server reports it in answer to the login.
    /// The parts also name the signed-in state Good, OKAY, OK, CONNECTED, Connected, Online,
    /// Authorized, TIPro, Premium and AVAILABLE: each caller tests it where it means "signed in
    /// with a live account" (and then tells demo and paid services apart by other means), so
    /// these are other names of GoodAccount. DISABLED, on which the market-data feed is dropped,
    /// is the account that may no longer be used: another name of ExpiredAccount.
    /// </summary>
    public enum AccountStatus
    {
        /// <summary>No answer to a login yet: not connected, or waiting for the server.</summary>
        Waiting,
        /// <summary>Signed in.</summary>
        GoodAccount,
        /// <summary>The user name is known but the password is wrong.</summary>
        PasswordNotMatch,
        /// <summary>The user name is not known.</summary>
        UsernameNotMatch,
        /// <summary>The user is signed in elsewhere, and this login was refused.</summary>
        AlreadyConnected,
        /// <summary>The account has expired.</summary>
        ExpiredAccount,
        /// <summary>A test drive that has not started yet (see AccountStatusArgs.testDriveStartDate).</summary>
        FutureTestDrive,

        Good = GoodAccount,
        OKAY = GoodAccount,
        OK = GoodAccount,
        CONNECTED = GoodAccount,
        Connected = GoodAccount,
        Online = GoodAccount,
        Authorized = GoodAccount,
        TIPro = GoodAccount,
        Premium = GoodAccount,
        AVAILABLE = GoodAccount,
        DISABLED = ExpiredAccount,
    }
}
