/*
 * Maps an ActivityDTO to an embedded image under the History icons resource prefix. The image
 * depends on the activity type and, for running, running training, cycling and walking, on whether
 * the field type is Indoor. Tests, cycling training, elliptical and races have one icon whatever
 * the field type. Any other value, or an unlisted activity type, yields an empty string rather
 * than an ImageSource, and conversion is one-way.
 */
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using System;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    /// <summary>
    /// Picks the embedded history icon for an activity. Most types have an indoor variant, used
    /// when the field type is Indoor.
    /// </summary>
    public class HistoryActivityIconConverter : IValueConverter
    {
        /// <summary>
        /// Each resource name is this prefix plus a file name, which is why the prefix ends with a
        /// dot. For example, outdoor running resolves to
        /// "Lannetra.UI.Assets.Icons.History.freerun.png".
        /// </summary>
        private readonly string baseHistoryAssetsPath = "Lannetra.UI.Assets.Icons.History.";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ActivityDTO activity)
            {
                switch (activity.ActivityType)
                {
                    //Freestyles
                    case ActivityType.Running:
                        // Any field type other than Indoor takes the outdoor icon.
                        return ImageSource.FromResource(activity.FieldType == FieldType.Indoor ?
                            $"{baseHistoryAssetsPath}indoorRunning.png" :
                            $"{baseHistoryAssetsPath}freerun.png");
                    //Plans
                    case ActivityType.RunningTraining:
                        return ImageSource.FromResource(activity.FieldType == FieldType.Indoor ?
                            $"{baseHistoryAssetsPath}indoorRunningPlan.png" :
                            $"{baseHistoryAssetsPath}runningPlan.png");
                    //Tests
                    case ActivityType.RunningTrainingFirstTest:
                        // The first test gets one icon regardless of field type.
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}firstTest.png");
                    //Bike
                    case ActivityType.Cycling:
                        return ImageSource.FromResource(activity.FieldType == FieldType.Indoor ?
                            $"{baseHistoryAssetsPath}indoorCycling.png" :
                            $"{baseHistoryAssetsPath}cycling.png");
                    case ActivityType.CyclingTraining:
                        // Cycling training always uses the indoor plan icon, even when the field
                        // type is not Indoor.
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}indoorCyclePlan.png");
                    //Walk
                    case ActivityType.Walking:
                        return ImageSource.FromResource(activity.FieldType == FieldType.Indoor ?
                            $"{baseHistoryAssetsPath}indoorWalking.png" :
                            $"{baseHistoryAssetsPath}walking.png");
                    case ActivityType.Elliptical:
                        // Elliptical activities ignore field type, as does elliptical training
                        // below.
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}elliptical.png");
                    case ActivityType.EllipticalTraining:
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}ellipticalPlan.png");
                    //Competitions
                    case ActivityType.RunningRace:
                        // Races have a single icon.
                        return ImageSource.FromResource($"{baseHistoryAssetsPath}race.png");
                    default:
                        break;
                }
            }

            // This fallback is a string, not an ImageSource or null.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
