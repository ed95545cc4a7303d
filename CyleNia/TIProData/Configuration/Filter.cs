namespace CyleNia.TIProData.Configuration
{
    /// <summary>
    /// One filter that the server offers for a configuration, e.g. "FCP", change from the close in percent.
    /// In a config string it appears as a minimum ("MinFCP=5") and a maximum ("MaxFCP=15"), and its value
    /// in a row is the column "c_" + InternalCode.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// The server's code for the filter, e.g. "FCP".
        /// </summary>
        public string InternalCode { get; set; } = "";

        /// <summary>
        /// The short name of the filter, e.g. "Change from Close".
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// The name with its unit, as lists show it, e.g. "Change from the Close (%)".
        /// </summary>
        public string LongDescription { get; set; } = "";

        /// <summary>
        /// The unit of the filter's values: "$", "%", "" or another word.
        /// </summary>
        public string Units { get; set; } = "";

        /// <summary>
        /// The key of the filter's minimum in a config string.
        /// </summary>
        public string MinCode
        {
            get { return "Min" + InternalCode; }
        }

        /// <summary>
        /// The key of the filter's maximum in a config string.
        /// </summary>
        public string MaxCode
        {
            get { return "Max" + InternalCode; }
        }

        public override string ToString()
        {
            return LongDescription;
        }
    }
}
