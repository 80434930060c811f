/*
 * Escapes &, <, > and double quotes in a string as entities.
 */
using System;

namespace jallevo.Utilities
{
    public static class ExtensionMethods
    {
        // Replace special characters with escape sequences.
        public static string EscapeString(this string original)
        {
            // Ampersands go first so those in later entities aren't escaped again.
            string escapedString = original.Replace("&", "&amp;");
            escapedString = escapedString.Replace(">", "&gt;");
            escapedString = escapedString.Replace("<", "&lt;");
            escapedString = escapedString.Replace("\"", "&quot;");
            return escapedString;
        }
    }
}
