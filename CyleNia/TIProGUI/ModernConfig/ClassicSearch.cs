using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.ModernConfig
{
    /// <summary>The search of the classic configuration window.</summary>
    public static class ClassicSearch
    {
        /// <summary>
        /// True when every word of the term is found (ignoring case) in one of the texts.
        /// </summary>
        public static bool MatchesOrContains(string term, IEnumerable<string> texts)
        {
            string[] words = (term ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> candidates = (texts ?? Enumerable.Empty<string>()).Where(t => !string.IsNullOrEmpty(t)).ToList();
            return words.All(word => candidates.Any(text => text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}
