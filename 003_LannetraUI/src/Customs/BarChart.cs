/*
 * View that holds a list of ActivityDTO items in a one-way bindable Activities property, null by
 * default; it draws nothing itself and has no change callback.
 */
using Lannetra.Core.Models.Dto;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public class BarChart : View
    {
        public static readonly BindableProperty ActivitiesProperty =
            BindableProperty.Create(nameof(Activities),
                typeof(List<ActivityDTO>),
                typeof(List<ActivityDTO>),
                null,
                BindingMode.OneWay);

        public List<ActivityDTO> Activities
        {
            set => SetValue(ActivitiesProperty, value);
            get => (List<ActivityDTO>)GetValue(ActivitiesProperty);
        }
    }
}
