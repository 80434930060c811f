/*
 * Maps a bound collection of VineTimelineComment items to Visible when it holds at least one
 * comment, and to Collapsed otherwise; the mapping works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using valritec.Models;
using System.Collections.ObjectModel;

namespace syterex.Utilities
{
    public class CollectionToVisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value returns null rather than a Visibility.
            if (value == null)
                return null;

            // Any other type, such as a different collection type, fails the cast and yields
            // Collapsed.
            var commentsCollection = value as ObservableCollection<VineTimelineComment>;
            if (commentsCollection != null && commentsCollection.Count != 0)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
