// Stand-in for Xamarin.Essentials Geolocation and Location: the position is the last fix the Device program or a
// test gave (null before any); distances are real great-circle (haversine) distances.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) { DesiredAccuracy = accuracy; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        const double EarthRadiusKm = 6371;
        const double MilesPerKm = 0.621371192237334;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public static double CalculateDistance(Location from, Location to, DistanceUnits units)
            => CalculateDistance(from.Latitude, from.Longitude, to.Latitude, to.Longitude, units);

        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double rad(double deg) => deg * Math.PI / 180;
            var dLat = rad(latitudeEnd - latitudeStart);
            var dLon = rad(longitudeEnd - longitudeStart);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(rad(latitudeStart)) * Math.Cos(rad(latitudeEnd)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var km = 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return units == DistanceUnits.Miles ? km * MilesPerKm : km;
        }
    }

    public static class Geolocation
    {
        /// <summary>The last GPS fix this machine's "phone" received; set by the Device program or a test.</summary>
        public static Location LastKnownLocation { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(LastKnownLocation);

        /// <summary>
        /// Unlike Essentials, which asks the device for a fresh fix and throws PermissionException
        /// without location permission, this returns the stored LastKnownLocation with no
        /// permission check and ignores the requested accuracy.
        /// </summary>
        public static Task<Location> GetLocationAsync() => Task.FromResult(LastKnownLocation);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(LastKnownLocation);
    }
}
