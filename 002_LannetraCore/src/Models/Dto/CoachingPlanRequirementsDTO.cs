/*
 * Carries the inputs for one coaching plan: type, goal, level, end date, past training volume,
 * availability, test results and user id.
 */
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.Models.Dto
{
	public class CoachingPlanRequirementsDTO
	{
		public CoachingPlanType CoachingPlanType { get; set; }
		public CoachingPlanGoal CoachingPlanGoal { get; set; }
		public CoachingPlanLevel CoachingPlanLevel { get; set; }
		public DateTime EndsOn { get; set; }
		public bool NoTestGeneration { get; set; }
		public int UserPastTrainingVolume { get; set; }
		/// <summary>
		/// Null until set, and nothing here fixes its length.
		/// </summary>
		public int[] UserAvailability { get; set; }
		public double TestDistance { get; set; }
		public double TestMaximumHeartRate { get; set; }
		public double TestAverageHeartRate { get; set; }
		public string UserId { get; set; }
	}
}
