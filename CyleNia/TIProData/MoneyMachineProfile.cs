using System;
using Newtonsoft.Json.Linq;

namespace CyleNia.TIProData
{
    /// <summary>
    /// A money machine profile as the server stores it: a named set of money machine settings for one
    /// account. The settings themselves are a JSON object (MoneyMachineSettingsClass in the money machine),
    /// read back with <c>JsonConvert.DeserializeObject&lt;...&gt;(profile.Settings.ToString())</c>.
    /// </summary>
    public class MoneyMachineProfile
    {
        /// <summary>
        /// The server's id of the profile.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The user the profile belongs to; -1 for the profiles every user is given.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// The internal code of the broker of the account.
        /// </summary>
        public string Broker { get; set; }

        /// <summary>
        /// The account the profile trades, as MoneyMachineManager sends it.
        /// </summary>
        public string UserAccountId { get; set; }

        /// <summary>
        /// The profile's name, unique among the user's profiles.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// A longer text about the profile.
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// True for the profile that is loaded when none is chosen.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// The money machine settings, as a JSON object.
        /// </summary>
        public JToken Settings { get; set; }

        /// <summary>
        /// When the profile was made.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// When the profile was last saved.
        /// </summary>
        public DateTime Updated { get; set; }
    }
}
