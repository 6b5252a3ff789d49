/*
 * Picks a connection status icon from a bool: false gives an alert icon and true a check icon. On
 * Android the icons are embedded resources, and on other platforms they are bundled image files
 * loaded by name. Non-bool values yield null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    public class SSOTabStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool connected = (bool)value;
                if (!connected)
                {
                    // Any platform other than Android, including iOS, resolves the file name
                    // through its own image loading.
                    if (Device.RuntimePlatform == Device.Android)
                        return ImageSource.FromResource("Lannetra.UI.Assets.Icons.alert.png");
                    else
                        return ImageSource.FromFile("alert_ios.png");
                }
                else
                {
                    if (Device.RuntimePlatform == Device.Android)
                        return ImageSource.FromResource("Lannetra.UI.Assets.Icons.check.png");
                    else
                        return ImageSource.FromFile("check_ios.png");
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
