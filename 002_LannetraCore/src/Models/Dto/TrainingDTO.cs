/*
 * One planned training, placed by week number and day-of-week number. It holds its duration both
 * as a TimeSpan and as a long, plus distance, exercises, a done flag, and the linked activity as
 * an object and by ActivityId.
 */
using System;
using System.Collections.Generic;

namespace Lannetra.Core.Models.Dto
{
    public class TrainingDTO
    {
        public int Id { get; set; }
        public bool IsDone { get; set; }
        public int TrainingWeekNumber { get; set; }
        public int TrainingDayOfWeekNumber { get; set; }
        public TimeSpan TrainingDuration { get; set; }
        public long TrainingDurationForWatch { get; set; }
        public List<ExerciseDTO> Exercises { get; set; }
        public ActivityDTO Activity { get; set; }
        public int ActivityId { get; set; }
        public double Distance { get; set; }
    }
}
