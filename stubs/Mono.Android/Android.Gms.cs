// Stand-in for Google Play services' fused location (Android.Gms.Location) and Google Maps (Android.Gms.Maps):
// location requests are recorded, and the program that plays the phone or a test delivers GPS fixes through
// FusedLocationProviderClient.Deliver; the map keeps its camera and style and draws nothing.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps.Model;

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        /// <summary>The phone's one fused location provider.</summary>
        public static FusedLocationProviderClient Client { get; } = new FusedLocationProviderClient();

        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => Client;
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        /// <summary>The callbacks asking for fixes now, with their requests.</summary>
        public Dictionary<LocationCallback, LocationRequest> Requests { get; } = new Dictionary<LocationCallback, LocationRequest>();

        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback)
        {
            lock (Requests)
                Requests[callback] = request;
            return Task.CompletedTask;
        }

        public void RemoveLocationUpdates(LocationCallback callback)
        {
            lock (Requests)
                Requests.Remove(callback);
        }

        /// <summary>The GPS gets a fix: every callback asking for fixes receives it.</summary>
        public void Deliver(Android.Locations.Location location)
        {
            List<LocationCallback> callbacks;
            lock (Requests)
                callbacks = new List<LocationCallback>(Requests.Keys);
            foreach (var callback in callbacks)
                callback.OnLocationResult(new LocationResult(location));
        }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability)
        {
        }

        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }

    public class LocationAvailability : Java.Lang.Object
    {
        public LocationAvailability(bool isLocationAvailable)
        {
            IsLocationAvailable = isLocationAvailable;
        }

        public bool IsLocationAvailable { get; }
    }

    public class LocationResult : Java.Lang.Object
    {
        public LocationResult(Android.Locations.Location lastLocation)
        {
            LastLocation = lastLocation;
        }

        public Android.Locations.Location LastLocation { get; }
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        public long Interval { get; private set; }

        public long FastestInterval { get; private set; }

        public int Priority { get; private set; }

        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }

        public LocationRequest SetFastestInterval(long millis)
        {
            FastestInterval = millis;
            return this;
        }

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }
    }
}

namespace Android.Gms.Maps
{
    public class GoogleMap : Java.Lang.Object
    {
        public GoogleMap(CameraPosition cameraPosition)
        {
            CameraPosition = cameraPosition;
        }

        public CameraPosition CameraPosition { get; }

        /// <summary>The style set last; null: the default look.</summary>
        public MapStyleOptions MapStyle { get; private set; }

        public bool SetMapStyle(MapStyleOptions style)
        {
            MapStyle = style;
            return true;
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(float zoom)
        {
            Zoom = zoom;
        }

        public float Zoom { get; }
    }

    public class MapStyleOptions : Java.Lang.Object
    {
        private MapStyleOptions(int resourceId)
        {
            ResourceId = resourceId;
        }

        /// <summary>The raw resource holding the style's JSON.</summary>
        public int ResourceId { get; }

        public static MapStyleOptions LoadRawResourceStyle(Context context, int resourceId) => new MapStyleOptions(resourceId);
    }
}
