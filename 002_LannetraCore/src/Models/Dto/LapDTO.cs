/*
 * One lap of an activity, with timing, distance, speed, heart-rate, pace and elevation figures.
 * ActivityHelper copies every figure except Id and ActivityId to and from the Lap model, so those
 * two are not carried across that mapping.
 */
using System;

namespace Lannetra.Core.Models.Dto
{
    public class LapDTO
    {
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public TimeSpan TotalDuration { get; set; }
        public double TotalDistance { get; set; } // in KM
        public double AverageSpeed { get; set; }
        public double AverageHeartRate { get; set; } // bpm
        public double MaxSpeed { get; set; }
        public double MaxHeartRate { get; set; }
        public TimeSpan Pace { get; set; }
        public double ElevationGain { get; set; } // in metter - From Geolocation Altitude
        public double ElevationLoss { get; set; } // in metter - From Geolocation Altitude
        public int ActivityId { get; set; }
    }
}
