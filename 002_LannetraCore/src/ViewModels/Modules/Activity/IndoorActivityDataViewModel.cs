/*
 * Collects the figures that an indoor free session cannot record, after the live screen hands over
 * its ActivityService. It validates the distance and, if the user says heart data exists, the
 * average and maximum heart rate. It then writes them onto the service and builds the activity
 * with its calories. A background task sends the activity to the server, stores it locally with
 * its laps, and rebuilds the service's activity from the stored row. Meanwhile the recap page
 * opens at once with the same service, without waiting for that task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Activity
{
    public class IndoorActivityDataViewModel : BaseViewModel
    {
        /// <summary>
        /// Set from the navigation data; a non-null object of another type makes the cast throw.
        /// </summary>
        private ActivityService activityService;

        private string _distance;
        public string Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                _distance = value;
                OnPropertyChanged("Distance");
            }
        }

        private string _maxHr;
        public string MaxHr
        {
            get
            {
                return _maxHr;
            }
            set
            {
                _maxHr = value;
                OnPropertyChanged("MaxHr");
            }
        }

        private string _avgHr;
        public string AvgHr
        {
            get
            {
                return _avgHr;
            }
            set
            {
                _avgHr = value;
                OnPropertyChanged("AvgHr");
            }
        }

        private bool _hasHeartData;
        public bool HasHeartData
        {
            get
            {
                return _hasHeartData;
            }
            set
            {
                _hasHeartData = value;
                OnPropertyChanged("HasHeartData");
            }
        }

        /// <summary>
        /// The pre-filled 120 and 90 sit exactly on the lower bounds that PerformValidate accepts
        /// for maximum and average heart rate.
        /// </summary>
        public IndoorActivityDataViewModel()
        {
            HasHeartData = true;
            MaxHr = "120";
            AvgHr = "90";
        }

        public override Task InitializeAsync(object navigationData)
        {
            activityService = (ActivityService)navigationData;
            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// A new Command is returned on every read, and it has no CanExecute condition.
        /// </summary>
        public ICommand ToggleHasHeartDataCmd
        {
            get
            {
                return new Command(PerformToggleHasHeartData);
            }
        }

        public ICommand ValidateCmd
        {
            get
            {
                return new Command(PerformValidate);
            }
        }

        private void PerformToggleHasHeartData()
        {
            HasHeartData = !HasHeartData;
        }

        /// <summary>
        /// Nothing is written to the service until the distance parses. The value is divided by
        /// 1000 even on failure, where it is simply 0. Example: "5000" becomes 5.
        /// </summary>
        private void PerformValidate()
        {
            var hasValidDistance = double.TryParse(Distance, out var distance);
            distance = distance / 1000;
            if (!hasValidDistance)
            {
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.error,
                    Message = Strings.manualTrackingData_errorMsg,
                    OkText = Strings.okText
                });
                return;
            }

            // Both values are parsed always, but only checked when HasHeartData is set. Accepted
            // ranges are average 90–190 and maximum 120–210, both inclusive, so an average of 85
            // or a maximum of 215 is rejected.
            var hasValidAvgHr = int.TryParse(AvgHr, out var avgHr);
            var hasValidMaxHr = int.TryParse(MaxHr, out var maxHr);

            if (HasHeartData)
            {
                if (!hasValidAvgHr || !hasValidMaxHr || (avgHr > 190 || avgHr < 90) || (maxHr > 210 || maxHr < 120))
                {
                    UserDialogs.Instance.Alert(new AlertConfig()
                    {
                        Title = Strings.error,
                        Message = $"{Strings.free_session_max_hr_error}\n{Strings.free_session_avg_hr_error}",
                        OkText = Strings.okText
                    });
                    return;
                }
            }
            activityService.Distance = distance;
            // AvgSpeed is distance over hours and pace is minutes per unit distance: 5 over 0.5 h
            // gives 10, and 30 minutes / 5 gives a 6-minute pace. A distance of 0 makes the pace
            // infinite, and the check below then leaves the previous pace in place.
            activityService.AvgSpeed = distance / activityService.ActivityDuration.TotalHours;
            var avgPace = activityService.ActivityDuration.TotalMinutes / distance;
            if (!double.IsInfinity(avgPace) && !double.IsNaN(avgPace))
            {
                activityService.ActivityPace = TimeSpan.FromMinutes(avgPace);
            }
            // Entered heart rates apply only when the service recorded no samples; recorded
            // samples always take precedence.
            if (activityService.HeartRates == null || !activityService.HeartRates.Any())
            {
                if (HasHeartData)
                {
                    activityService.MaxHeartRate = maxHr;
                    activityService.AvgHearthRate = avgHr;
                }
            }

            // The activity is built only after distance, speed, pace and heart rates are set on
            // the service, and its calories use the current user's weight.
            activityService.Activity = activityService.CreateActivity();
            activityService.Activity.KiloCalories = activityService.CalculateCalories(activityService.Activity, Context.Instance.CurrentUser.Weight);
            // This task is not awaited, so the recap below receives the service before the task
            // replaces its Activity and Fits.
            Task.Run(async () =>
            {
                var activityRepository = new ActivityRepository();
                var sentActivity = JsonConvert.SerializeObject(activityService.Activity);
                var returnedActivity = await activityRepository.SendActivity(sentActivity);
                // A non-null server response is stored as synced; otherwise the locally built
                // activity is stored as it is.
                if (returnedActivity != null)
                {
                    returnedActivity.IsSynced = true;
                }
                var dealingActivity = returnedActivity ?? activityService.Activity;
                dealingActivity.HeartRates = activityService.HeartRates != null ? new System.Collections.Generic.List<HeartRateDTO>(activityService.HeartRates) : new System.Collections.Generic.List<HeartRateDTO>();
                var database = await LocalDatabase.Instance;
                // The returned row's LocalId links each stored lap to this session.
                var dbActivity = await database.InsertActivitySession(dealingActivity);
                if (activityService.Activity.Laps != null && activityService.Activity.Laps.Count > 0)
                {
                    await database.InsertLap(activityService.Activity.Laps.Select(x => ActivityHelper.ConvertLapDTOToLapModel(x, dbActivity.LocalId)).ToList());
                }
                // The service's activity is rebuilt from the stored row, and the laps are
                // re-attached from the service with any pace of a day or more reset to zero.
                activityService.Activity = ActivityHelper.ConvertActivityModelToActivityDTO(dbActivity);
                activityService.Activity.Laps = activityService.Laps != null && activityService.Laps.Count > 0
                                                ? activityService.Laps.Select(x => { if (x.Pace.TotalDays >= 1) { x.Pace = TimeSpan.Zero; } return x; }).ToList()
                                                : new System.Collections.Generic.List<LapDTO>();
                activityService.Activity.HeartRates = activityService.HeartRates != null ? new System.Collections.Generic.List<HeartRateDTO>(activityService.HeartRates) : new System.Collections.Generic.List<HeartRateDTO>();
                // Shows "<points> FITs" only for a synced response; otherwise the not-synced text.
                activityService.Fits = returnedActivity?.IsSynced ?? false ? $"{returnedActivity.SessionFitPoints} FITs" : Strings.history_notSynced;
                // The in-progress record is deleted only after the session and its laps are
                // stored.
                database.DeleteActivityInProgress();
            });

            NavigationService.NavigateToAsync<ActivityRecapViewModel>(new ActivityRecapViewModelParams()
            {
                ActivityService = activityService,
                IsHistory = false,
                IsFirstTest = activityService.ActivityType == ActivityType.RunningTrainingFirstTest,
                Requirements = activityService.CoachingPlanRequirements,
                IsPlanGenerated = activityService.IsPlanGenerated
            });
        }
    }
}
