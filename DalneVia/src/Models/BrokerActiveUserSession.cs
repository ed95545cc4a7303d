/*
 * Records which instance holds a user's session, with its creation and last-update times.
 */
using System;

namespace DalneVia.Models
{
    public class BrokerActiveUserSession
    {
        public string UserName { get; set; }
        public string Instance { get; set; }
        public DateTime CreatedWhen { get; set; }
        public DateTime UpdatedWhen { get; set; }
    }
}
