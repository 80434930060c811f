using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace valritec.Utilities
{
    /// <summary>
    /// Finds and masks blocked words in user text, as whole words and ignoring case.
    /// </summary>
    public static class ProfanityUtilities
    {
        private static readonly string[] BadWords = { "fuck", "shit", "cunt", "bitch", "asshole", "motherfucker" };

        private static readonly Regex BadWordPattern = new Regex(@"\b(" + String.Join("|", BadWords) + @")\b", RegexOptions.IgnoreCase);

        public static bool IsBadWord(string text)
        {
            return !String.IsNullOrEmpty(text) && BadWordPattern.IsMatch(text);
        }

        /// <summary>
        /// Each blocked word becomes as many asterisks as it has letters.
        /// </summary>
        public static string FilterBadWords(string text)
        {
            return BadWordPattern.Replace(text, m => new String('*', m.Length));
        }
    }
}
