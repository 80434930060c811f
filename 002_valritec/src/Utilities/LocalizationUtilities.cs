/*
 * Small UI helpers for localized layouts: choosing the language code for the current UI culture,
 * exchanging the content of two text runs, and shifting an element's left margin by a number held
 * as a string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace valritec.Utilities
{
    public static class LocalizationUtilities
    {
        public static string DetermineLanguageCode()
        {
            var languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            // Bug in WP7 - CurrentUICulture.TwoLetterISOLanguageName returns "zh"
            // instead of zh-Hans and zh-TW for simplified and traditional chinese
            if (languageCode.Contains("zh"))
                languageCode = CultureInfo.CurrentUICulture.ToString();

            // For any language other than the "zh" case, this is the two-letter name alone.
            return languageCode;
        }

        /// <summary>
        /// Text and font weight are exchanged together, with the second run's values held in
        /// temporaries before they are overwritten.
        /// </summary>
        public static void SwapStrings(Run firstString, Run secondString)
        {
            var tempString = secondString.Text;
            var tempWeight = secondString.FontWeight;

            secondString.Text = firstString.Text;
            secondString.FontWeight = firstString.FontWeight;

            firstString.Text = tempString;
            firstString.FontWeight = tempWeight;
        }

        public static void AdjustLeftMargin(string leftOffsetValue, FrameworkElement element)
        {
            // Null, empty and "0" leave the margin as it is; any other value goes to int.Parse,
            // which throws if it is not a whole number.
            if (!string.IsNullOrEmpty(leftOffsetValue) && leftOffsetValue != "0")
            {
                // Margin is a Thickness struct, so it is copied, changed and assigned back; the
                // top, right and bottom values are kept.
                var margin = element.Margin;
                margin.Left = int.Parse(leftOffsetValue);
                element.Margin = margin;
            }
        }


    }
}
