/*
 * Kinds of recorded activity, grouped into running, cycling and walking variants, tests, then
 * other sports. Values are implicit, so each member's number comes from its position, and
 * inserting or reordering members renumbers every member after it.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum ActivityType
    {
        Running,
        RunningTraining,
        RunningTrainingFirstTest,
        RunningTrainingTest,

        Cycling,
        CyclingTraining,
        CyclingTrainingFirstTest,
        CyclingTrainingTest,

        Walking,
        WalkingTraining,
        WalkingTrainingFirstTest,
        WalkingTrainingTest,
        BeginnerTrainingFirstTest,
        BeginnerTrainingSecondTest,
        RunningRace,

        Elliptical,
        EllipticalTraining,
        FitbitManual,
        FitbitTracked,

        MountainBiking,
        Hiking,
        WinterSports,
        Climbing,
        Swimming,
        WaterSports,
        Rowing,
        Athletic,
        MultiSports,
        Gymnastics,
        CombatSports,
        StrengthTraining,
        Dance,
        Yoga,
        Gardening,
        Wheelchair,
        Other,
        /// <summary>
        /// RacketSport comes after Other and so has value 36.
        /// </summary>
        RacketSport,
    }
}
