/*
 * Declares one method taking a previous and a new point, returning a point.
 */
using Lannetra.Core.Models.Dto;

namespace Lannetra.Core.Services.Kalman
{
    public interface IKalmanFilter
    {
        LocationPointDTO ApplyKalmanFilter(LocationPointDTO lastPoint, LocationPointDTO newPoint);
    }
}
