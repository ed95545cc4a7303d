using System.Collections.Generic;
using System.Linq;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// Small helpers for lists.
    /// </summary>
    public static class CollectionUtilities
    {
        /// <summary>
        /// True for a null or empty sequence.
        /// </summary>
        public static bool DoesNotHaveAny<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
