/*
 * Turns a boolean into display text for one-way data binding by looking up a resource key for true
 * or false. An optional "trueKey|falseKey" parameter replaces the default On and Off keys.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using jallevo.Resources;

namespace syterex.Utilities
{
    public class BoolToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var trueKey = "On";
            var falseKey = "Off";
            if (parameter != null)
            {
                var parameterString = parameter as string;
                // Both the pipe check and the split are needed before indexing values[1]; with
                // "Yes|No|Maybe" only the first two parts are used.
                if (!String.IsNullOrEmpty(parameterString) && parameterString.Contains("|"))
                {
                    var values = parameterString.Split('|');
                    trueKey = values[0];
                    falseKey = values[1];
                }
            }
            // The value must be a boxed bool, or this cast throws. A key with no resource entry is
            // shown as the key text itself.
            if ((bool)value)
                return AppResources.ResourceManager.GetString(trueKey) ?? trueKey;
            else
                return AppResources.ResourceManager.GetString(falseKey) ?? falseKey;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting text back to a boolean is not supported, so bindings using this converter
            // must be one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
