namespace CyleNia.TIProData
{
    /// <summary>
    /// The server's answer to saving one money machine profile: <c>{"Profile": {...}}</c>.
    /// </summary>
    public class MoneyMachineProfileRoot
    {
        /// <summary>
        /// The profile as the server saved it, with its id.
        /// </summary>
        public MoneyMachineProfile Profile { get; set; }
    }
}
