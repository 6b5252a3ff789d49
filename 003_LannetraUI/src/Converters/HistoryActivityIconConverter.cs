using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using System;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Picks the embedded history icon for an activity. Most types have an indoor variant, used
    /// when the field type is IndoorCoachingPlan.
    /// </summary>
    public class HistoryActivityIconConverter : IValueConverter
    {
        /// <summary>
        /// This is the embedded-resource name prefix, so each file name is added with no separator.
        /// </summary>
        private readonly string baseHistoryAssetsPath = "Lannetra.UI.Assets.Icons.History.";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ActivityDTO activity)
            {
                // This check runs before the activity type, so an indoor parcours always shows
                // this icon whatever its type.
                if (activity.FieldType == FieldType.IndoorParcours)
                {
                    return ImageSource.FromResource($"{baseHistoryAssetsPath}add.png");
                }

                switch (activity.ActivityType)
                {
                    //Freestyles
                    case ActivityType.FreeRunning:
                        return ImageSource.FromResource(activity.FieldType == FieldType.IndoorCoachingPlan ?
                            $"{baseHistoryAssetsPath}indoorRunning.png" :
                            $"{baseHistoryAssetsPath}freerun.png");
                    //Plans
                    case ActivityType.RunningPlan:
                        return ImageSource.FromResource(activity.FieldType == FieldType.IndoorCoachingPlan ?
                            $"{baseHistoryAssetsPath}indoorRunningPlan.png" :
                            $"{baseHistoryAssetsPath}runningPlan.png");
                    //Tests
                    case ActivityType.FirstTestDay:
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}firstTest.png");
                    //Bike
                    case ActivityType.BikingSimulator:
                        // The biking simulator uses the stress-test icon.
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}stressTest.png");
                    case ActivityType.Cycling:
                        return ImageSource.FromResource(activity.FieldType == FieldType.IndoorCoachingPlan ?
                            $"{baseHistoryAssetsPath}indoorCycling.png" :
                            $"{baseHistoryAssetsPath}cycling.png");
                    case ActivityType.CyclingPlan:
                        // The cycling plan always shows the indoor icon, whatever the field type.
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}indoorCyclePlan.png");
                    //Walk
                    case ActivityType.Walking:
                        return ImageSource.FromResource(activity.FieldType == FieldType.IndoorCoachingPlan ?
                            $"{baseHistoryAssetsPath}indoorWalking.png" :
                            $"{baseHistoryAssetsPath}walking.png");
                    case ActivityType.Elliptical:
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}elliptical.png");
                    case ActivityType.EllipticalPlan:
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}ellipticalPlan.png");
                    //External apps
                    case ActivityType.Garmin:
                    // Garmin and Strava imports share one generic external icon.
                    case ActivityType.Strava:
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}runningExternalLogo.png");
                    //Competitions
                    case ActivityType.Race:
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}race.png");
                    default:
                        break;
                }
            }

            // Unknown types and non-activity values give an empty string instead of an
            // ImageSource.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
