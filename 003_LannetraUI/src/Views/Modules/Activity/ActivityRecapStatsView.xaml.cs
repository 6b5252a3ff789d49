/*
 * Shows an activity's route on a map once the bound ActivityRecapViewModel raises a change for
 * ActivityService. Non-outdoor activities hide the map frame instead. Otherwise a background task
 * draws orange segments between consecutive location points, centres the view on the points'
 * bounding box and sizes the region from that box. Only the finished map is handed back to the
 * main thread, where it becomes the content of mainFrame.
 */
using Lannetra.Core.ViewModels.Modules.Activity;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Lannetra.UI.Customs;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Lannetra.UI.Views.Modules.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityRecapStatsView : ContentPage
    {
        public ActivityRecapStatsView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The handler is attached only when the context is an ActivityRecapViewModel, and
            // InitializeMap later casts BindingContext straight to that type.
            if (BindingContext is ActivityRecapViewModel viewModel)
            {
                viewModel.PropertyChanged += new PropertyChangedEventHandler(ActivityRecapView_PropertyChanged);
            }
        }

        private void ActivityRecapView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The map is built when ActivityService changes rather than at construction,
                // because it reads that service's Activity and location points.
                case nameof(ActivityRecapViewModel.ActivityService):
                    InitializeMap();
                    break;
            }
        }

        private void InitializeMap()
        {
            // For any field type other than Outdoor, the whole frame is hidden and no map is
            // built.
            if (!((ActivityRecapViewModel)BindingContext).ActivityService.Activity.FieldType.Equals(Core.Models.Commons.FieldType.Outdoor))
            {
                mainFrame.IsVisible = false;
                return;
            }

            Task.Run(delegate
            {
                LannetraMap map = new LannetraMap { HasScrollEnabled = true, HorizontalOptions = LayoutOptions.FillAndExpand };
                ObservableCollection<Core.Models.Dto.LocationPointDTO> locations = ((ActivityRecapViewModel)BindingContext).ActivityService.ActivityLocationPoints;

                // With no points the task returns early, so mainFrame keeps whatever content it
                // already had.
                if (locations == null || locations.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < locations.Count; i++)
                {
                    // A segment is drawn only when the current point is of type Normal, so any
                    // other point type breaks the line and leaves a gap before the next segment.
                    // Skipping index 0 keeps i - 1 valid.
                    if ((i != 0) && (locations[i].LocationPointType.Equals(Core.Models.Commons.LocationPointType.Normal)))
                    {
                        Polyline polyline = new Polyline();
                        polyline.StrokeColor = (Color)Application.Current.Resources["orange"];
                        polyline.StrokeWidth = 6;

                        polyline.Geopath.Add(new Position(locations[i - 1].Latitude, locations[i - 1].Longitude));
                        polyline.Geopath.Add(new Position(locations[i].Latitude, locations[i].Longitude));

                        map.MapElements.Add(polyline);
                    }
                }

                // These minima and maxima form the bounding box of all points, including those
                // that start no segment.
                var minLatitude = locations.Min(x => x.Latitude);
                var maxLatitude = locations.Max(x => x.Latitude);

                var minLongitude = locations.Min(x => x.Longitude);
                var maxLongitude = locations.Max(x => x.Longitude);


                // The centre is the midpoint of the box, so latitudes of 45.0 and 45.2 give 45.1.
                double centerLatitude = (minLatitude + maxLatitude) / 2;
                double centerLongitude = (minLongitude + maxLongitude) / 2;

                // The corner-to-corner distance is passed as the radius, so the shown region
                // reaches beyond the box on every side.
                var distance = Location.CalculateDistance(
                    new Location(minLatitude, minLongitude),
                    new Location(maxLatitude, maxLongitude),
                    DistanceUnits.Kilometers);

                map.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(centerLatitude, centerLongitude), Distance.FromKilometers(distance)
                ));

                // Only this content swap is sent to the main thread, while the map and polylines
                // above are built on the pooled task.
                Device.BeginInvokeOnMainThread(() => mainFrame.Content = map);
            });
        }
    }
}
