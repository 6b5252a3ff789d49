/*
 * Adds the French optional-field marker to a label's text for display; null, empty or non-string
 * values pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Marks a field label as optional: "Calories" becomes "Calories (facultatif)".
    /// </summary>
    public class OptionalLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A number such as 5 comes back as 5, because the as-cast turns it into null.
            return string.IsNullOrEmpty(value as string) ? value : $"{value} (facultatif)";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
