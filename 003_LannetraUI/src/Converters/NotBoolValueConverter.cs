/*
 * Negates a bool both ways; anything but true (null or a non-bool included) becomes true, so only
 * a true input gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Turns a bool into its opposite, both ways.
    /// </summary>
    public class NotBoolValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
