using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lannetra.Core.Services
{
    /// <summary>
    /// FIT points a finished session earns, from the point tables stored at sign-in: the session
    /// itself by its activity type, then the KCAL, BetterMAS and AllWeekSessionDone bonuses.
    /// </summary>
    public class FitService : INotifyPropertyChanged
    {
        private static FitService _instance;
        public static FitService Instance => _instance ?? (_instance = new FitService());

        private List<FitPointsDistributionDTO> _fitPointsDistribution = new List<FitPointsDistributionDTO>();
        private List<BonusFitPointsDistributionDTO> _bonusFitPointsDistribution = new List<BonusFitPointsDistributionDTO>();

        private string _reasonNoFits;
        /// <summary>
        /// Why the last session computed earned nothing; empty when it earned points.
        /// </summary>
        public string ReasonNoFits
        {
            get { return _reasonNoFits; }
            private set
            {
                _reasonNoFits = value;
                OnPropertyChanged("ReasonNoFits");
            }
        }

        private FitService()
        {
        }

        public async Task InitValues()
        {
            var database = await LocalDatabase.LocalDatabase.Instance;
            _fitPointsDistribution = await database.GetAllFitPointsDistribution();
            _bonusFitPointsDistribution = await database.GetAllBonusFitPointsDistribution();
        }

        /// <summary>
        /// Points per event: the activity type's name for the session (running, walking and
        /// elliptical by the minute, cycling by 3 km, any other type the points its table gives),
        /// KCAL for the calories of a session other than running or cycling, BetterMAS for a test
        /// beating the user's VMA, AllWeekSessionDone for the plan session completing its week.
        /// </summary>
        public Task<Dictionary<string, int>> GetFits(ActivityDTO activity)
        {
            var points = new Dictionary<string, int>();
            if (!_fitPointsDistribution.Any() || !_bonusFitPointsDistribution.Any())
            {
                ReasonNoFits = Strings.fits_reason_noDistribution;
                return Task.FromResult(points);
            }

            int minutes = (int)activity.TotalDuration.TotalMinutes;
            int sessionPoints;
            string reason = Strings.fits_reason_tooShort;
            if (IsRunning(activity.ActivityType))
                sessionPoints = minutes * Bonus(FitBonusEvent.RunningMinute);
            else if (IsWalking(activity.ActivityType))
                sessionPoints = minutes * Bonus(FitBonusEvent.WalkingMinute);
            else if (IsCycling(activity.ActivityType))
                sessionPoints = (int)(activity.TotalDistance / 3) * Bonus(FitBonusEvent.Cycling3Km);
            else if (activity.ActivityType == ActivityType.Elliptical || activity.ActivityType == ActivityType.EllipticalTraining)
                sessionPoints = minutes * Bonus(FitBonusEvent.EllipticalMinute);
            else
            {
                sessionPoints = minutes > 0 ? _fitPointsDistribution.FirstOrDefault(x => x.ActivityType == activity.ActivityType)?.FitPoints ?? 0 : 0;
                if (minutes > 0)
                    reason = Strings.fits_reason_activityType;
            }

            if (sessionPoints <= 0)
            {
                ReasonNoFits = reason;
                return Task.FromResult(points);
            }

            points.Add(activity.ActivityType.ToString(), sessionPoints);

            if (!IsRunning(activity.ActivityType) && !IsCycling(activity.ActivityType) && activity.KiloCalories >= 1)
                points.Add(FitBonusEvent.KCAL.ToString(), (int)activity.KiloCalories * Bonus(FitBonusEvent.KCAL));

            if (TestVMA(activity) > (Context.Instance.CurrentUser?.VMA ?? 0))
                points.Add(FitBonusEvent.BetterMAS.ToString(), Bonus(FitBonusEvent.BetterMAS));

            if (CompletesItsWeek(activity))
                points.Add(FitBonusEvent.AllWeekSessionDone.ToString(), Bonus(FitBonusEvent.AllWeekSessionDone));

            ReasonNoFits = string.Empty;
            return Task.FromResult(points);
        }

        private int Bonus(FitBonusEvent bonusEvent)
        {
            return _bonusFitPointsDistribution.FirstOrDefault(x => x.BonusEvent == bonusEvent)?.FitPoints ?? 0;
        }

        /// <summary>
        /// The VMA a running test measured, as the recap announces it: the 20th lap of the first
        /// test, the 5th of a later test, times 10; 0 for any other session.
        /// </summary>
        private static double TestVMA(ActivityDTO activity)
        {
            int lapIndex = activity.ActivityType == ActivityType.RunningTrainingFirstTest ? 19 : activity.ActivityType == ActivityType.RunningTrainingTest ? 4 : -1;
            return lapIndex >= 0 && activity.Laps?.Count > lapIndex ? activity.Laps[lapIndex].TotalDistance * 10 : 0;
        }

        /// <summary>
        /// True when the session belongs to the stored plan and every session of its week is done.
        /// </summary>
        private static bool CompletesItsWeek(ActivityDTO activity)
        {
            if (activity.TrainingId == 0)
                return false;

            var trainings = LocalFileStorage.LocalFileStorage.Instance.LoadCoachingPlan()?.Trainings;
            var training = trainings?.FirstOrDefault(x => x.Id == activity.TrainingId);
            return training != null && training.IsDone && trainings.Where(x => x.TrainingWeekNumber == training.TrainingWeekNumber).All(x => x.IsDone);
        }

        private static bool IsRunning(ActivityType type) => type <= ActivityType.RunningTrainingTest || type == ActivityType.BeginnerTrainingFirstTest
            || type == ActivityType.BeginnerTrainingSecondTest || type == ActivityType.RunningRace;

        private static bool IsCycling(ActivityType type) => type >= ActivityType.Cycling && type <= ActivityType.CyclingTrainingTest;

        private static bool IsWalking(ActivityType type) => type >= ActivityType.Walking && type <= ActivityType.WalkingTrainingTest;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
