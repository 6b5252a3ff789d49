// Stand-in for the Xamarin.CommunityToolkit.Converters the app uses: IsNullOrEmptyConverter,
// IsNotNullOrEmptyConverter (null or an empty string) and ByteArrayToImageSourceConverter.
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class IsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null || (value is string text && text.Length == 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value == null || (value is string text && text.Length == 0));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a byte array gives null here, whereas the Toolkit's converter
        /// throws an ArgumentException for it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is byte[] bytes ? ImageSource.FromStream(() => new MemoryStream(bytes)) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
