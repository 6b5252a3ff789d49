/*
 * Stripes CollectionView rows by position. The item's index in the view's ItemsSource picks the
 * color: even positions get the theme background and odd ones are transparent.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Lannetra.UI.Converters
{
    public class IndexToColorConverter : IValueConverter
    {
        private readonly Color OddColor = Color.Transparent;
        /// <summary>
        /// The theme is read once, when the converter is created, so a later theme change does not
        /// alter this color.
        /// </summary>
        private readonly Color EvenColor = Application.Current.RequestedTheme == OSAppTheme.Dark ? (Color)Application.Current.Resources["darkThemeBg"] : Color.White;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collectionView = parameter as CollectionView;
            // The parameter must be the CollectionView. IndexOf scans the items in order, so
            // position 0 is even. A missing item gives -1, and -1 % 2 is -1, so it gets OddColor.
            return (collectionView.ItemsSource.Cast<object>().IndexOf(value) % 2 == 0) ? EvenColor : OddColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
