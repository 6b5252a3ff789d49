/*
 * Coaching plan goals with implicit values taken from their order, each tagged with a snake_case
 * display name. Some display names differ from member names, for example RunningImprovement is
 * stay_in_shape and Walking is walk_or_run.
 */
namespace Lannetra.Core.Models.Commons
{
	public enum CoachingPlanGoal
	{
		[EnumDisplayName(DisplayName = "stay_in_shape")] RunningImprovement,
		[EnumDisplayName(DisplayName = "five_ten_km")] RunningFiveTenKilometers,
		[EnumDisplayName(DisplayName = "half_marathon")] RunningHalfMarathon,
		[EnumDisplayName(DisplayName = "marathon")] RunningMarathon,
		[EnumDisplayName(DisplayName = "weight_loss")] WeightLoss,
		/// <summary>
		/// WeightLoss and WeightLoss2 share the display name weight_loss, so that name alone does
		/// not tell them apart.
		/// </summary>
		[EnumDisplayName(DisplayName = "weight_loss")] WeightLoss2,
		[EnumDisplayName(DisplayName = "walk_or_run")] Walking,
		[EnumDisplayName(DisplayName = "football")] Football1,
		[EnumDisplayName(DisplayName = "high_school_year1")] HighSchoolYear1,
		[EnumDisplayName(DisplayName = "high_school_year2")] HighSchoolYear2,
		[EnumDisplayName(DisplayName = "high_school_year3")] HighSchoolYear3,
		[EnumDisplayName(DisplayName = "high_school_year4")] HighSchoolYear4,
		[EnumDisplayName(DisplayName = "high_school_year5")] HighSchoolYear5,
		[EnumDisplayName(DisplayName = "high_school_year6")] HighSchoolYear6
	}
}
