/*
 * Records feedback after a training: its length in minutes, its intensity, and the day's
 * fruit-and-vegetable and water ratings. The constructor starts all three ratings at 5 instead of
 * 0.
 */
using System;

namespace Lannetra.Core.Models.Dto
{
    public class PostTrainingFeedbackDTO
    {
        public PostTrainingFeedbackDTO()
        {
            TrainingIntensity = 5;
            FruitsAndVegetablesToday = 5;
            WaterToday = 5;
        }

        public string UserId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
        public int TrainingTotalDurationInMinutes { get; set; }
        public double TrainingIntensity { get; set; }
        public double FruitsAndVegetablesToday { get; set; }
        public double WaterToday { get; set; }
    }
}
