/*
 * Turns a CoachingPlanGoal into display text for a one-way binding. Most labels come from the
 * localized Strings resources. The high school years are built from two resource strings plus the
 * year number, and the 5/10 km goal uses a fixed literal. Any value that is not a
 * CoachingPlanGoal, or a goal with no case, yields an empty string.
 */
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lannetra.UI.Converters
{
    public class CoachingPlanGoalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test also covers null and other types, which drop through to the empty
            // string at the end.
            if (value is CoachingPlanGoal)
            {
                switch ((CoachingPlanGoal)value)
                {
                    case CoachingPlanGoal.RunningImprovement:
                        return Strings.planGoal_runningImprovement;
                    case CoachingPlanGoal.RunningFiveTenKilometers:
                        return "5/10 km";
                    case CoachingPlanGoal.RunningHalfMarathon:
                        return Strings.planGoal_halfMarathon_label;
                    case CoachingPlanGoal.RunningMarathon:
                        return Strings.planGoal_marathon_label;
                    // Both weight loss values share one label.
                    case CoachingPlanGoal.WeightLoss:
                    case CoachingPlanGoal.WeightLoss2:
                        return Strings.planCreator_weightLoss;
                    case CoachingPlanGoal.Walking:
                        return Strings.planGoal_walkAndRun;
                    case CoachingPlanGoal.Football1:
                        return Strings.planGoal_football;
                    case CoachingPlanGoal.HighSchoolYear1:
                        // For example, HighSchoolYear3 gives Strings.school + " - " + Strings.year
                        // + " 3", so only the two words are localized and the separator and digit
                        // are fixed.
                        return Strings.school + " - " + Strings.year + " 1";
                    case CoachingPlanGoal.HighSchoolYear2:
                        return Strings.school + " - " + Strings.year + " 2";
                    case CoachingPlanGoal.HighSchoolYear3:
                        return Strings.school + " - " + Strings.year + " 3";
                    case CoachingPlanGoal.HighSchoolYear4:
                        return Strings.school + " - " + Strings.year + " 4";
                    case CoachingPlanGoal.HighSchoolYear5:
                        return Strings.school + " - " + Strings.year + " 5";
                    case CoachingPlanGoal.HighSchoolYear6:
                        return Strings.school + " - " + Strings.year + " 6";
                    // Unlisted goals leave the switch and get the empty string below.
                    default:
                        break;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null, so a two-way binding never gets a goal back.
            return null;
        }
    }
}
