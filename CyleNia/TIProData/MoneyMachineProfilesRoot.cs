using System.Collections.Generic;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The server's answer to a request for all of a user's money machine profiles:
    /// <c>{"Profiles": [{...}, ...]}</c>. GlobalDataSettings holds the last one loaded.
    /// </summary>
    public class MoneyMachineProfilesRoot
    {
        /// <summary>
        /// The profiles, in the server's order.
        /// </summary>
        public List<MoneyMachineProfile> Profiles { get; set; } = new List<MoneyMachineProfile>();
    }
}
