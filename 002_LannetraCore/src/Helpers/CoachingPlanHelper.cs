using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lannetra.Core.Helpers
{
    /// <summary>
    /// Turns a planned training into the ordered steps the plan and the session screens list.
    /// </summary>
    public static class CoachingPlanHelper
    {
        /// <summary>
        /// Each exercise gives Sets x Repetitions effort steps at the speed and heart rate the
        /// sub-cycle sets for its type; repeated efforts are separated by an active rest of the
        /// same length at the regeneration speed. The week number is the training's own week.
        /// </summary>
        public static List<TrainingItemDTO> InitializeListViewAdapter(SubCycleDTO subCycle, int weekNumber, TrainingDTO training)
        {
            var items = new List<TrainingItemDTO>();
            // A training mixing rest with other exercises is an evaluation: its VMA exercise is the test.
            bool isEvaluation = training.Exercises.Count > 1 && training.Exercises.Exists(x => x.ExerciseType == ExerciseType.Resting);
            var restProperties = Properties(subCycle, ExerciseType.RunningRegeneration);

            foreach (var exercise in training.Exercises)
            {
                var properties = Properties(subCycle, exercise.ExerciseType);
                double speed = properties?.Speed ?? exercise.Speed;
                int repetitions = exercise.Repetitions < 1 ? 1 : exercise.Repetitions;
                int count = repetitions * (exercise.Sets < 1 ? 1 : exercise.Sets);
                bool isVMA = exercise.ExerciseType == ExerciseType.RunningVMATraining || exercise.ExerciseType == ExerciseType.RunningVMA2Training;
                bool isFractionned = count > 1 || exercise.ExerciseType == ExerciseType.RunningEndurance32;
                bool isRest = exercise.ExerciseType == ExerciseType.Resting || exercise.ExerciseType == ExerciseType.LongRest;

                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                    {
                        items.Add(new TrainingItemDTO(Strings.detailTraining_activeRest, exercise.Duration, restProperties?.Speed ?? 0, restProperties?.HeartRate ?? 0,
                            ExerciseType.Resting, repetitions, isFractionned));
                    }

                    items.Add(new TrainingItemDTO(Label(exercise.ExerciseType), exercise.Duration, speed, properties?.HeartRate ?? 0, exercise.ExerciseType, repetitions,
                        isFractionned, isVMA, !isRest, isEvaluation && isVMA, exercise.ExerciseType == ExerciseType.RunningRegeneration));
                }
            }

            return items;
        }

        private static ExercisePropertiesDTO Properties(SubCycleDTO subCycle, ExerciseType type)
        {
            return subCycle?.ExercisesProperties?.FirstOrDefault(x => x.ExerciseType == type);
        }

        /// <summary>
        /// The name an exercise type shows: its EnumDisplayName (a Strings key, or the text itself), else the step's usual name.
        /// </summary>
        private static string Label(ExerciseType type)
        {
            switch (type)
            {
                case ExerciseType.Resting:
                    return Strings.detailTraining_activeRest;
                case ExerciseType.LongRest:
                    return Strings.rest;
                case ExerciseType.Warmup:
                    return Strings.exercise_warmup;
                case ExerciseType.KneeUps:
                    return Strings.stressTest_knees;
                case ExerciseType.Buttkick:
                    return Strings.stressTest_heels;
                case ExerciseType.Sprint:
                    return Strings.stressTest_sprint;
                case ExerciseType.FullSpeed:
                    return Strings.exercise_fullSpeed;
            }

            string displayName = typeof(ExerciseType).GetRuntimeField(type.ToString()).GetCustomAttribute<EnumDisplayNameAttribute>()?.DisplayName;
            return Strings.ResourceManager.GetString(displayName ?? type.ToString()) ?? displayName ?? type.ToString();
        }
    }
}
