namespace CyleNia.TIProData.Configuration
{
    /// <summary>
    /// One alert type that the server offers for a configuration, e.g. "NHP", new high. In a config string
    /// it is turned on with "Sh_NHP=on", and its quality filter (the least quality an alert must have to be
    /// shown) is "QNHP=value".
    /// </summary>
    public class Alert
    {
        /// <summary>
        /// The server's code for the alert type, e.g. "NHP".
        /// </summary>
        public string InternalCode { get; set; } = "";

        /// <summary>
        /// The name of the alert type, e.g. "New high".
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// What the alert's quality filter measures, shown beside its value.
        /// </summary>
        public string FilterDescription { get; set; } = "";

        /// <summary>
        /// The key that turns the alert on in a config string.
        /// </summary>
        public string ShowCode
        {
            get { return "Sh_" + InternalCode; }
        }

        /// <summary>
        /// The key of the alert's quality filter in a config string.
        /// </summary>
        public string QualityCode
        {
            get { return "Q" + InternalCode; }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
