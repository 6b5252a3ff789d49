/*
 * One recorded location sample with position, altitude, time, speed, accuracies, battery level,
 * pause flag and point type, plus a second latitude/longitude pair. ActivityHelper stores lists of
 * these as JSON text in Activity.LocationPoints.
 */
using System;
using Lannetra.Core.Models.Commons;
using SQLite;

namespace Lannetra.Core.Models.Dto
{
    public class LocationPointDTO
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public DateTime Time { get; set; }
        public double Speed { get; set; }
        public float BatteryLevel { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public bool IsPause { get; set; }
        public LocationPointType LocationPointType { get; set; }
        public double LongitudeKalman { get; set; }
        public double LatitudeKalman { get; set; }
    }
}
