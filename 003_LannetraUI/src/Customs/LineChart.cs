/*
 * Defines a Xamarin.Forms view that exposes a bindable list of activity records, so the list can
 * be supplied through data binding.
 */
using Lannetra.Core.Models.Dto;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public class LineChart : View
    {
        public static readonly BindableProperty ActivitiesProperty = BindableProperty.Create(nameof(Activities), typeof(List<ActivityDTO>), typeof(List<ActivityDTO>), default(List<ActivityDTO>));

        /// <summary>
        /// Reads and writes go through the bindable property store, so bound values flow in; until
        /// set, the list is null.
        /// </summary>
        public List<ActivityDTO> Activities { get => (List<ActivityDTO>)GetValue(ActivitiesProperty); set => SetValue(ActivitiesProperty, value); }

        public LineChart()
        {
        }
    }
}
