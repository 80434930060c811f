/*
 * Shortens a nullable count for display, with one decimal and an "m" or "k" suffix above a million
 * or a thousand; null gives an empty string.
 */
namespace valritec.Utilities
{
    public static class StringUtilities
    {
        public static string FormatNumberForDisplay(this long? value)
        {
            if (value == null)
                return "";

            var val = (double)(value);
            string displayAppend = null;

            // The thresholds are strict: 1000 prints "1000", 1500 prints "1.5k" and 2500000 prints
            // "2.5m".
            if (val > 1000000)
            {
                val /= 1000000;
                displayAppend = "m";
            }
            else if (val > 1000)
            {
                val /= 1000;
                displayAppend = "k";
            }

            if(displayAppend != null)
                return string.Format("{0:0.0}{1}", val, displayAppend);
            
           return string.Format("{0}", (int)val);
        }
    }
}
