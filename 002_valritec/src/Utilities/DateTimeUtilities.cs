/*
 * Turns an elapsed TimeSpan into a localized "N unit ago" phrase, using only the largest unit that
 * is not zero and picking the singular or plural resource word for it.
 */
using jallevo.Resources;
using System;

namespace valritec.Utilities
{
    public static class DateTimeUtilities
    {
        public static String FriendlyTime(TimeSpan timeDiff)
        {
            String friendlyTime = String.Empty;

            // Spans of 120 seconds or less, negative ones included, return the just-now text
            // alone, with no "ago" suffix appended.
            if (timeDiff.TotalSeconds <= 120)
                return AppResources.TimeJustNow;

            // Days counts whole days only, so 47 hours gives "1" plus the Day resource and 49
            // hours gives "2" plus Days; hours and minutes below the chosen unit are dropped.
            if (timeDiff.Days == 1)
            {
                friendlyTime = timeDiff.Days + " " + AppResources.Day;
            }
            else if (timeDiff.Days > 1)
            {
                friendlyTime = timeDiff.Days + " " + AppResources.Days;
            }
            else if (timeDiff.Hours == 1)
            {
                friendlyTime = timeDiff.Hours + " " + AppResources.Hour;
            }
            else if (timeDiff.Hours > 1)
            {
                friendlyTime = timeDiff.Hours + " " + AppResources.Hours;
            }
            else if (timeDiff.Minutes == 1)
            {
                friendlyTime = timeDiff.Minutes + " " + AppResources.Minute;
            }
            else if (timeDiff.Minutes > 1)
            {
                friendlyTime = timeDiff.Minutes + " " + AppResources.Minutes;
            }
            else
            {
                friendlyTime = (60 - timeDiff.Seconds) + " " + AppResources.Seconds;
            }

            return friendlyTime + " " + AppResources.Ago;
        }
    }
}
