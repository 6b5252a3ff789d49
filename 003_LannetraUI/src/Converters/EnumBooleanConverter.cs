using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// True when the bound enum equals the parameter; checking the control sets the enum to the
    /// parameter, unchecking leaves it as it is.
    /// </summary>
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? parameter : Binding.DoNothing;
        }
    }
}
