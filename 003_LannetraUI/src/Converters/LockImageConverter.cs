using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Gives the lock button its icon: a closed padlock while the screen is locked, an open one
    /// otherwise.
    /// </summary>
    public class LockImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value is bool isLocked && isLocked ? "lock" : "unlock";
            return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString($"resource://Lannetra.UI.Assets.Icons.{icon}.svg");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
