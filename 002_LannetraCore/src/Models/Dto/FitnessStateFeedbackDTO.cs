/*
 * Carries six numeric ratings for one user, plus creation and update times.
 */
using System;

namespace Lannetra.Core.Models.Dto
{
	public class FitnessStateFeedbackDTO
	{
		/// <summary>
		/// Every rating starts at 5 rather than 0. A deserializer that calls this constructor keeps
		/// 5 for any rating missing from its input.
		/// </summary>
		public FitnessStateFeedbackDTO()
		{
			this.SleepQuality = 5;
			this.SleepQuantity = 5;
			this.UrineColor = 5;
			this.Freshness = 5;
			this.Stress = 5;
			Soreness = 5;
		}
		public string UserId { get; set; }
		public DateTime CreatedOn { get; set; }
		public DateTime UpdatedOn { get; set; }
		public double SleepQuality { get; set; }
		public double SleepQuantity { get; set; }
		public double Freshness { get; set; }
		public double Soreness { get; set; }
		public double UrineColor { get; set; }
		public double Stress { get; set; }
	}
}
