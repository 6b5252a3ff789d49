using System;
using Lannetra.Core.Models.Dto;

namespace Lannetra.Core.Services.Kalman
{
    /// <summary>
    /// Kalman smoothing of the GPS fixes, one coordinate at a time. The estimate moves from the
    /// previous filtered position towards the new fix in proportion to how much the estimate has
    /// grown uncertain since (the runner may have moved) against the fix's own accuracy.
    /// </summary>
    public class KalmanFilter : IKalmanFilter
    {
        /// <summary>
        /// Process noise: how fast the true position may drift from the estimate, in metres per second.
        /// </summary>
        private const double MetresPerSecond = 3;

        private static readonly object _lock = new object();
        private static LocationPointDTO _lastFilteredPoint;
        private static double _variance;

        LocationPointDTO IKalmanFilter.ApplyKalmanFilter(LocationPointDTO lastPoint, LocationPointDTO newPoint)
        {
            return ApplyKalmanFilter(lastPoint, newPoint);
        }

        /// <summary>
        /// Fills LatitudeKalman/LongitudeKalman of the new point and returns it. The variance is
        /// carried from the previous call when lastPoint is the point it filtered; otherwise it
        /// starts from lastPoint's accuracy.
        /// </summary>
        public static LocationPointDTO ApplyKalmanFilter(LocationPointDTO lastPoint, LocationPointDTO newPoint)
        {
            lock (_lock)
            {
                // Pause markers carry the raw position only.
                bool hasEstimate = lastPoint.LatitudeKalman != 0 || lastPoint.LongitudeKalman != 0;
                double latitude = hasEstimate ? lastPoint.LatitudeKalman : lastPoint.Latitude;
                double longitude = hasEstimate ? lastPoint.LongitudeKalman : lastPoint.Longitude;

                double variance = ReferenceEquals(lastPoint, _lastFilteredPoint) ? _variance : Square(Accuracy(lastPoint));
                double seconds = Math.Max(0, newPoint.Time.Subtract(lastPoint.Time).TotalSeconds);
                variance += seconds * Square(MetresPerSecond);

                double gain = variance / (variance + Square(Accuracy(newPoint)));
                newPoint.LatitudeKalman = latitude + gain * (newPoint.Latitude - latitude);
                newPoint.LongitudeKalman = longitude + gain * (newPoint.Longitude - longitude);

                _variance = (1 - gain) * variance;
                _lastFilteredPoint = newPoint;
                return newPoint;
            }
        }

        /// <summary>
        /// The fix's accuracy in metres; a fix that gives none counts as 1 m.
        /// </summary>
        private static double Accuracy(LocationPointDTO point) => Math.Max(point.HorizontalAccuracy, 1);

        private static double Square(double value) => value * value;
    }
}
