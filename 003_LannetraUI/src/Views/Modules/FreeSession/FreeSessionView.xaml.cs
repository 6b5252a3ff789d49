/*
 * Shows a free workout session page and, for outdoor sessions, a map that follows the user. The
 * constructor builds the map only when the view model reports an outdoor session. It centres the
 * map first on the cached location, then on a fresh reading. OnBindingContextChanged subscribes to
 * the view model's location list and its back-button event. Each single added point recentres the
 * map and draws an orange segment from the previous point. OnAppearing supplies default metric
 * rows when no shared parameters exist.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.ViewModels.Modules.FreeSession;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.FreeSession
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeSessionView : ContentPage
    {
        /// <summary>
        /// Created only for outdoor sessions and null otherwise; every use of it sits behind an
        /// IsOutside check.
        /// </summary>
        private readonly Map map;
        /// <summary>
        /// Keeps the view model's location list so the page can react to each recorded point;
        /// assigned only for outdoor sessions.
        /// </summary>
        private ObservableCollection<LocationPointDTO> SessionPoints;
        private int zoomLevel;
        public FreeSessionView()
        {
            InitializeComponent();
            // Stored zoom factor, 7 when none has been saved. WithZoom divides the span by it, so
            // the 0.01 degree span becomes about 0.0014 degrees.
            zoomLevel = Preferences.Get("ZoomLevel", 7);
            // Relies on the binding context already being set when InitializeComponent returns; if
            // it is not, no map is built.
            if (BindingContext is FreeSessionViewModel vm && vm.IsOutside)
            {
                // Mappe ville utilisateur
                var position = new Position(Context.Instance.UserCurrentLocation.Latitude, Context.Instance.UserCurrentLocation.Longitude);
                var mapSpan = new MapSpan(position, 0.01, 0.01).WithZoom(zoomLevel);
                map = new Map(mapSpan)
                {
                    HasScrollEnabled = true,
                    HasZoomEnabled = false,
                    IsShowingUser = true
                };
                // Inserted at index 0 so the map is the grid's first child and the other children
                // draw over it.
                GridEl.Children.Insert(0, map);
                map.MoveToRegion(mapSpan);
                // On défini l'utilisateur comme curseur de ville
                Task.Run(async () =>
                {
                    // The first centring uses the cached location; this background fix then
                    // recentres on a fresh reading, if there is one, marshalled back to the main
                    // thread because map calls must run on the UI thread.
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));
                    if (location != null)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            map.MoveToRegion(new MapSpan(
                                new Position(location.Latitude, location.Longitude), 0.01, 0.01).WithZoom(zoomLevel));
                        });
                });
                

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Shared parameters win when present. Otherwise an indoor session gets two heart-rate
            // rows and an outdoor one gets eight rows, each showing "-" until the view model fills
            // in values.
            if (BindingContext is FreeSessionViewModel vm)
                vm.SessionParams = Context.Instance.FreeSessionParams ?? (!vm.IsOutside ? new ObservableListCollection<ActivityParams>() {
                            new ActivityParams() { Key = "bpm", Name = "BPM inst.", Value = "-" },
                            new ActivityParams() { Key = "bpmAvg", Name = "BPM moy. séance", Value = "-" },
                        } : new ObservableListCollection<ActivityParams>() {
                            new ActivityParams() { Key = "speedAvg", Name = "Allure exerc. (min/km)", Value = "-" },
                            new ActivityParams() { Key = "bpm", Name = "BPM inst.", Value = "-" },
                            new ActivityParams() { Key = "bpmAvg1", Name = "BPM moy. exer.", Value = "-" },
                            new ActivityParams() { Key = "speed", Name = "Vit. inst. (km/h)", Value = "-" },
                            new ActivityParams() { Key = "distance", Name = "Distance séance (km)", Value = "-" },
                            new ActivityParams() { Key = "duration", Name = "Durée séance", Value = "-" },
                            new ActivityParams() { Key = "bpmAvg", Name = "BPM moy. séance", Value = "-" },
                            new ActivityParams() { Key = "pace", Name = "Allure séance (min/km)", Value = "-" },
                        });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // On ecoute la collection en cas d'ajout
            var vm = (FreeSessionViewModel)BindingContext;
            // The cast expects a FreeSessionViewModel. Only outdoor sessions watch the location
            // list, matching the map being built only for them.
            if (vm.IsOutside)
            {
                SessionPoints = vm.SessionLocations;
                SessionPoints.CollectionChanged += FreeSessionActivityStatusChanged;
            }

           // On ecoute pour le back button 
            vm.HasBackButtonChanged += FreeSessionHasBackButtonChanged;
        }

        protected override bool OnBackButtonPressed()
        {
            // Any status other than NOT_STARTED swallows the hardware back button, so a running or
            // paused session cannot be left this way.
            if (BindingContext is FreeSessionViewModel vm && vm.ActivityStatus != FreeSessionActivityStatus.NOT_STARTED)
                return true;
            else
                return base.OnBackButtonPressed();
        }

        private void FreeSessionActivityStatusChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var points = ((FreeSessionViewModel)BindingContext).SessionLocations;
            // Only an event adding exactly one item yields a point. Removals, resets and
            // multi-item additions leave it null, and the handler then does nothing.
            var modifiedItem = e.NewItems != null && e.NewItems.Count == 1 ? e.NewItems[0] as LocationPointDTO : null;
            if (modifiedItem != null && BindingContext is FreeSessionViewModel vm && vm.IsOutside)
            {
                // On deplace le curseur de ville sur l'utilisateur
                var position = new Position(modifiedItem.Latitude, modifiedItem.Longitude);
                var mapSpan = new MapSpan(position, 0.01, 0.01).WithZoom(zoomLevel);
                map.MoveToRegion(mapSpan);

                // Recalcule le trajet fait par l'utilisateur
                if (points.Count > 1)
                {
                    var polyline = new Polyline();
                    // The application resources must hold a Color under the key "orange" for this
                    // cast to succeed.
                    polyline.StrokeColor = (Color)Application.Current.Resources["orange"];
                    polyline.StrokeWidth = 12;
                    polyline.Geopath.Add(new Position(points[points.Count - 2].Latitude, points[points.Count - 2].Longitude));
                    polyline.Geopath.Add(new Position(points[points.Count - 1].Latitude, points[points.Count - 1].Longitude));

                    map.MapElements.Add(polyline);
                }
            }
        }

        // Permet de faire disparaitre le bouton retour pendant l'activité
        private void FreeSessionHasBackButtonChanged(object sender, bool e)
        {
            // Posts the navigation bar change to the main thread, because the thread that raises
            // the event is not fixed here.
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationPage.SetHasBackButton(this, e);
            });
        }
    }
}
