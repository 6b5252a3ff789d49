/*
 * Groups the trainings and exercise properties of one sub-cycle with its expiration date, month
 * number and coaching plan goal. SubCycleCharacter is a plain string.
 */
using Lannetra.Core.Models.Commons;
using System;
using System.Collections.Generic;

namespace Lannetra.Core.Models.Dto
{
    public class SubCycleDTO
    {
        public int Id { get; set; }
        public string SubCycleCharacter { get; set; }
        public List<TrainingDTO> Trainings { get; set; }
        public List<ExercisePropertiesDTO> ExercisesProperties { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int MonthNumber { get; set; }
        public CoachingPlanGoal CoachingPlanGoal { get; set; }
    }
}
