using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Finding items of a list that match, telling at the same time whether there were any.
    /// </summary>
    public static class AutoTradeExtensions
    {
        /// <summary>
        /// The first item that matches; false (and the type's default) when none does.
        /// </summary>
        public static bool TryFind<T>(this IEnumerable<T> items, Func<T, bool> match, out T found)
        {
            foreach (T item in items ?? Enumerable.Empty<T>())
            {
                if (match(item))
                {
                    found = item;
                    return true;
                }
            }
            found = default(T);
            return false;
        }

        /// <summary>
        /// Every item that matches, in order; false (and an empty list) when none does.
        /// </summary>
        public static bool TryFindAll<T>(this IEnumerable<T> items, Func<T, bool> match, out List<T> found)
        {
            found = (items ?? Enumerable.Empty<T>()).Where(match).ToList();
            return found.Count > 0;
        }
    }
}
