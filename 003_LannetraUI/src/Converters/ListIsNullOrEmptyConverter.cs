/*
 * Tells a binding whether a bound sequence is empty: null or any value that is not an IEnumerable
 * counts as empty, and one MoveNext on a fresh enumerator decides the rest.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// True when the list is null or holds no item.
    /// </summary>
    public class ListIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string is an IEnumerable too, so "" gives true and "a" gives false.
            return !(value is IEnumerable list) || !list.GetEnumerator().MoveNext();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
