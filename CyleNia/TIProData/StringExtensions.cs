using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Small helpers for text.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the text has something besides white space.
        /// </summary>
        public static bool HasValue(this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// True for null, empty or white-space text.
        /// </summary>
        public static bool DoesNotHaveValue(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Ordinal comparison that ignores letter case; two nulls are equal.
        /// </summary>
        public static bool EqualsIgnoreCase(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
