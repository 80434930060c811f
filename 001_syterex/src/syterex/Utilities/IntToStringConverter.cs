/*
 * Binding converter that picks a singular or plural resource string from an integer, optionally
 * upper-cased; it converts one way only.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;
using Telerik.Windows.Controls;

#endregion

namespace syterex.Utilities
{
    public class IntToStringConverter : IValueConverter
    {
        public bool AllCaps { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string oneKey = "One";
            string moreKey = "More";
            // A parameter like "Like|Likes" overrides the default keys One and More. Without a '|'
            // it is ignored, and only the first two parts are used.
            if(parameter != null)
            {
                var s = parameter as String;
                if(!String.IsNullOrEmpty(s))
                {
                    if(s.Contains("|"))
                    {
                        var keys = s.Split('|');
                        oneKey = keys[0];
                        moreKey = keys[1];
                    }
                }
            }

            String retValue = "";
            // Counts of 1 or less, including 0 and negatives, use the singular key; the value must
            // be a boxed int.
            if((int) value <= 1)
            {
                // A missing resource falls back to the key itself, e.g. value 3 with "Like|Likes"
                // shows "Likes" if no such resource exists.
                retValue = jallevo.Resources.AppResources.ResourceManager.GetString(oneKey)
                       ?? oneKey;
            }
            else
            {
                retValue = jallevo.Resources.AppResources.ResourceManager.GetString(moreKey)
                       ?? moreKey;
            }

            if(AllCaps)
            {
                return retValue.ToUpper();
            }

            return retValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
