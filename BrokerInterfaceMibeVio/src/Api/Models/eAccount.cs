namespace BrokerInterfaceMibeVio.Api.Models
{
    /// <summary>
    /// One account of the account list (/v1/accounts/list). Wire names and casing.
    /// </summary>
    public class eAccount
    {
        public string accountId { get; set; }
        public string accountIdKey { get; set; }
        public string accountMode { get; set; }
        public string accountDesc { get; set; }
        public string accountName { get; set; }
        public string accountType { get; set; }
        public string institutionType { get; set; }
        public string accountStatus { get; set; }
    }
}
