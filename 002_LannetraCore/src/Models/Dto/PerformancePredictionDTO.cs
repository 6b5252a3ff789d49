/*
 * Holds predicted finishing times for 5 km, 10 km, half marathon and marathon, each in a beginner
 * and an experienced variant, for the period from BeginDate to EndDate.
 */
using System;

namespace Lannetra.Core.Models.Dto
{
    public class PerformancePredictionDTO
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan FiveKmBeginnerTime { get; set; }
        public TimeSpan FiveKmExperiencedTime { get; set; }
        public TimeSpan TenKmBeginnerTime { get; set; }
        public TimeSpan TenKmExperiencedTime { get; set; }
        public TimeSpan HalfMarathonBeginnerTime { get; set; }
        public TimeSpan HalfMarathonExperiencedTime { get; set; }
        public TimeSpan MarathonBeginnerTime { get; set; }
        public TimeSpan MarathonExperiencedTime { get; set; }
    }
}
