using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Writes a number as text, so a bound x:Int32 can feed a property that parses its value.
    /// </summary>
    public class NumberToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
