/*
 * Displays one coaching-plan sub-cycle as up to four weekly pages of daily training cards, and
 * lets the user start, schedule or delete those trainings. InitializeAsync takes the SubCycleDTO
 * from navigation and sets the lock-screen texts. It then counts which trailing weeks hold
 * trainings, picks the start week by comparing today with the sub-cycle's expiration date, and
 * builds that week's cards at once while the other weeks are built on a background task. The UI
 * reads the chosen week and day through DailyTrainingsToDisplay and DailyTrainingsItemsToDisplay,
 * which are derived from DailyTrainings, SelectedWeekIndex and DailyTrainingPosition, so any code
 * that changes those three must raise both derived properties. Week tabs only move the selected
 * index, while the start, calendar and delete commands work on the shown day or the whole plan
 * through dialogs, permissions, navigation and the repository.
 */
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.ViewModels.Pages;
using PropertyChanged;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Lannetra.Core.ViewModels.Modules.TrainingPlan
{
    /// <summary>
    /// Fody's PropertyChanged weaver adds INotifyPropertyChanged here, but every property below
    /// also raises its own change by hand, and the derived display properties are raised explicitly
    /// wherever their inputs change.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class TrainingPlanViewModel : BaseViewModel
    {
        private readonly CoachingPlanRepository coachingPlanRepository;
        private SubCycleDTO subCycle;
        private ObservableCollection<DailyTraining> displayedTrainings;
        private List<TrainingItemDTO> trainingItems;
        private DateTime startPeriodDate;
        private DateTime endPeriodDate;
        /// <summary>
        /// Number of available week pages, from 1 to 4. Pages are counted from the end of the
        /// sub-cycle, so with 3 pages the available weeks are indexes 1 to 3 and index 0 stays
        /// empty.
        /// </summary>
        private int numberOfPages;
        /// <summary>
        /// Zero-based week index: index i shows trainings whose TrainingWeekNumber is i + 1.
        /// </summary>
        private int selectedWeekIndex;
        private int dailyTrainingPosition;
        private List<int> weekItems;
        /// <summary>
        /// Always holds four week collections, one per index 0 to 3, because InitiliazeData fills
        /// it while numberOfPages is still 4. Unavailable weeks keep their empty collections.
        /// </summary>
        private ObservableCollection<ObservableCollection<DailyTraining>> _dailyTrainings;
        private ICommand week1TappedCmd;
        private ICommand week2TappedCmd;
        private ICommand week3TappedCmd;
        private ICommand week4TappedCmd;
        private ICommand startTrainingCmd;
        private ICommand addToCalendarCmd;
        private ICommand deleteCoachingPlanCmd;
        private ICommand onDemandTestCmd;
        private string lockScreenDescription;
        private string lockScreenButtonText;
        private bool _hasWeek1;
        private bool _hasWeek2;
        private bool _hasWeek3;
        private bool _hasWeek4;

        public ObservableCollection<ObservableCollection<DailyTraining>> DailyTrainings
        {
            get => _dailyTrainings;
            set
            {
                _dailyTrainings = value;
                OnPropertyChanged(nameof(DailyTrainings));
            }
        }
        /// <summary>
        /// These return null until DailyTrainings holds the week of SelectedWeekIndex and its day of
        /// DailyTrainingPosition: InitiliazeData assigns it empty before GenerateDailyCard fills it.
        /// </summary>
        public ObservableCollection<DailyTraining> DailyTrainingsToDisplay => DailyTrainings?.ElementAtOrDefault(SelectedWeekIndex);
        public List<TrainingItemDTO> DailyTrainingsItemsToDisplay
        {
            get
            {
                return DailyTrainings?.ElementAtOrDefault(SelectedWeekIndex)?.ElementAtOrDefault(DailyTrainingPosition)?.TrainingItems;
            }
        }

        /// <summary>
        /// The repository is created directly rather than injected, and it is used only to delete
        /// the plan.
        /// </summary>
        public TrainingPlanViewModel()
        {
            coachingPlanRepository = new CoachingPlanRepository();
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The navigation data must be a SubCycleDTO, and any other type throws
            // InvalidCastException. If it is null, SubCycle stays null and
            // SetNumberOfAvailableWeeks throws when it reads SubCycle.Trainings.
            SubCycle = (SubCycleDTO)navigationData;
            HandleSubscription();
            // InitiliazeData contains no await, so it runs to its end before the base call, and
            // SelectedWeekIndex and the first week's cards are already set when initialization
            // returns.
            InitiliazeData();
            return base.InitializeAsync(navigationData);
        }

        private void HandleSubscription()
        {
            // No texts are set when the user has an active subscription, because the lock screen
            // is not shown in that case.
            if (!HasLockScreen)
            {
                return;
            }

            // Any subscription in the list, even an expired one, selects the text for users who
            // cannot start a trial. Only a null or empty list offers the trial.
            if (Context.Instance.CurrentUser.Subscriptions != null && Context.Instance.CurrentUser.Subscriptions.Any())
            {
                LockScreenDescription = Strings.plan_subscribeTextCannotTrial;
                LockScreenButtonText = Strings.plan_subscribeNow;
                return;
            }

            LockScreenDescription = Strings.plan_subscribeTextCanTrial;
            LockScreenButtonText = Strings.plan_trialNow;
        }

        private async void InitiliazeData()
        {
            // Four pages are assumed first so that DailyTrainings always gets four slots.
            // SetNumberOfAvailableWeeks then lowers the count.
            numberOfPages = 4;
            DailyTrainingPosition = 0;
            DailyTrainings = new ObservableCollection<ObservableCollection<DailyTraining>>();

            for (int i = 0; i < numberOfPages; ++i)
            {
                DailyTrainings.Add(new ObservableCollection<DailyTraining>());
            }

            // The order matters: SetStartWeek, called from GenerateBottomTabs, switches on
            // numberOfPages, and GenerateDailyCard reads the SelectedWeekIndex that
            // GenerateBottomTabs sets.
            SetNumberOfAvailableWeeks();
            GenerateBottomTabs();
            GenerateDailyCard();
        }

        /// <summary>
        /// Finds how many trailing weeks hold trainings by looking at weeks 1 to 3 only; week 4 is
        /// never checked. The branches are tried in order, and the first one that matches wins.
        /// </summary>
        private void SetNumberOfAvailableWeeks()
        {
            // ToList never returns null, so the null checks below always pass and only Any()
            // decides each branch.
            var weekOne = SubCycle.Trainings.Where(t => t.TrainingWeekNumber == 1).ToList();
            var weekTwo = SubCycle.Trainings.Where(t => t.TrainingWeekNumber == 2).ToList();
            var weekThree = SubCycle.Trainings.Where(t => t.TrainingWeekNumber == 3).ToList();

            // Example: week 1 is empty and week 2 has trainings, so there are 3 pages (weeks 2 to
            // 4). Week 2 empty with week 3 filled gives 2 pages. Week 3 empty gives 1 page and
            // shows an alert, whatever weeks 1 and 2 hold.
            if (!(weekOne != null && weekOne.Any()) &&
                (weekTwo != null && weekTwo.Any()))
            {
                numberOfPages = 3;
            }
            else if (!(weekTwo != null && weekTwo.Any()) &&
                (weekThree != null && weekThree.Any()))
            {
                numberOfPages = 2;
            }
            else if (!(weekThree != null && weekThree.Any()))
            {
                numberOfPages = 1;

                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.information,
                    Message = Strings.plan_oneWeek,
                    OkText = Strings.okText,
                });
            }
            else if (numberOfPages != 2)
            {
                // On this path numberOfPages still holds the 4 that InitiliazeData set, so the
                // condition is true and the count stays at 4.
                numberOfPages = 4;
            }

            // These flags and the four CanExecute lambdas use the same thresholds.
            // ChangeCanExecute makes bound buttons query CanExecute again, and the cast requires
            // the lazily created commands to be Xamarin.Forms Command instances.
            HasWeek1 = numberOfPages >= 4;
            HasWeek2 = numberOfPages >= 3;
            HasWeek3 = numberOfPages >= 2;
            HasWeek4 = numberOfPages >= 1;

            ((Command)Week1TappedCmd).ChangeCanExecute();
            ((Command)Week2TappedCmd).ChangeCanExecute();
            ((Command)Week3TappedCmd).ChangeCanExecute();
            ((Command)Week4TappedCmd).ChangeCanExecute();
        }

        /// <summary>
        /// Builds the cards for one week, using weekIndex or, when it is absent, SelectedWeekIndex.
        /// It then updates the period dates and the derived properties, and starts the background
        /// build of the other available weeks.
        /// </summary>
        private void GenerateDailyCard(int? weekIndex = null)
        {
            var weekNumber = weekIndex ?? SelectedWeekIndex;
            // DailyTrainings.Count is 4, so this yields the indexes of the trailing available
            // pages. Example: with 3 pages it gives 1, 2, 3.
            var pageIndexes = Enumerable.Range(DailyTrainings.Count - numberOfPages, numberOfPages);
            var mockDailyTrainings = new ObservableCollection<DailyTraining>();
            // The zero-based index is shifted by one because TrainingWeekNumber starts at 1.
            var dailyTrainings = SubCycle.Trainings.Where(x => x.TrainingWeekNumber == weekNumber + 1);

            foreach (var training in dailyTrainings)
            {
                // Each card gets its own item list from CoachingPlanHelper, and
                // GenerateTrainingTitle uses that same list to estimate the distance.
                var trainingItems = CoachingPlanHelper.InitializeListViewAdapter(SubCycle, weekNumber + 1, training);
                var dailyTraining = new DailyTraining()
                {
                    Title = GenerateTrainingTitle(training, trainingItems),
                    Training = training,
                    TrainingItems = trainingItems
                };
                mockDailyTrainings.Add(dailyTraining);
            }

            // Replacing the slot with a new collection, instead of editing it in place, makes
            // DailyTrainings raise a Replace change. DailyTrainingsToDisplay then hands the view
            // the new collection.
            DailyTrainings[weekNumber] = mockDailyTrainings;
            GeneratePeriodStartEndDate(weekNumber);
            // The SelectedWeekIndex setter does not raise these derived properties, so the code
            // that changes their inputs raises them.
            OnPropertyChanged(nameof(DailyTrainingsToDisplay));
            OnPropertyChanged(nameof(DailyTrainingsItemsToDisplay));
            GenerateBackgroundWeeks(pageIndexes, weekNumber);
        }

        /// <summary>
        /// This builds the pages on a thread-pool task and replaces them in DailyTrainings one by one
        /// on the main thread, raising the shown week's change in case the user opened that page first.
        /// </summary>
        private void GenerateBackgroundWeeks(IEnumerable<int> pageIndexes, int weekNumber)
        {
            Task.Run(() =>
            {
                // The week that is already built is skipped. The lambda captures SubCycle, so
                // reassigning SubCycle while this task runs affects the pages it still has to
                // build.
                foreach (var pageIndex in pageIndexes.Where(x => x != weekNumber))
                {
                    var mockDailyTrainings = new ObservableCollection<DailyTraining>();
                    var dailyTrainings = SubCycle.Trainings.Where(x => x.TrainingWeekNumber == pageIndex + 1);

                    foreach (var training in dailyTrainings)
                    {
                        var trainingItems = CoachingPlanHelper.InitializeListViewAdapter(SubCycle, pageIndex + 1, training);
                        var dailyTraining = new DailyTraining()
                        {
                            Title = GenerateTrainingTitle(training, trainingItems),
                            Training = training,
                            TrainingItems = trainingItems
                        };
                        mockDailyTrainings.Add(dailyTraining);
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DailyTrainings[pageIndex] = mockDailyTrainings;
                        OnPropertyChanged(nameof(DailyTrainingsToDisplay));
                        OnPropertyChanged(nameof(DailyTrainingsItemsToDisplay));
                    });
                }
            });
        }

        /// <summary>
        /// Sets the start week and the four tab labels. Labels are absolute week numbers, found
        /// from the sub-cycle's MonthNumber.
        /// </summary>
        private void GenerateBottomTabs()
        {
            SelectedWeekIndex = SetStartWeek();

            // Each month covers four weeks. Example: MonthNumber 2 gives labels 5, 6, 7 and 8.
            var week1 = ((SubCycle.MonthNumber - 1) * 4) + 1;
            var week2 = ((SubCycle.MonthNumber - 1) * 4) + 2;
            var week3 = ((SubCycle.MonthNumber - 1) * 4) + 3;
            var week4 = ((SubCycle.MonthNumber - 1) * 4) + 4;

            // For every goal except the four listed, labels count down within 24 weeks instead of
            // up. Example: MonthNumber 2 gives 20, 19, 18 and 17, and MonthNumber 1 gives 24, 23,
            // 22 and 21.
            if (SubCycle.CoachingPlanGoal != CoachingPlanGoal.WeightLoss &&
                SubCycle.CoachingPlanGoal != CoachingPlanGoal.WeightLoss2 &&
                SubCycle.CoachingPlanGoal != CoachingPlanGoal.Walking &&
                SubCycle.CoachingPlanGoal != CoachingPlanGoal.Football1)
            {
                week1 = 24 - week1 + 1;
                week2 = 24 - week2 + 1;
                week3 = 24 - week3 + 1;
                week4 = 24 - week4 + 1;
            }

            // The list always has four labels, even when fewer pages are available; HasWeek1 to
            // HasWeek4 control which tabs are usable.
            WeekItems = new List<int> { week1, week2, week3, week4 };
        }

        /// <summary>
        /// Returns the zero-based week whose date range, as set by GeneratePeriodStartEndDate,
        /// contains the current time. The result is raised to the first available page when the
        /// current week is not available.
        /// </summary>
        private int SetStartWeek()
        {
            // These are the start dates of week indexes 1, 2 and 3. Example: with ExpirationDate
            // on day 30 they fall on days 10, 17 and 24.
            var w100 = SubCycle.ExpirationDate.AddDays(-20);
            var w150 = SubCycle.ExpirationDate.AddDays(-13);
            var w200 = SubCycle.ExpirationDate.AddDays(-6);

            // Example: with expiration on day 30 and now on day 20, the current time is on or
            // after day 17 but before day 24, so index 2 is returned for 2, 3 or 4 pages. With 1
            // page, index 3 is returned regardless of the date.
            switch (numberOfPages)
            {
                case 1:
                    return 3;
                case 2:
                    if (DateTime.Now >= w200)
                    {
                        return 3;
                    }
                    else
                    {
                        return 2;
                    }
                case 3:
                    if (DateTime.Now >= w200)
                    {
                        return 3;
                    }
                    else if (DateTime.Now >= w150)
                    {
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                case 4:
                    if (DateTime.Now >= w200)
                    {
                        return 3;
                    }
                    else if (DateTime.Now >= w150)
                    {
                        return 2;
                    }
                    else if (DateTime.Now >= w100)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                // Not reached when SetNumberOfAvailableWeeks has run first, because it always
                // leaves numberOfPages between 1 and 4.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fills TrainingItems for one training from the background. The list is cleared first so
        /// that bound views empty out while the new list is built.
        /// </summary>
        public async Task GenerateDetails(int dailyPosition, int? weekNumber)
        {
            TrainingItems = null;
            List<TrainingItemDTO> tempTrainingItems = null;
            await Task.Run(() =>
            {
                // dailyPosition indexes the whole SubCycle.Trainings list rather than one week,
                // and a position past its end throws. The week value is passed exactly as given.
                tempTrainingItems = CoachingPlanHelper.InitializeListViewAdapter(SubCycle, weekNumber ?? SelectedWeekIndex, SubCycle.Trainings[dailyPosition]);
            });

            // The continuation after await resumes on the caller's context, so when called from
            // the UI thread the property change is raised there.
            TrainingItems = tempTrainingItems;
        }

        /// <summary>
        /// Maps a zero-based week index to seven-day ranges counted back from ExpirationDate, with
        /// each range ending where the next one starts. Example: index 1 runs from expiration minus
        /// 20 days to expiration minus 13 days.
        /// </summary>
        private void GeneratePeriodStartEndDate(int weekNumber)
        {
            switch (weekNumber)
            {
                case 0:
                    StartPeriodDate = SubCycle.ExpirationDate.AddDays(-27);
                    EndPeriodDate = SubCycle.ExpirationDate.AddDays(-20);
                    break;
                case 1:
                    StartPeriodDate = SubCycle.ExpirationDate.AddDays(-20);
                    EndPeriodDate = SubCycle.ExpirationDate.AddDays(-13);
                    break;
                case 2:
                    StartPeriodDate = SubCycle.ExpirationDate.AddDays(-13);
                    EndPeriodDate = SubCycle.ExpirationDate.AddDays(-6);
                    break;
                case 3:
                    StartPeriodDate = SubCycle.ExpirationDate.AddDays(-6);
                    EndPeriodDate = SubCycle.ExpirationDate;
                    break;
                // Any other index shows the whole 27-day span of the sub-cycle.
                default:
                    StartPeriodDate = SubCycle.ExpirationDate.AddDays(-27);
                    EndPeriodDate = SubCycle.ExpirationDate;
                    break;
            }
        }

        /// <summary>
        /// Each week command is created on first access and cached. Its CanExecute uses the same
        /// page threshold as the matching HasWeek flag, and it is queried again only when
        /// ChangeCanExecute is raised, which this class does only in SetNumberOfAvailableWeeks.
        /// </summary>
        public ICommand Week1TappedCmd => week1TappedCmd ??
            (week1TappedCmd = new Command(() => PerformWeekTapped(0),
                                              () => !IsBusy && numberOfPages >= 4));

        public ICommand Week2TappedCmd => week2TappedCmd ??
            (week2TappedCmd = new Command(() => PerformWeekTapped(1),
                                              () => !IsBusy && numberOfPages >= 3));

        public ICommand Week3TappedCmd => week3TappedCmd ??
            (week3TappedCmd = new Command(() => PerformWeekTapped(2),
                                              () => !IsBusy && numberOfPages >= 2));

        public ICommand Week4TappedCmd => week4TappedCmd ??
            (week4TappedCmd = new Command(() => PerformWeekTapped(3),
                                              () => !IsBusy && numberOfPages >= 1));

        /// <summary>
        /// The lambda drops the Task that PerformStartTraining returns, so the command returns as
        /// soon as the method reaches its first await.
        /// </summary>
        public ICommand StartTrainingCmd => startTrainingCmd ??
            (startTrainingCmd = new Command(() => PerformStartTraining(),
                                      () => !IsBusy));

        public ICommand AddToCalendarCmd => addToCalendarCmd ??
            (addToCalendarCmd = new Command(PerformAddToCalendar, () => !IsBusy));

        public ICommand DeleteCoachingPlanCmd => deleteCoachingPlanCmd ??
            (deleteCoachingPlanCmd = new Command(() => PerformDeleteCoachingPlan(),
                                                () => !IsBusy));

        public ICommand OnDemandTestCmd => onDemandTestCmd ??
            (onDemandTestCmd = new Command(PerformOnDemandTest, () => !IsBusy));

        /// <summary>
        /// Unlike the other commands, this getter builds a new Command on each access.
        /// </summary>
        public ICommand ChooseSubscriptionCmd => new Command(PerformChooseSubscription);

        private void PerformChooseSubscription()
        {
            // Neither navigation call is awaited, so they start one after the other without
            // waiting for the first to finish.
            NavigationService.NavigateToAsync<SubscriptionPageViewModel>();
            NavigationService.RemoveBackStackAsync(true);
        }

        private void PerformOnDemandTest()
        {
            NavigationService.NavigateToAsync<OnDemandTestViewModel>();
        }

        /// <summary>
        /// Asks for confirmation, then deletes the plan on the server. Local state is updated only
        /// as the server result allows.
        /// </summary>
        private async Task PerformDeleteCoachingPlan()
        {
            var confirmResponse = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Title = Strings.warning,
                Message = Strings.subscription_confirmDelete,
                OkText = Strings.yesText,
                CancelText = Strings.noText
            });

            if (!confirmResponse)
            {
                return;
            }

            // The repository returns a bool success flag rather than throwing for a failed delete.
            var deleteResponse = await coachingPlanRepository.DeleteCoachingPlan(SubCycle.Id);

            // The flag is saved in both cases. A failed delete sets HasCoachingPlan to true, and a
            // successful one sets it to false.
            Context.Instance.CurrentUser.HasCoachingPlan = !deleteResponse;
            LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

            if (!deleteResponse)
            {
                UserDialogs.Instance.Alert(Strings.register_connectivityIssue, Strings.error, Strings.okText);
                return;
            }

            // The cached plan is cleared only after the server delete succeeds, and then the app
            // returns to the root page.
            LocalFileStorage.Instance.SaveCoachingPlan(null);
            NavigationService.ReturnToRootAsync();
        }

        /// <summary>
        /// Turns the shown day's items into one calendar event text, one line per item.
        /// </summary>
        private void PerformAddToCalendar()
        {
            string trainingItem = string.Empty;
            // This loop is outside the try block, so when no day is selected and the list is null,
            // the exception is not turned into the alert.
            foreach (var item in DailyTrainingsItemsToDisplay)
            {
                // The heart rate is cast to int, which drops any fraction. Example: 152.7 appears
                // as 152bpm.
                trainingItem += $"{item.TrainingLabel}: {item.Duration} - {item.SpeedMax} km/h - {(int)item.HeartrateMax}bpm{Environment.NewLine}";
            }
            // TrimEnd removes any trailing carriage-return or line-feed characters, which drops
            // the separator after the last line.
            trainingItem = trainingItem.TrimEnd(Environment.NewLine.ToCharArray());

            // Any exception from resolving or calling the calendar service is shown as a generic
            // error alert and then swallowed.
            try
            {
                DependencyService.Get<ICalendarService>().AddTrainingEventToCalendar(trainingItem);
            }
            catch
            {
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.subscription_error,
                    Message = Strings.errorHasOccured,
                    OkText = Strings.okText,
                });
            }

        }

        private async Task PerformStartTraining()
        {
            // ElementAt throws if DailyTrainingPosition is past the end of the shown week's cards.
            var todayTraining = DailyTrainingsToDisplay.ElementAt(DailyTrainingPosition);
            // Finished trainings cannot be started again, and the tap is ignored without any
            // message.
            if (todayTraining.Training.IsDone)
            {
                return;
            }

            // The order of this array matters: the action sheet returns the chosen label, and that
            // label is matched by index below.
            var activityModes = new string[] {
                Strings.plan_trainingModeOutdoor,
                Strings.plan_trainingModeIndoor,
                Strings.plan_trainingModeIndoorCycling,
                Strings.plan_trainingModeElliptical
            };

            var activityParams = new ActivityViewModelParams()
            {
                TrainingItems = new ObservableCollection<TrainingItemDTO>(DailyTrainingsItemsToDisplay),
                TrainingId = todayTraining?.Training?.Id ?? 0,
                IsTraining = true,
                ActivityType = ActivityType.RunningTraining
            };

            // A training with any Resting exercise is started outdoors as a test, without the mode
            // choice. This also includes a rest day whose only exercise is Resting.
            if (todayTraining.Training.Exercises.Any(x => x.ExerciseType == ExerciseType.Resting))
            {
                activityParams.IsOutside = true;
                activityParams.ActivityType = ActivityType.RunningTrainingTest;

                // Location permission is needed before the last known position is read.
                var permissionGpsStatus = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();
                if (permissionGpsStatus != PermissionStatus.Granted)
                {
                    UserDialogs.Instance.Alert(string.Format(Strings.missing_permission, "GPS"), Strings.error, Strings.okText);
                    IsBusy = false;
                    return;
                }

                UserDialogs.Instance.ShowLoading(Strings.loading);
                try
                {
                    // The cached last position is used first. A new location fix is requested only
                    // when no position is cached.
                    Context.Instance.UserCurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                    if (Context.Instance.UserCurrentLocation == null)
                    {
                        Context.Instance.UserCurrentLocation = await Geolocation.GetLocationAsync();
                    }

                    await NavigationService.NavigateToAsync<ActivityViewModel>(activityParams);
                }
                catch (Exception)
                {
                    UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
                }
                finally
                {
                    // The loading dialog is hidden only after navigation returns or fails.
                    UserDialogs.Instance.HideLoading();
                }
                return;
            }

            // Cancel or dismissal returns a string that matches none of the labels, so the final
            // else ends the method.
            string result = await UserDialogs.Instance.ActionSheetAsync(title: Strings.plan_trainingMode, cancel: Strings.cancel, destructive: null, buttons: activityModes);
            if (result == activityModes[0])
            {
                activityParams.IsOutside = true;
                activityParams.ActivityType = ActivityType.RunningTraining;
            }
            else if (result == activityModes[1])
            {
                activityParams.IsOutside = false;
                activityParams.ActivityType = ActivityType.RunningTraining;
            }
            else if (result == activityModes[2])
            {
                activityParams.IsOutside = false;
                activityParams.ActivityType = ActivityType.CyclingTraining;
            }
            else if (result == activityModes[3])
            {
                activityParams.IsOutside = false;
                activityParams.ActivityType = ActivityType.EllipticalTraining;
            }
            else
            {
                return;
            }

            // Indoor, cycling and elliptical modes need a Bluetooth device to be connected. The
            // outdoor mode does not check for one.
            if (!activityParams.IsOutside && !BluetoothService.Instance.HasDeviceConnected)
            {
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.caution,
                    Message = Strings.plan_needHR,
                    OkText = Strings.okText,
                });
                return;
            }

            // Location permission is asked for in every mode, indoor ones included, because the
            // current location is stored before navigating.
            var permissionStatus = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();
            if (permissionStatus != PermissionStatus.Granted)
            {
                UserDialogs.Instance.Alert(string.Format(Strings.missing_permission, "GPS"), Strings.error, Strings.okText);
                IsBusy = false;
                return;
            }
            UserDialogs.Instance.ShowLoading(Strings.loading);
            try
            {
                Context.Instance.UserCurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                if (Context.Instance.UserCurrentLocation == null)
                {
                    Context.Instance.UserCurrentLocation = await Geolocation.GetLocationAsync();
                }

                await NavigationService.NavigateToAsync<ActivityViewModel>(activityParams);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Switches the shown week without rebuilding it: the page comes from GenerateDailyCard or
        /// from the background build. The method has no await, so IsBusy is true only while it
        /// runs.
        /// </summary>
        private async Task PerformWeekTapped(int weekNumber)
        {
            IsBusy = true;
            SelectedWeekIndex = weekNumber;
            // The day position is reset to the first card of the new week. Its setter also raises
            // DailyTrainingsItemsToDisplay.
            if (DailyTrainingPosition != 0)
            {
                DailyTrainingPosition = 0;
            }

            // The dates are updated before the derived properties are raised, so the header and
            // the cards change together.
            GeneratePeriodStartEndDate(SelectedWeekIndex);

            OnPropertyChanged(nameof(DailyTrainingsToDisplay));
            OnPropertyChanged(nameof(DailyTrainingsItemsToDisplay));
            IsBusy = false;
        }

        /// <summary>
        /// Builds a card title from a training-type label followed by the estimated distance. Only
        /// the first matching label branch applies.
        /// </summary>
        private string GenerateTrainingTitle(TrainingDTO training, List<TrainingItemDTO> trainingItems)
        {
            string normalOrRest = Strings.normal;
            // A training with only one exercise, which is Resting, is a rest day. With no
            // exercises at all, the title falls through to the normal label.
            if (training.Exercises.Count == 1 && training.Exercises[0].ExerciseType == ExerciseType.Resting)
            {
                normalOrRest = Strings.rest;
            }
            else if (training.Exercises.Exists(x => x.ExerciseType == ExerciseType.Resting))
            {
                normalOrRest = Strings.evaluation;
            }
            else if (training.Exercises.Exists(x => x.ExerciseType == ExerciseType.RunningVMATraining ||
                                                    x.ExerciseType == ExerciseType.RunningVMA2Training))
            {
                normalOrRest = Strings.shortSplitted;
            }
            else if (training.Exercises.Exists(x => x.ExerciseType == ExerciseType.RunningEndurance32))
            {
                normalOrRest = Strings.longSplitted;
            }
            else if (SubCycle.CoachingPlanGoal == CoachingPlanGoal.Football1)
            {
                normalOrRest = ClubService.GetClubPlanExerciseName(training.TrainingWeekNumber, training.TrainingDayOfWeekNumber);
            }

            // The distance estimate is the sum of hours times maximum speed for each item.
            // Example: 30 minutes at 10 km/h plus 15 minutes at 12 km/h gives 5 + 3 = 8, shown as
            // ±8.0 km.
            double kmStimated = 0.0;
            foreach (var trainingItem in trainingItems)
            {
                kmStimated += trainingItem.Duration.TotalHours * trainingItem.SpeedMax;
            }
            // The F1 format uses the current culture, so the decimal separator follows the device
            // locale.
            normalOrRest += $" - ±{kmStimated:F1} km";

            return normalOrRest;
        }

        public SubCycleDTO SubCycle
        {
            get => subCycle;
            set
            {
                subCycle = value;
                OnPropertyChanged(nameof(SubCycle));
            }
        }
        public ObservableCollection<DailyTraining> DisplayedTrainings
        {
            get { return displayedTrainings; }
            set
            {
                displayedTrainings = value;
                OnPropertyChanged(nameof(DisplayedTrainings));
            }
        }
        public DateTime StartPeriodDate
        {
            get => startPeriodDate;
            set
            {
                startPeriodDate = value;
                OnPropertyChanged(nameof(StartPeriodDate));
            }
        }
        public DateTime EndPeriodDate
        {
            get => endPeriodDate;
            set
            {
                endPeriodDate = value;
                OnPropertyChanged(nameof(EndPeriodDate));
            }
        }
        public List<TrainingItemDTO> TrainingItems
        {
            get => trainingItems;
            set
            {
                trainingItems = value;
                OnPropertyChanged(nameof(TrainingItems));
            }
        }
        public List<int> WeekItems
        {
            get => weekItems;
            set
            {
                weekItems = value;
                OnPropertyChanged(nameof(WeekItems));
            }
        }

        /// <summary>
        /// Changing the day also raises DailyTrainingsItemsToDisplay, because that property is
        /// derived from this index.
        /// </summary>
        public int DailyTrainingPosition
        {
            get => dailyTrainingPosition;
            set
            {
                dailyTrainingPosition = value;
                OnPropertyChanged(nameof(DailyTrainingPosition));
                OnPropertyChanged(nameof(DailyTrainingsItemsToDisplay));
            }
        }

        /// <summary>
        /// This setter does not raise DailyTrainingsToDisplay or DailyTrainingsItemsToDisplay, so
        /// callers raise them after changing the week.
        /// </summary>
        public int SelectedWeekIndex
        {
            get => selectedWeekIndex;
            set
            {
                selectedWeekIndex = value;
                OnPropertyChanged(nameof(SelectedWeekIndex));
            }
        }

        /// <summary>
        /// This value is computed on every read and raises no change notification. A subscription
        /// ending later in the day still counts as active.
        /// </summary>
        public bool HasLockScreen
        {
            get
            {
                // A null list or a list with no subscription ending today or later locks the
                // screen. Example: a single subscription that ended yesterday gives true.
                bool flag = Context.Instance.CurrentUser.Subscriptions != null
                    ? Context.Instance.CurrentUser.Subscriptions
                        .Where(x => x.EndsOn >= DateTime.Today).Count() == 0
                    : true;

                return flag;
            }
        }

        public string LockScreenDescription
        {
            get => lockScreenDescription;
            set
            {
                lockScreenDescription = value;
                OnPropertyChanged(nameof(LockScreenDescription));
            }
        }
        public string LockScreenButtonText
        {
            get => lockScreenButtonText;
            set
            {
                lockScreenButtonText = value;
                OnPropertyChanged(nameof(LockScreenButtonText));
            }
        }
        public bool HasWeek1
        {
            get => _hasWeek1;
            set
            {
                _hasWeek1 = value;
                OnPropertyChanged(nameof(HasWeek1));
            }
        }
        public bool HasWeek2
        {
            get => _hasWeek2;
            set
            {
                _hasWeek2 = value;
                OnPropertyChanged(nameof(HasWeek2));
            }
        }
        public bool HasWeek3
        {
            get => _hasWeek3;
            set
            {
                _hasWeek3 = value;
                OnPropertyChanged(nameof(HasWeek3));
            }
        }
        public bool HasWeek4
        {
            get => _hasWeek4;
            set
            {
                _hasWeek4 = value;
                OnPropertyChanged(nameof(HasWeek4));
            }
        }
    }
}
