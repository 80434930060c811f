/*
 * Maps a bound value to Visibility: a non-empty string shows the element, while null, empty or
 * non-string values collapse it; Reversed flips this, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace syterex.Utilities {
    public class StrLenToVisibilityConverter : IValueConverter {
        public bool Reversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            string val = value as string;
            bool show = false;

            if (val == null || val.Length == 0) {
                show = false;
            }
            else {
                show = true;
            }

            // Applied after the emptiness test, so with Reversed an empty or null value gives
            // Visible.
            if (Reversed) {
                show = !show;
            }

            return show ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
