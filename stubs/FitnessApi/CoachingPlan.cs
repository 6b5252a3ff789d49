// Stand-in for the backend's coaching-plan generator and performance predictor: builds the plan's sub-cycles
// (SubCycleDTO shape) from the requirements the app sends (CoachingPlanRequirementsDTO), with paces and heart rates
// from the test's VMA and maximum heart rate, and predicts race times from the VMA.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace FitnessApi
{
    public static class CoachingPlan
    {
        // ExerciseType numbers (Core/Models/Commons/ExerciseType.cs) used here.
        const int Resting = 0, Regen = 1, E1 = 2, E2 = 3, E31 = 4, E32 = 5, Vma = 6, SlowWalk = 8, Walk = 9, FastWalk = 10;

        /// <summary>Share of the VMA (speed) and of the maximum heart rate for each exercise type (the zones ExerciseType names).</summary>
        static readonly Dictionary<int, (double Vma, double Hr)> Intensity = new Dictionary<int, (double, double)>
        {
            [Resting] = (0, .60), [Regen] = (.55, .65), [E1] = (.65, .72), [E2] = (.75, .80), [E31] = (.80, .85),
            [E32] = (.85, .88), [Vma] = (1.0, .95), [7] = (1.0, .95), [SlowWalk] = (.35, .55), [Walk] = (.45, .60), [FastWalk] = (.55, .68),
        };

        /// <summary>Returns the ModelState errors of a request, empty when it can be planned.</summary>
        public static Dictionary<string, string[]> Validate(JObject req)
        {
            var errors = new Dictionary<string, string[]>();
            var days = req["UserAvailability"] as JArray;
            if (days == null || days.Count < 1 || days.Count > 7 || days.Any(d => (int)d < 0 || (int)d > 180))
                errors["model.UserAvailability"] = new[] { "Indiquez entre 1 et 7 séances de 0 à 180 minutes." };
            if (((double?)req["TestDistance"] ?? 0) <= 0)
                errors["model.TestDistance"] = new[] { "La distance du test est requise." };
            if (((DateTime?)req["EndsOn"] ?? DateTime.MinValue).Date <= Store.Now.Date)
                errors["model.EndsOn"] = new[] { "La date de fin doit être dans le futur." };
            return errors;
        }

        /// <summary>
        /// The plan ends on EndsOn and is cut in sub-cycles of four weeks counted back from it, so the first sub-cycle
        /// may hold only its last weeks (the app's plan page expects that). One training per available day.
        /// </summary>
        public static List<JObject> Generate(JObject req, Func<int> nextId)
        {
            double vma = (double)req["TestDistance"] * 10, hrMax = (double?)req["TestMaximumHeartRate"] ?? 0;
            int goal = (int?)req["CoachingPlanGoal"] ?? 0;
            bool walking = (int?)req["CoachingPlanType"] == 2 || goal == 4 || goal == 5 || goal == 6;
            bool beginner = ((int?)req["CoachingPlanLevel"] ?? 0) == 0, noTest = (bool?)req["NoTestGeneration"] ?? false;
            int[] availability = req["UserAvailability"].ToObject<int[]>();
            var today = Store.Now.Date;
            int weeks = Math.Min(52, (int)Math.Ceiling(((DateTime)req["EndsOn"]).Date.Subtract(today).TotalDays / 7));
            int months = (weeks + 3) / 4, firstMonthWeeks = weeks - 4 * (months - 1), planWeek = 0;

            var plan = new List<JObject>();
            for (int month = 1; month <= months; month++)
            {
                var trainings = new JArray();
                for (int week = month == 1 ? 5 - firstMonthWeeks : 1; week <= 4; week++)
                {
                    planWeek++;
                    for (int day = 1; day <= availability.Length; day++)
                    {
                        // Automatic duration: 25 (beginner) or 35 min, two more each week up to an hour, lighter in week 4.
                        int minutes = availability[day - 1] > 0 ? availability[day - 1]
                            : (int)(Math.Min(60, (beginner ? 25 : 35) + 2 * (planWeek - 1)) * (week == 4 ? 0.8 : 1));
                        var exercises = !noTest && !walking && week == 4 && day == Math.Min(2, availability.Length)
                            ? new[] { E1, E2, E32, Resting, Vma, Regen }.Select(t => (t, 6)).ToList()
                            : walking ? WalkingDay(day, minutes) : RunningDay(day, availability.Length, week, minutes);
                        trainings.Add(Training(nextId(), week, day, exercises, vma));
                    }
                }
                var types = trainings.SelectMany(t => t["Exercises"]).Select(e => (int)e["ExerciseType"]).Append(E1).Distinct().OrderBy(t => t);
                plan.Add(new JObject
                {
                    ["Id"] = nextId(),
                    ["SubCycleCharacter"] = month == months ? "Affûtage" : "Développement",
                    ["Trainings"] = trainings,
                    ["ExercisesProperties"] = new JArray(types.Select((t, i) => new JObject
                    {
                        ["Id"] = i + 1, ["ExerciseType"] = t,
                        ["Speed"] = Math.Round(vma * Intensity[t].Vma, 2), ["HeartRate"] = Math.Round(hrMax * Intensity[t].Hr),
                    })),
                    ["ExpirationDate"] = today.AddDays(7 * firstMonthWeeks - 1 + 28 * (month - 1)),
                    ["MonthNumber"] = month,
                    ["CoachingPlanGoal"] = goal,
                });
            }
            return plan;
        }

        /// <summary>Running week: easy run, VMA intervals, long run, regeneration, in that rotation over the available days.</summary>
        static List<(int Type, int Minutes)> RunningDay(int day, int days, int week, int minutes)
        {
            int[] rotation = days == 1 ? new[] { 2 } : days == 2 ? new[] { 0, 1 } : days == 3 ? new[] { 0, 1, 2 } : new[] { 0, 1, 2, 3, 0, 1, 2 };
            int kind = rotation[day - 1];
            if (kind == 1 && minutes >= 20)
            {
                int repetitions = Math.Min(15, (minutes - 15) / 2);
                var intervals = new List<(int, int)> { (E1, 10) };
                for (int i = 0; i < repetitions; i++) { intervals.Add((Vma, 1)); intervals.Add((Regen, 1)); }
                intervals.Add((E1, minutes - 10 - 2 * repetitions));
                return intervals;
            }
            if (kind == 2 && minutes >= 20) return new List<(int, int)> { (E1, 10), (week >= 3 ? E31 : E2, minutes - 15), (Regen, 5) };
            return new List<(int, int)> { (kind == 3 ? Regen : E1, minutes) };
        }

        /// <summary>Walking week: steady walks and fast/normal walk repetitions on alternate days.</summary>
        static List<(int Type, int Minutes)> WalkingDay(int day, int minutes)
        {
            if (minutes < 15) return new List<(int, int)> { (Walk, minutes) };
            if (day % 2 == 1) return new List<(int, int)> { (SlowWalk, 5), (Walk, minutes - 10), (SlowWalk, 5) };
            int repetitions = (minutes - 10) / 4;
            var walk = new List<(int, int)> { (Walk, 5) };
            for (int i = 0; i < repetitions; i++) { walk.Add((FastWalk, 2)); walk.Add((Walk, 2)); }
            walk.Add((SlowWalk, minutes - 5 - 4 * repetitions));
            return walk;
        }

        static JObject Training(int id, int week, int day, List<(int Type, int Minutes)> exercises, double vma)
        {
            var parts = exercises.Where(e => e.Minutes > 0).ToList();
            int minutes = parts.Sum(e => e.Minutes);
            return new JObject
            {
                ["Id"] = id, ["IsDone"] = false, ["TrainingWeekNumber"] = week, ["TrainingDayOfWeekNumber"] = day,
                ["TrainingDuration"] = TimeSpan.FromMinutes(minutes), ["TrainingDurationForWatch"] = minutes * 60L,
                ["Exercises"] = new JArray(parts.Select(e => new JObject
                {
                    ["ExerciseType"] = e.Type, ["Duration"] = TimeSpan.FromMinutes(e.Minutes), ["DurationForWatch"] = e.Minutes * 60L,
                    ["Repetitions"] = 1, ["Sets"] = 1, ["Speed"] = Math.Round(vma * Intensity[e.Type].Vma, 2),
                })),
                ["Activity"] = null, ["ActivityId"] = 0,
                ["Distance"] = Math.Round(parts.Sum(e => vma * Intensity[e.Type].Vma * e.Minutes / 60), 2),
            };
        }

        /// <summary>Race times at a share of the VMA: experienced 5 km 92 %, 10 km 88 %, half 82 %, marathon 76 %; beginners 6 points less.</summary>
        public static object Predictions(double vma, DateTime endDate)
        {
            TimeSpan Time(double km, double share) => TimeSpan.FromSeconds(Math.Round(km / (vma * share) * 3600));
            return new
            {
                BeginDate = Store.Now.Date, EndDate = endDate,
                FiveKmBeginnerTime = Time(5, .86), FiveKmExperiencedTime = Time(5, .92),
                TenKmBeginnerTime = Time(10, .82), TenKmExperiencedTime = Time(10, .88),
                HalfMarathonBeginnerTime = Time(21.0975, .76), HalfMarathonExperiencedTime = Time(21.0975, .82),
                MarathonBeginnerTime = Time(42.195, .70), MarathonExperiencedTime = Time(42.195, .76),
            };
        }
    }
}
