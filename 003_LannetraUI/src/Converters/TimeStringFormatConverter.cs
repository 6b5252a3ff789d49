/*
 * Formats a bound TimeSpan for display and adds an hour field once the duration reaches one hour;
 * any value that is not a TimeSpan gives null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Writes a duration as h:mm:ss, or mm:ss under one hour.
    /// </summary>
    public class TimeStringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan duration))
            {
                return null;
            }
            // For example, 1 h 5 min 9 s gives 1:05:09, and 59 min 59 s gives 59:59; the hour is
            // not zero-padded.
            return duration.ToString(duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
