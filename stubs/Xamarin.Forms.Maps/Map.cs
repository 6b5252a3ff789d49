// Stand-in for Xamarin.Forms.Maps (Map, MapSpan, Position, Distance, MapElement, Polyline): the map
// keeps the region it was moved to and the elements added to it; it draws no tiles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        /// <summary>The region the map was last moved to.</summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// The region is stored at once here. In Xamarin.Forms.Maps, MoveToRegion only asks the
        /// renderer to move the native map, and VisibleRegion changes once that map reports its new
        /// camera.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000.0;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000.0);
    }

    public class MapSpan
    {
        // Length of one degree of latitude (the Earth's circumference, 40 075 km, over 360).
        private const double KilometersPerDegree = 40075.0 / 360.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 90.0);
            LongitudeDegrees = Math.Min(longitudeDegrees, 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = radius.Kilometers / KilometersPerDegree;
            var longitudeDegrees = radius.Kilometers / (KilometersPerDegree * Math.Cos(center.Latitude * Math.PI / 180.0));
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }

        /// <summary>A span on the same centre, zoomFactor times smaller.</summary>
        public MapSpan WithZoom(double zoomFactor)
        {
            return new MapSpan(Center, LatitudeDegrees / zoomFactor, LongitudeDegrees / zoomFactor);
        }
    }

    public abstract class MapElement : Element
    {
        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }
    }

    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new ObservableCollection<Position>();
    }
}
