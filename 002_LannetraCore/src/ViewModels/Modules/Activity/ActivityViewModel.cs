/*
 * Drives the live activity screen, from start through stop to the next page. InitializeAsync takes
 * ActivityViewModelParams and configures a single ActivityService. StartActivity subscribes to
 * that service's events. On each duration tick the elapsed time becomes the displayed timer: the
 * current lap time for free sessions, the time left in the current item for trainings, or plain
 * elapsed time otherwise. A lock flag gates the in-run commands. Stopping closes the last lap and
 * stops the service. It then either resets the screen after a race warm-up or navigates to manual
 * data entry or the recap, removing the back stack.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.FreeSession;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using Lannetra.Core.Models.SessionActivity;
using System.Windows.Input;
using Lannetra.Core.Repositories;
using System.Collections.Generic;
using System.Linq;
using Lannetra.Core.Services.LocalDatabase;

namespace Lannetra.Core.ViewModels.Modules.Activity
{
    /// <summary>
    /// TrainingItems is consumed from the front as items finish. CheckpointDuration is measured
    /// from the activity start, so the two must advance together in CompleteTrianingItem.
    /// </summary>
    public class ActivityViewModel : BaseViewModel
    {
        /// <summary>
        /// Each command is created lazily once and cached, so the ChangeCanExecute calls below
        /// reach the same instances the view bound to.
        /// </summary>
        ICommand _startActivityCmd;
        ICommand _pauseActivityCmd;
        ICommand _resumeActivityCmd;
        ICommand _stopActivityCmd;
        ICommand _openOrderableParamsCmd;
        ICommand _skipTrainingItemCmd;
        ICommand _toggleLockCmd;
        ICommand _newLapCmd;

        private bool isLoading;
        private bool isStarting;
        private bool isOutside;
        private bool isRaceWarmup;
        /// <summary>
        /// isLocked is the on-screen lock state; hasLock says whether the lock feature applies at
        /// all, and when it is false the gated commands ignore isLocked.
        /// </summary>
        private bool isLocked;
        private bool hasLock;

        private string startButtonText;
        private TimeSpan checkpointDuration;
        private TimeSpan currentTimerDuration;
        private bool isLongActivity;

        private ObservableCollection<TrainingItemDTO> trainingItems;
        private ObservableCollection<LocationPointDTO> activityLocationPoints;
        private List<LapDTO> laps;

        public ActivityService ActivityService { get; private set; }
        ActivityViewModelParams activityParams;

        /// <summary>
        /// The Android prompt appears only while the "AskForBatteryOptimization" preference is
        /// still true (the default) and the battery service reports no optimization enabled.
        /// Confirm is not awaited, so construction finishes before the user answers.
        /// </summary>
        public ActivityViewModel()
        {
            IsLoading = true;
            StartButtonText = Strings.startText;
            ActivityService = new ActivityService();
            // Shows the service's current duration before anything has started.
            CurrentTimerDuration = ActivityService.ActivityDuration;

            // HasLock defaults to true when the preference was never written, and the screen
            // starts locked, so the gated commands begin disabled.
            HasLock = Preferences.Get("HasLock", true);
            IsLocked = true;

            if (Device.RuntimePlatform == Device.Android)
            {
                bool shouldAsk = Preferences.Get("AskForBatteryOptimization", true);
                bool isBatteryOptimized = DependencyService.Get<IBatteryService>().HasBatteryOptimizationEnabled();
                if (shouldAsk && !isBatteryOptimized)
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Title = Strings.battery_optimization_title,
                        Message = $"{Strings.battery_optimization_description}\n{Strings.battery_optimization_steps1}\n\n{Strings.battery_optimization_steps2}\n{Strings.battery_optimization_steps3}\n{Strings.battery_optimization_steps4}\n{Strings.battery_optimization_steps5}\n{Strings.battery_optimization_steps6}",
                        OkText = Strings.okText,
                        CancelText = Strings.no_thanks,
                        OnAction = (isOk) =>
                        {
                            // Accepting only opens the settings panel and leaves the preference
                            // set, so the prompt can show again next time; declining stores false
                            // and stops future prompts.
                            if (isOk)
                            {
                                DependencyService.Get<IBatteryService>().OpenBatterySettingPanel();
                            }
                            else
                            {
                                Preferences.Set("AskForBatteryOptimization", false);
                            }
                        }
                    });
                }
            }
        }

        private TimeSpan _test1;

        public TimeSpan Test1
        {
            get { return _test1; }
            set
            {
                _test1 = value;
                OnPropertyChanged("Test1");
            }
        }

        private TimeSpan _test2;

        public TimeSpan Test2
        {
            get { return _test2; }
            set
            {
                _test2 = value;
                OnPropertyChanged("Test2");
            }
        }

        private TimeSpan _test3;

        public TimeSpan Test3
        {
            get { return _test3; }
            set
            {
                _test3 = value;
                OnPropertyChanged("Test3");
            }
        }

        /// <summary>
        /// Navigation data of any other type leaves the service unconfigured but still clears
        /// IsLoading. IsOutside is assigned before GenerateActivityParams, which is passed that
        /// value.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            var activityParams = navigationData as ActivityViewModelParams;
            if (activityParams != null)
            {
                ActivityParams = activityParams;
                IsOutside = activityParams.IsOutside;
                // A race starts in warm-up mode; StopActivity clears this flag after the warm-up
                // so that the next start is the race itself.
                IsRaceWarmup = activityParams.IsRace;
                ActivityService.ActivityViewModelParams = activityParams;
                ActivityService.TrainingId = activityParams.TrainingId;
                ActivityService.GenerateActivityParams(IsOutside);
                ActivityService.ActivityType = activityParams.ActivityType;
                if (activityParams.TrainingItems != null)
                {
                    TrainingItems = activityParams.TrainingItems;
                    // The first checkpoint is the first item's duration. With items of 5:00 and
                    // 3:00 it starts at 5:00 and becomes 8:00 when the first item completes. An
                    // empty list gives zero.
                    CheckpointDuration = TrainingItems.FirstOrDefault()?.Duration ?? TimeSpan.Zero;
                }
                ActivityService.InitializeTTS();
            }
            IsLoading = false;
            return base.InitializeAsync(navigationData);
        }

        #region Commands
        /// <summary>
        /// Start stays disabled while IsStarting is true, which blocks a second start from repeated
        /// taps; only the race warm-up reset sets it back to false.
        /// </summary>
        public ICommand StartActivityCmd =>
            _startActivityCmd ?? (_startActivityCmd = new Command(StartActivity, () => !IsStarting));

        public ICommand PauseActivityCmd =>
            _pauseActivityCmd ?? (_pauseActivityCmd = new Command(PauseActivity, IsNotCommandLocked));

        public ICommand ResumeActivityCmd =>
            _resumeActivityCmd ?? (_resumeActivityCmd = new Command(ResumeActivity, IsNotCommandLocked));

        public ICommand StopActivityCmd =>
            _stopActivityCmd ?? (_stopActivityCmd = new Command(() => StopActivity(false), IsNotCommandLocked));

        public ICommand OpenOrderableParamsCmd =>
            _openOrderableParamsCmd ?? (_openOrderableParamsCmd = new Command(PerformOrderableParams));

        public ICommand SkipTrainingItemCmd =>
            _skipTrainingItemCmd ?? (_skipTrainingItemCmd = new Command(PerformSkipTrainingItem, IsNotCommandLocked));

        public ICommand ToggleLockCmd =>
            _toggleLockCmd ?? (_toggleLockCmd = new Command(PerformToggleLock));

        public ICommand NewLapCmd =>
            _newLapCmd ?? (_newLapCmd = new Command(PerformNewLap, IsNotCommandLocked));
        #endregion

        /// <summary>
        /// Reduces to !HasLock || !IsLocked: the gated commands run whenever the lock feature is
        /// off, or when it is on and the screen is unlocked.
        /// </summary>
        bool IsNotCommandLocked() => !HasLock || ((HasLock) && !IsLocked);

        #region Start stop actions
        /// <summary>
        /// A new location collection per start keeps the race track free of warm-up points.
        /// StopSessionFromNotification is added on every start and removed in StopActivity, so at
        /// most one subscription is live.
        /// </summary>
        void StartActivity()
        {
            IsStarting = true;
            ((Command)StartActivityCmd).ChangeCanExecute();
            ActivityLocationPoints = new ObservableCollection<LocationPointDTO>();
            // Handlers are attached on the first start only: the race itself is started after its
            // warm-up reset the screen, and the warm-up's handlers are still attached.
            if (!ActivityParams.IsRace || IsRaceWarmup)
            {
                // Shows the countdown's seconds on the start button while the service counts down
                // to the start.
                ActivityService.CountdownTimerChanged += (sender, timer) => StartButtonText = timer.TotalSeconds.ToString();
                ActivityService.ActivityDurationChanged += ActivityService_ActivityDurationChanged;
                ActivityService.LocationPointAdded += (object sender, LocationPointDTO locationPoint) => ActivityLocationPoints.Add(locationPoint);
            }
            ActivityService.StartActivity();
            ActivityService.StopSessionFromNotification += ActivityService_StopSessionFromNotification;
        }

        /// <summary>
        /// e is the elapsed activity time. Free session: e minus the summed durations of the
        /// finished laps, e.g. 12:00 − (5:00 + 4:00) = 3:00 on the current lap. Training: when e
        /// passes the checkpoint the item completes first, moving the checkpoint, then the
        /// remaining time is shown; with a 5:00 checkpoint, e = 5:01 and a 3:00 next item, it shows
        /// 8:00 − 5:01 = 2:59.
        /// </summary>
        void ActivityService_ActivityDurationChanged(object sender, TimeSpan e)
        {
            if (ActivityParams.IsFreeSession)
            {
                CurrentTimerDuration = e - TimeSpan.FromTicks(Laps?.Sum(x => x.TotalDuration.Ticks) ?? 0);
            }
            else if (TrainingItems != null && TrainingItems.Any())
            {
                if (e.TotalSeconds > CheckpointDuration.TotalSeconds)
                {
                    CompleteTrianingItem();
                }
                CurrentTimerDuration = CheckpointDuration - e;
            }
            else
            {
                CurrentTimerDuration = e;
            }

            // Set from whatever value was just shown, so an hour or more in any mode switches it
            // on.
            IsLongActivity = CurrentTimerDuration.TotalHours >= 1;
        }

        void PauseActivity()
        {
            ActivityService.PauseActivity();
        }

        void ResumeActivity()
        {
            ActivityService.ResumeActivity();
        }

        /// <summary>
        /// forceStop skips the confirmation. The notification handler and the completion of the
        /// last training item use it.
        /// </summary>
        async Task StopActivity(bool forceStop = false)
        {
            if (!forceStop)
            {
                bool result = await UserDialogs.Instance.ConfirmAsync(Strings.stopActivityAlertDialogMessage, Strings.caution, Strings.yesText, Strings.noText);
                if (!result)
                {
                    return;
                }
            }

            UserDialogs.Instance.ShowLoading(Strings.loading);
            // Unsubscribing first keeps a notification during the stop from starting a second,
            // forced stop.
            ActivityService.StopSessionFromNotification -= ActivityService_StopSessionFromNotification;
            var errorCode = 0;
            try
            {
                // Closes the running segment as a lap before the service stops. When the last
                // training item triggered the stop, the list is already empty and
                // CompleteTrianingItem has created that lap, so none is added twice.
                if (ActivityParams.IsFreeSession || ((ActivityParams.IsTraining || ActivityParams.ActivityType == ActivityType.RunningTrainingFirstTest) && TrainingItems.Any()))
                {
                    PerformNewLap();
                }
                errorCode = 1;
                // Only indoor free sessions pass true; these are also the only sessions routed to
                // manual data entry below.
                bool shouldRefreshHr = ActivityParams.IsOutside == false && ActivityParams.IsFreeSession;
                await ActivityService.StopActivity(shouldRefreshHr);
                errorCode = 2;
                // After a race warm-up, the timer, checkpoint, button text and IsStarting are
                // reset. Start is re-enabled and the view gets "ResetView", and no navigation
                // happens. The race then starts with the handlers attached during the warm-up.
                if (IsRaceWarmup)
                {
                    IsRaceWarmup = false;
                    CurrentTimerDuration = new TimeSpan();
                    CheckpointDuration = new TimeSpan();
                    StartButtonText = Strings.startText;
                    IsStarting = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Command)StartActivityCmd).ChangeCanExecute();
                        MessagingCenter.Instance.Send(this, "ResetView");
                        errorCode = 3;
                        UserDialogs.Instance.HideLoading();
                        errorCode = 4;
                    });
                    return;
                }

                // Navigation runs on the main thread. Indoor free sessions go to
                // IndoorActivityDataViewModel with the service, everything else goes to the recap,
                // and removing the back stack keeps the user from returning to this live screen.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (ActivityParams.IsOutside == false && ActivityParams.IsFreeSession)
                    {
                        await NavigationService.NavigateToAsync<IndoorActivityDataViewModel>(ActivityService);
                        await NavigationService.RemoveBackStackAsync(true);
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        errorCode = 51;
                        await NavigationService.NavigateToAsync<ActivityRecapViewModel>(new ActivityRecapViewModelParams()
                        {
                            ActivityService = ActivityService,
                            IsHistory = false,
                            IsFirstTest = activityParams.ActivityType == ActivityType.RunningTrainingFirstTest,
                            Requirements = ActivityService.CoachingPlanRequirements,
                            IsPlanGenerated = ActivityService.IsPlanGenerated
                        });
                        errorCode = 6;
                        await NavigationService.RemoveBackStackAsync(true);
                        errorCode = 7;
                        UserDialogs.Instance.HideLoading();
                    }
                });
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
        }

        void ActivityService_StopSessionFromNotification(object sender, EventArgs e)
        {
            StopActivity(true);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Passes the same service instance to the parameters page, so the changes made there apply
        /// to this run.
        /// </summary>
        void PerformOrderableParams()
        {
            NavigationService.NavigateToAsync<FreeSessionOrderableParamsViewModel>(ActivityService);
        }

        /// <summary>
        /// Skipping applies only while the service reports STARTED and items remain; isSkip makes
        /// the next checkpoint count from now.
        /// </summary>
        void PerformSkipTrainingItem()
        {
            if (ActivityService.ActivityStatus == FreeSessionActivityStatus.STARTED && TrainingItems.Count > 0)
            {
                CompleteTrianingItem(true);
            }
        }

        /// <summary>
        /// Records the finished item as a lap and drops it from the front of the list, which is the
        /// caller's own collection. An empty list forces a stop without the dialog. Otherwise the
        /// voice instructor is switched to its fractioned mode once the next item is a VMA item;
        /// nothing here switches it back. The exercise distance is reset for the new item.
        /// </summary>
        void CompleteTrianingItem(bool isSkip = false)
        {
            ActivityService.CreateNewLap();
            TrainingItems.RemoveAt(0);
            if (TrainingItems.Count == 0)
            {
                StopActivity(true); // Stop the activity (without alert dialog)
                return;
            }
            if (ActivityService.voiceInstructor._fractionned == false && TrainingItems.FirstOrDefault().IsVMA)
            {
                ActivityService.voiceInstructor._fractionned = true;
            }
            var nextItem = TrainingItems.FirstOrDefault();
            // CurrentTimerDuration holds the remaining time (checkpoint − elapsed), so a skip
            // gives elapsed + next duration. Example: checkpoint 5:00, elapsed 3:00, remaining
            // 2:00, next item 3:00 → 5:00 + 1:00 = 6:00, which ends the next item three minutes
            // from now.
            CheckpointDuration += isSkip ? (nextItem.Duration - CurrentTimerDuration) : nextItem.Duration;
            ActivityService.CurrentExerciceDistance = 0.00;
        }

        /// <summary>
        /// Replaces Laps with a new newest-first copy of the service's laps, so the binding sees a
        /// new list rather than an edited one.
        /// </summary>
        void PerformNewLap()
        {
            ActivityService.CreateNewLap();
            Laps = ActivityService.Laps.Reverse().ToList();
        }

        /// <summary>
        /// Only the five gated commands are re-evaluated; Start, OpenOrderableParams and ToggleLock
        /// never depend on the lock.
        /// </summary>
        void PerformToggleLock()
        {
            IsLocked = !IsLocked;
            ((Command)PauseActivityCmd).ChangeCanExecute();
            ((Command)ResumeActivityCmd).ChangeCanExecute();
            ((Command)StopActivityCmd).ChangeCanExecute();
            ((Command)SkipTrainingItemCmd).ChangeCanExecute();
            ((Command)NewLapCmd).ChangeCanExecute();
        }
        #endregion

        #region Properties
        public bool IsOutside
        {
            get { return isOutside; }
            set
            {
                isOutside = value;
                OnPropertyChanged(nameof(IsOutside));
            }
        }

        public string StartButtonText
        {
            get { return startButtonText; }
            set
            {
                startButtonText = value;
                OnPropertyChanged(nameof(StartButtonText));
            }
        }

        public ObservableCollection<TrainingItemDTO> TrainingItems
        {
            get { return trainingItems; }
            set
            {
                trainingItems = value;
                OnPropertyChanged(nameof(TrainingItems));
            }
        }

        /// <summary>
        /// The elapsed time from activity start at which the current item ends, not that item's own
        /// length.
        /// </summary>
        public TimeSpan CheckpointDuration
        {
            get { return checkpointDuration; }
            set
            {
                checkpointDuration = value;
                OnPropertyChanged(nameof(CheckpointDuration));
            }
        }

        /// <summary>
        /// Its meaning depends on the mode: lap time, time left in the item, or elapsed time (see
        /// ActivityService_ActivityDurationChanged).
        /// </summary>
        public TimeSpan CurrentTimerDuration
        {
            get { return currentTimerDuration; }
            set
            {
                currentTimerDuration = value;
                OnPropertyChanged(nameof(CurrentTimerDuration));
            }
        }

        public ObservableCollection<LocationPointDTO> ActivityLocationPoints
        {
            get { return activityLocationPoints; }
            set
            {
                activityLocationPoints = value;
                OnPropertyChanged(nameof(ActivityLocationPoints));
            }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        public bool HasLock
        {
            get { return hasLock; }
            set
            {
                hasLock = value;
                OnPropertyChanged(nameof(HasLock));
            }
        }

        public bool IsRaceWarmup
        {
            get { return isRaceWarmup; }
            set
            {
                isRaceWarmup = value;
                OnPropertyChanged(nameof(IsRaceWarmup));
            }
        }

        public bool IsStarting
        {
            get { return isStarting; }
            set
            {
                isStarting = value;
                OnPropertyChanged(nameof(IsStarting));
            }
        }

        public ActivityViewModelParams ActivityParams
        {
            get
            {
                return activityParams;
            }
            set
            {
                activityParams = value;
                OnPropertyChanged(nameof(ActivityParams));
            }
        }

        public List<LapDTO> Laps
        {
            get
            {
                return laps;
            }
            set
            {
                laps = value;
                OnPropertyChanged(nameof(Laps));
            }
        }

        public bool IsLongActivity
        {
            get
            {
                return isLongActivity;
            }
            set
            {
                isLongActivity = value;
                OnPropertyChanged(nameof(IsLongActivity));
            }
        }
        #endregion
    }

    /// <summary>
    /// The flags IsFreeSession, IsTraining and IsRace choose how the timer, the lap closing and the
    /// stop behave. TrainingItems is taken by reference, so items removed during the run disappear
    /// from this object too.
    /// </summary>
    public class ActivityViewModelParams
    {
        public bool IsOutside { get; set; }
        public ActivityType ActivityType { get; set; }
        public int TrainingId { get; set; }
        public ObservableCollection<TrainingItemDTO> TrainingItems { get; set; }
        public ActivityViewModelRaceParams RaceParams { get; set; }
        public CoachingPlanRequirementsDTO Requirements { get; set; }
        public bool IsTraining { get; set; }
        public bool IsRace { get; set; }
        public bool IsFreeSession { get; set; }
    }

    public class ActivityViewModelRaceParams
    {
        public double RaceDistance { get; set; }
        public TimeSpan RacePredictionTime { get; set; }
        public double RaceAvgSpeed { get; set; }
        public double WarmupSpeed { get; set; }
        public string RaceLabel { get; set; }
    }
}
