/*
 * Maps activities and laps between the stored models and the DTOs exchanged with the server, and
 * supplies two numeric helpers: pace per distance unit and great-circle distance between two
 * coordinates. On the model side, location points and heart rates are kept as JSON text. The
 * converters serialize those lists when building an Activity and deserialize them back to typed
 * lists when building an ActivityDTO. Laps are handled on their own: the DTO built from an
 * Activity starts with an empty lap list, and a lap model is linked to its activity only through
 * the local activity id the caller passes in. Each converter turns any mapping failure into a
 * plain Exception carrying the original message.
 */
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace Lannetra.Core.Helpers
{
    public static class ActivityHelper
    {
        // Convert activity DTO into activity model to be recorded in the DB.
        public static Activity ConvertActivityDTOToActivityModel(ActivityDTO activityToConvert)
        {
            // A null argument shows up here as a NullReferenceException and is reported through
            // the catch below instead of escaping unchanged.
            try
            {
                // Every scalar field is copied one to one, and only the two list fields change
                // shape. A null list is serialized as the text "null", which
                // ConvertActivityModelToActivityDTO turns back into null.
                Activity activity = new Activity
                {
                    Id = activityToConvert.Id,
                    UserId = activityToConvert.UserId,
                    TrainingId = activityToConvert.TrainingId,
                    ActivityType = activityToConvert.ActivityType,
                    FieldType = activityToConvert.FieldType,
                    StartTime = activityToConvert.StartTime,
                    StopTime = activityToConvert.StopTime,
                    TotalDistance = activityToConvert.TotalDistance,
                    TotalDuration = activityToConvert.TotalDuration,
                    AverageHeartRate = activityToConvert.AverageHeartRate,
                    AverageSpeed = activityToConvert.AverageSpeed,
                    IsSynced = activityToConvert.IsSynced,
                    ActivityPictureUri = activityToConvert.ActivityPictureUri,
                    ElevationGain = activityToConvert.ElevationGain,
                    ElevationLoss = activityToConvert.ElevationLoss,
                    KiloCalories = activityToConvert.KiloCalories,
                    LocationPoints = JsonConvert.SerializeObject(activityToConvert.LocationPoints), // serialize from DTO
                    HeartRates = JsonConvert.SerializeObject(activityToConvert.HeartRates), // serialize from DTO
                    MaxHeartRate = activityToConvert.MaxHeartRate,
                    MaxSpeed = activityToConvert.MaxSpeed,
                    Mood = activityToConvert.Mood,
                    Pace = activityToConvert.Pace,
                    AppVersion = activityToConvert.AppVersion,
                    Label = activityToConvert.Label,
                    SessionFitPoints = activityToConvert.SessionFitPoints,
                    RaceDistance = activityToConvert.RaceDistance,
                    RacePrediction = activityToConvert.RacePrediction,
                    WorkGeofencingVerified = activityToConvert.WorkGeofencingVerified
                };
                return activity;
            }
            catch (Exception e)
            {
                // Only e.Message is kept, and no inner exception is attached, so the caller does
                // not see the original exception type or stack trace.
                throw new Exception($"Could not convert the activity DTO into an activity Model. Details: {e.Message}");
            }
        }

        // Convert activity Entity into DTO to send to the server.
        public static ActivityDTO ConvertActivityModelToActivityDTO(this Activity activityToConvert)
        {
            try
            {
                // Laps is not filled from the Activity but set to a new empty list, so the
                // returned DTO has no laps until they are added. The JSON in LocationPoints and
                // HeartRates has to parse as lists of LocationPointDTO and HeartRateDTO. Text that
                // does not parse makes JsonConvert throw, and the catch below rethrows it.
                ActivityDTO activity = new ActivityDTO
                {
                    Id = activityToConvert.Id,
                    UserId = activityToConvert.UserId,
                    TrainingId = activityToConvert.TrainingId,
                    ActivityType = activityToConvert.ActivityType,
                    FieldType = activityToConvert.FieldType,
                    Mood = activityToConvert.Mood,
                    TotalDistance = activityToConvert.TotalDistance,
                    TotalDuration = activityToConvert.TotalDuration,
                    AverageHeartRate = activityToConvert.AverageHeartRate,
                    AverageSpeed = activityToConvert.AverageSpeed,
                    MaxHeartRate = activityToConvert.MaxHeartRate,
                    MaxSpeed = activityToConvert.MaxSpeed,
                    StartTime = activityToConvert.StartTime,
                    StopTime = activityToConvert.StopTime,
                    ActivityPictureUri = activityToConvert.ActivityPictureUri,
                    ElevationGain = activityToConvert.ElevationGain,
                    ElevationLoss = activityToConvert.ElevationLoss,
                    IsSynced = activityToConvert.IsSynced,
                    KiloCalories = activityToConvert.KiloCalories,
                    Pace = activityToConvert.Pace,
                    AppVersion = activityToConvert.AppVersion,
                    LocationPoints = JsonConvert.DeserializeObject<List<LocationPointDTO>>(activityToConvert.LocationPoints), // deserialize to DTO object
                    HeartRates = JsonConvert.DeserializeObject<List<HeartRateDTO>>(activityToConvert.HeartRates), // deserialize to DTO object
                    Laps = new List<LapDTO>(),
                    Label = activityToConvert.Label,
                    SessionFitPoints = activityToConvert.SessionFitPoints,
                    RaceDistance = activityToConvert.RaceDistance,
                    RacePrediction = activityToConvert.RacePrediction,
                    WorkGeofencingVerified = activityToConvert.WorkGeofencingVerified
                };
                return activity;
            }
            catch (Exception e)
            {
                throw new Exception($"Could not convert the activity Entity into an activity DTO. Details: {e.Message}");
            }
        }

        // Convert lap DTO into lap model to be recorded in the DB.
        public static Lap ConvertLapDTOToLapModel(this LapDTO lapToConvert, int activityId)
        {
            try
            {
                // Id and the DTO's ActivityId are not copied. The lap is linked instead through
                // LocalActivityId, which is set from the activityId argument.
                Lap lap = new Lap
                {
                    AverageHeartRate = lapToConvert.AverageHeartRate,
                    AverageSpeed = lapToConvert.AverageSpeed,
                    MaxHeartRate = lapToConvert.MaxHeartRate,
                    MaxSpeed = lapToConvert.MaxSpeed,
                    StartTime = lapToConvert.StartTime,
                    StopTime = lapToConvert.StopTime,
                    ElevationGain = lapToConvert.ElevationGain,
                    ElevationLoss = lapToConvert.ElevationLoss,
                    Pace = lapToConvert.Pace,
                    TotalDistance = lapToConvert.TotalDistance,
                    TotalDuration = lapToConvert.TotalDuration,
                    LocalActivityId = activityId
                };
                return lap;
            }
            catch (Exception e)
            {
                throw new Exception($"Could not convert the lap DTO into a lap Model. Details: {e.Message}");
            }
        }

        // Convert lap Entity into DTO to send to the server.
        public static LapDTO ConvertLapModelToLapDTO(Lap lapToConvert)
        {
            try
            {
                // Id and ActivityId keep their default of 0 in the returned DTO, and
                // LocalActivityId has no counterpart, so this lap carries no link to its activity.
                LapDTO lap = new LapDTO
                {
                    AverageHeartRate = lapToConvert.AverageHeartRate,
                    AverageSpeed = lapToConvert.AverageSpeed,
                    MaxHeartRate = lapToConvert.MaxHeartRate,
                    MaxSpeed = lapToConvert.MaxSpeed,
                    StartTime = lapToConvert.StartTime,
                    StopTime = lapToConvert.StopTime,
                    ElevationGain = lapToConvert.ElevationGain,
                    ElevationLoss = lapToConvert.ElevationLoss,
                    Pace = lapToConvert.Pace,
                    TotalDistance = lapToConvert.TotalDistance,
                    TotalDuration = lapToConvert.TotalDuration
                };
                return lap;
            }
            catch (Exception e)
            {
                throw new Exception($"Could not convert the lap Entity into a lap DTO. Details: {e.Message}");
            }
        }

        /// <summary>
        /// Returns minutes per unit of distance as a TimeSpan, in whatever unit distance is given.
        /// Example: 5.0 km over 25 minutes gives 25 / 5 = 5, so the pace is 00:05:00 per km.
        /// </summary>
        public static TimeSpan CalculatePaceLap(double distance, TimeSpan duration)
        {
            // Distances under 0.01, including zero and negative values, return a zero TimeSpan
            // instead of dividing by a tiny number and producing an extreme pace.
            if (distance >= 0.01)
            {
                double paceInMinuteDouble = duration.TotalMinutes / distance;
                // TimeSpan.FromMinutes throws on NaN or infinite input, so those results also
                // return a zero TimeSpan.
                if (!double.IsInfinity(paceInMinuteDouble) && !double.IsNaN(paceInMinuteDouble))
                    return TimeSpan.FromMinutes(paceInMinuteDouble);
                else
                    return new TimeSpan();
            }
            else
            {
                return new TimeSpan();
            }
        }



        /// <summary>
        /// Great-circle distance by the spherical law of cosines: the central angle is acos(sin
        /// φ1·sin φ2 + cos φ1·cos φ2·cos Δλ), scaled by an earth radius chosen by unit. Inputs are
        /// in degrees. Example: from (0,0) to (0,1) the cosine is cos 1° ≈ 0.99985, acos gives
        /// 0.017453 rad, and 0.017453 × 6370.69 ≈ 111.2 km.
        /// </summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2, DistanceUnits unit)
        {
            var radlat1 = Deg2rad(lat1);
            var radlon1 = Deg2rad(lon1);
            var radlat2 = Deg2rad(lat2);
            var radlon2 = Deg2rad(lon2);

            var theta = radlon1 - radlon2;
            var dist = Math.Sin(radlat1) * Math.Sin(radlat2) + Math.Cos(radlat1) * Math.Cos(radlat2) * Math.Cos(theta);
            // For identical or very close points, rounding can push the cosine slightly above 1.
            // Clamping keeps Math.Acos within its domain, so such points give 0 instead of NaN.
            dist = Math.Max(-1.0, Math.Min(1.0, dist));

            // Only Kilometers selects the kilometre radius. Any other unit value uses the mile
            // radius, so the result is in miles.
            double R;
            // MILE OR KM
            if (unit == DistanceUnits.Kilometers)
                R = 6370.693485653058;
            else
                //NM       3440  3443.89849     
                //MILE     3960  3958.5654   
                //KM       6370  6370.693485653058  
                R = 3958.5654;
            return Math.Acos(dist) * R;
        }

        /// <summary>
        /// Converts degrees to radians; for example, 180 becomes π.
        /// </summary>
        private static double Deg2rad(double deg)
        {
            return deg * Math.PI / 180.0;
        }
    }

}
