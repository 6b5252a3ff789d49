/*
 * Numbers a lap in reverse list order. The parameter must be a Binding whose source is the
 * CollectionView bound to an ActivityViewModel, and the lap is looked up in that model's Laps. Any
 * other input gives -1.
 */
using Lannetra.Core.Models.Dto;
using Lannetra.Core.ViewModels.Modules.Activity;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    public class CollectionViewIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Binding binding && value is LapDTO lap)
            {
                if (binding.Source is CollectionView collectionView && collectionView.BindingContext is ActivityViewModel vm)
                {
                    // Counts down from the end: with 5 laps, index 0 shows 5 and index 4 shows 1.
                    // A lap missing from Laps gets IndexOf -1, so it shows Count + 1.
                    return vm.Laps.Count - vm.Laps.IndexOf(lap);
                }
            }

            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
