/*
 * Holds one workout feedback entry: an overall duration and intensity, plus a duration, an
 * intensity and a free-text description for each of four areas (upper body, lower body, core and
 * proprioception).
 */
using System;

namespace Lannetra.Core.Models.Dto
{
    public class WorkoutFeedbackDTO
    {
        /// <summary>
        /// All five intensities start at 5 instead of 0, so an entry sent without edits reports 5
        /// for each. Durations and descriptions keep their defaults.
        /// </summary>
        public WorkoutFeedbackDTO()
        {
            TotalIntensity = 5;
            UpperBodyIntensity = 5;
            LowerBodyIntensity = 5;
            CoreIntensity = 5;
            ProprioceptionIntensity = 5;
        }

        public string UserId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
        public int TotalDurationInMinutes { get; set; }
        public double TotalIntensity { get; set; }
        public int UpperBodyDurationInMinutes { get; set; }
        public double UpperBodyIntensity { get; set; }
        public string UpperBodyDescription { get; set; }
        public int LowerBodyDurationInMinutes { get; set; }
        public double LowerBodyIntensity { get; set; }
        public string LowerBodyDescription { get; set; }
        public int CoreDurationInMinutes { get; set; }
        public double CoreIntensity { get; set; }
        public string CoreDescription { get; set; }
        public int ProprioceptionDurationInMinutes { get; set; }
        public double ProprioceptionIntensity { get; set; }
        public string ProprioceptionDescription { get; set; }
    }
}
