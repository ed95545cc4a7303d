using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Hashtags of the posts the program offers to send ("#stockmarket").
    /// </summary>
    public static class TwitterHelper
    {
        /// <summary>
        /// The hashtags in a text ("#a #b, #c" gives #a, #b and #c): its words that are valid
        /// hashtags, each once, in order.
        /// </summary>
        public static List<string> HashtagsParser(string text)
        {
            return (text ?? "")
                .Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(ValidateHashtag)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// True for a hashtag: "#" and then letters, digits and underscores, not digits alone.
        /// </summary>
        public static bool ValidateHashtag(string hashtag)
        {
            if (string.IsNullOrEmpty(hashtag) || hashtag.Length < 2 || hashtag[0] != '#')
            {
                return false;
            }
            string tag = hashtag.Substring(1);
            return tag.All(c => char.IsLetterOrDigit(c) || c == '_') && !tag.All(char.IsDigit);
        }
    }
}
