/*
 * Business challenge kinds with explicit values 0 to 10, each tagged with a snake_case display
 * name. Because the numbers are explicit, members keep their values even if the declarations are
 * reordered.
 */
namespace Lannetra.Core.Models.Commons
{
	/// <summary>
	/// Business challenge type.
	/// <remarks>(render_as)</remarks>
	/// </summary>
	public enum BusinessChallengeType
	{
		[EnumDisplayName(DisplayName = "none")]
		None = 0,
		[EnumDisplayName(DisplayName = "fits")]
		Fits = 1,
		[EnumDisplayName(DisplayName = "steps")]
		Steps = 2,
		[EnumDisplayName(DisplayName = "team_size")]
		TeamSize = 3,
		[EnumDisplayName(DisplayName = "cycling_distance")]
		CyclingDistance = 4,
		[EnumDisplayName(DisplayName = "on_foot_distance")]
		OnFootDistance = 5,
		/// <summary>
		/// The display name is trainings_done, not the member name.
		/// </summary>
		[EnumDisplayName(DisplayName = "trainings_done")]
		TrainingSessionsDone = 6,
		[EnumDisplayName(DisplayName = "evaluations_done")]
		EvaluationsDone = 7,
		[EnumDisplayName(DisplayName = "calories")]
		Calories = 8,
		/// <summary>
		/// The display names of both average members end in _challenge, unlike the other members.
		/// </summary>
		[EnumDisplayName(DisplayName = "fits_average_challenge")]
		FitsAverage = 9,
		[EnumDisplayName(DisplayName = "steps_average_challenge")]
		StepsAverage = 10,
	}
}
