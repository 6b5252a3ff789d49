/*
 * Colors a view by a drag flag: true gives the application's "red" resource, and false or null
 * gives white.
 */
using System;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    public class DragColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The nullable cast accepts null, but a non-bool value throws InvalidCastException.
            var boolValue = (bool?)value;
            return boolValue == true ? Application.Current.Resources["red"] : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
