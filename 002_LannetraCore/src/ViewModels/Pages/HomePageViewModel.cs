/*
 * Drives the home screen. On construction it starts several background jobs without awaiting them:
 * it recovers an activity left in progress, listens for local notifications, syncs today's steps,
 * reconciles store subscriptions with the backend, registers for push notifications and reconnects
 * the last Bluetooth device. Its commands route to other pages, some only after checks: an active
 * subscription and location permission, a coaching plan with a positive VMA, server predictions,
 * or valid tests in the local database. When OnAppearingCmd runs, rank, distance and
 * unsynced-count values are reloaded from the local database and pushed to bindings. Pages share
 * data through Context.Instance rather than navigation arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.Permission;
using Lannetra.Core.Services.Notification;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Ranking;
using Lannetra.Core.ViewModels.Modules.Run;
using Lannetra.Core.ViewModels.Modules.Steps;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Lannetra.Core.ViewModels.Modules.SSO;
using Lannetra.Core.ViewModels.Modules.Club;
using Lannetra.Core.Resources;

namespace Lannetra.Core.ViewModels.Pages
{
    public class HomePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Command fields are created on first access and cached, so bindings always get the same
        /// instance, whose CanExecute returns false while IsBusy is set.
        /// </summary>
        private ICommand _navigationCmd;
        private ICommand _navigationToSettingsCmd;
        private ICommand _navigationToRunCmd;
        private ICommand _navigationToProfileCmd;
        private ICommand _navigationToHistoryCmd;
        private ICommand _navigationToSSOCmd;
        private ICommand _navigationToClubCmd;
        private ICommand _navigationToHealthScoreCmd;
        private ICommand _navigationToPredictionsCmd;
        private ICommand _navigationToProgressCmd;
        /// <summary>
        /// Backing fields for the bound values filled by PerformOnAppearing; each public setter
        /// raises OnPropertyChanged so the view refreshes.
        /// </summary>
        private FitRankDTO currentFitRank;
        private FitRankDTO nextFitRank;
        private double fitRankProgress;
        private double historyCurrentMonthDistance;
        private int unsyncActivities;
        private ICommand _showRankingCmd;
        private ICommand _openBluetoothSettingsCmd;

        public HomePageViewModel() : base()
        {
            // The returned Task is not awaited, so the constructor goes on while recovery runs;
            // CheckInAppSubscriptions below is started the same way.
            HandleCrashActivity();

            DependencyService.Get<ILocalNotificationService>().NotificationReceived += ReceiveNotification;
            FetchLastSteps();
            CheckInAppSubscriptions();
            FirebaseNotificationService.Instance.RegisterHub();
            BluetoothService.Instance.ConnectToLastDevice();
        }

        /// <summary>
        /// Picks the target page by the runtime type of the notification parameter; any other
        /// subtype falls through the switch and is ignored.
        /// </summary>
        private void ReceiveNotification(object sender, ReceiveNotificationParam e)
        {
            switch (e)
            {
                case ReceiveStepsNotification steps:
                    NavigationService.NavigateToAsync<GamificationSessionFitsViewModel>(new GamificationSessionFitsParams { Steps = steps.Steps });
                    break;
                case ReceiveActivityFitsNotification activitypoints:
                    NavigationService.NavigateToAsync<GamificationSessionFitsViewModel>(new GamificationSessionFitsParams
                    {
                        Kcal = activitypoints.Kcal,
                        Distance = activitypoints.Distance,
                        FitsBeforeUpdate = activitypoints.FitsBeforeUpdate,
                        DictionaryPoints = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, int>>(activitypoints.DictionaryPoints)
                    });
                    break;
            }
        }

        /// <summary>
        /// Turns an activity left in the in-progress slot into a stored session, then clears the
        /// slot.
        /// </summary>
        private async Task HandleCrashActivity()
        {
            var database = await LocalDatabase.Instance;
            var activityInProgress = await database.GetActivityInProgress();

            if (activityInProgress != null)
            {
                // Looks the activity up by its StartTime so a session that was already saved is
                // not inserted a second time.
                var activityExists = await database.GetActivityDTO(activityInProgress.StartTime);

                if (activityExists == null)
                {
                    var insertedActivity = await database.InsertActivitySession(activityInProgress);

                    if (activityInProgress.Laps != null && activityInProgress.Laps.Any())
                    {
                        // Each lap is converted with the LocalId returned by the insert, which
                        // links the laps to the new session row.
                        await database.InsertLap(
                            activityInProgress.Laps
                                .Select(x => ActivityHelper.ConvertLapDTOToLapModel(x, insertedActivity.LocalId)).ToList());
                    }
                }
            }

            // Runs whether or not anything was recovered, so the in-progress slot is empty after
            // each start.
            database.DeleteActivityInProgress();
        }

        /// <summary>
        /// Unlike the cached commands, this property and OnAppearingCmd build a new Command on
        /// every read, and the Task from PerformAskForGoogleFit is discarded.
        /// </summary>
        public ICommand AskForGoogleFitCmd => new Command(() => {
            PerformAskForGoogleFit();
        });

        public ICommand OnAppearingCmd => new Command(PerformOnAppearing);
        public ICommand NavigationCmd => _navigationCmd ?? (_navigationCmd = new Command(async () => await NavigateToFreeTraining(), () => !IsBusy));
        public ICommand NavigationToSettingsCmd => _navigationToSettingsCmd ?? (_navigationToSettingsCmd = new Command(async () => await NavigateToSettings(), () => !IsBusy));
        public ICommand NavigationToRunCmd => _navigationToRunCmd ?? (_navigationToRunCmd = new Command(async () => await NavigationToRun(), () => !IsBusy));
        public ICommand NavigationToProfileCmd => _navigationToProfileCmd ?? (_navigationToProfileCmd = new Command(async () => await NavigationToProfile(), () => !IsBusy));
        public ICommand NavigationToHistoryCmd => _navigationToHistoryCmd ?? (_navigationToHistoryCmd = new Command(async () => await NavigationToHistory(), () => !IsBusy));
        public ICommand NavigationToSSOCmd => _navigationToSSOCmd ?? (_navigationToSSOCmd = new Command(async () => await NavigationToSSO(), () => !IsBusy));
        public ICommand NavigationToClubCmd => _navigationToClubCmd ?? (_navigationToClubCmd = new Command(async () => await NavigationToClub(), () => !IsBusy));
        public ICommand NavigationToHealthScoreCmd => _navigationToHealthScoreCmd ?? (_navigationToHealthScoreCmd = new Command(async () => await NavigationToHealthScore(), () => !IsBusy));
        public ICommand NavigationToPredictionsCmd => _navigationToPredictionsCmd ?? (_navigationToPredictionsCmd = new Command(async () => await NavigationToPredictions(), () => !IsBusy));
        public ICommand NavigationToProgressCmd => _navigationToProgressCmd ?? (_navigationToProgressCmd = new Command(async () => await NavigationToProgress(), () => !IsBusy));
        public FitRankDTO CurrentFitRank
        {
            get => currentFitRank;
            set
            {
                currentFitRank = value;
                OnPropertyChanged();
            }
        }

        public FitRankDTO NextFitRank
        {
            get => nextFitRank;
            set
            {
                nextFitRank = value;
                OnPropertyChanged();
            }
        }

        public double FitRankProgress
        {
            get => fitRankProgress;
            set
            {
                fitRankProgress = value;
                OnPropertyChanged();
            }
        }

        public double HistoryCurrentMonthDistance
        {
            get => historyCurrentMonthDistance;
            set
            {
                historyCurrentMonthDistance = value;
                OnPropertyChanged();
            }
        }

        public int UnsyncActivities
        {
            get => unsyncActivities;
            set
            {
                unsyncActivities = value;
                OnPropertyChanged();
            }
        }
        public ICommand ShowRankingCmd => _showRankingCmd ?? (_showRankingCmd = new Command(PerformShowRanking, () => !IsBusy));
        public ICommand OpenBluetoothSettingsCmd => _openBluetoothSettingsCmd ?? (_openBluetoothSettingsCmd = new Command(PerformOpenBluethootSettings, () => !IsBusy));
        /// <summary>
        /// Offers Google Fit step tracking and, if the user accepts, opens the step setup page with
        /// the current install and authorization state.
        /// </summary>
        async Task PerformAskForGoogleFit()
        {
            IStepCounterService stepService = DependencyService.Get<IStepCounterService>();

            //Do nothing if googlefit is not installed, or user is already sign in
            if (stepService.IsGoogleFitInstalled && stepService.HasAutorizations) return;

            var answer = await UserDialogs.Instance.ConfirmAsync(
                new Acr.UserDialogs.ConfirmConfig
                {
                    Title = Strings.googlefit_wantToEarnFITs,
                    Message = Strings.googlefit_googleFitActivationProposal,
                    OkText = Strings.yesText,
                    CancelText = Strings.googlefit_dontAskAgain
                });

            //User decline to authorize
            if (!answer)
            {
                // The refusal is stored under HasDeclineGoogleFit, matching the "don't ask again"
                // cancel button.
                Preferences.Set("HasDeclineGoogleFit", true);
                return;
            }

            // On iOS IsInstalled is always true whatever the Google Fit flag says, and
            // authorization only counts when installed: on Android without Google Fit both flags
            // end up false.
            var param = new StepsParams { IsInstalled = Device.RuntimePlatform == Device.iOS || stepService.IsGoogleFitInstalled };
            param.HasAutorization = param.IsInstalled && stepService.HasAutorizations;

            Context.Instance.StepsParams = param;

            NavigationService.NavigateToAsync<GoogleFitStepViewModel>();
        }

        async Task NavigateToFreeTraining() => await NavigationService.NavigateToAsync<HomeActivityPageViewModel>();
        async Task NavigateToSettings() => await NavigationService.NavigateToAsync<SettingsPageViewModel>();

        /// <summary>
        /// Requires at least one subscription whose EndsOn is today or later; since DateTime.Today
        /// has no time part, a subscription ending at any time today still passes.
        /// </summary>
        async Task NavigationToRun()
        {
            if (Context.Instance.CurrentUser != null && Context.Instance.CurrentUser.Subscriptions != null
             && Context.Instance.CurrentUser.Subscriptions.Where(x => x.EndsOn >= DateTime.Today)?.Count() > 0)
            {
                var permissionSerice = new PermissionService();
                // Location access is checked and requested only for users who passed the
                // subscription check.
                var permissionStatus = await permissionSerice.CheckAndRequestAsync<Permissions.LocationWhenInUse>();

                if (permissionStatus != PermissionStatus.Granted)
                {
                    UserDialogs.Instance.Alert("Impossible de lancer une session sans informations GPS", "Permission obligatoire", "J'ai compris");
                    // Resets IsBusy on the denied path before returning.
                    IsBusy = false;
                    return;
                }

                // The cached location can be null when the device has none stored; the run pages
                // read it from Context.
                Context.Instance.UserCurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                NavigationService.NavigateToAsync<RunIntroductionViewModel>();
                return;
            }

            UserDialogs.Instance.Alert(new AlertConfig()
            {
                Title = Strings.subscription_error,
                Message = Strings.subscription_dontHaveSub,
                OkText = Strings.okText,
            });
        }

        async Task NavigationToProfile() => await NavigationService.NavigateToAsync<ProfilePageViewModel>();
        async Task NavigationToHistory() => await NavigationService.NavigateToAsync<HistoryPageViewModel>();
        async Task NavigationToSSO() => await NavigationService.NavigateToAsync<IntroSSOViewModel>();
        async Task NavigationToClub() => await NavigationService.NavigateToAsync<IntroClubViewModel>();

        /// <summary>
        /// Opens the health score page only for a known user with a coaching plan and a VMA above
        /// zero; anything else shows the stress-test warning.
        /// </summary>
        async Task NavigationToHealthScore()
        {
            if (Context.Instance.CurrentUser == null || !Context.Instance.CurrentUser.HasCoachingPlan || Context.Instance.CurrentUser.VMA <= 0)
            {
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.warning,
                    Message = Strings.menu_haveToDoStress,
                    OkText = Strings.okText,
                });
                return;
            }

            await NavigationService.NavigateToAsync<HealthScorePageViewModel>();
        }

        /// <summary>
        /// Requests performance predictions from the server behind a loading overlay; a null result
        /// shows the same stress-test warning as the health score page.
        /// </summary>
        async Task NavigationToPredictions()
        {
            UserDialogs.Instance.ShowLoading(Strings.loading_performance);

            var coachingPlanRepo = new CoachingPlanRepository();
            var perfPredictions = await coachingPlanRepo.RequestPerformancePredictions();

            if (perfPredictions == null)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.warning,
                    Message = Strings.menu_haveToDoStress,
                    OkText = Strings.okText,
                });

                return;
            }

            await NavigationService.NavigateToAsync<PredictionPageViewModel>(perfPredictions);
            // On success the overlay is hidden only after navigation completes.
            UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Collects valid test sessions from the local database, newest first, and opens the
        /// performance page with them through Context.
        /// </summary>
        async Task NavigationToProgress()
        {
            UserDialogs.Instance.ShowLoading(Strings.oneMoment);

            var localDatabase = await LocalDatabase.Instance;
            var activities = await localDatabase.GetAllTests();

            if (activities == null || activities.Count == 0)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.caution,
                    Message = Strings.graph_noTest,
                    OkText = Strings.okText
                });
                return;
            }

            try
            {
                // Keeps only sessions whose AverageSpeed is strictly between 4 and 28, so a
                // session at exactly 4 or 28 is dropped.
                activities = activities.Where(x => x.AverageSpeed > 4 && x.AverageSpeed < 28).ToList();

                // First tests pass with no laps or with exactly 21 laps; one with 20 laps is
                // excluded.
                var firstTest = activities
                                .Where(x => x.ActivityType == ActivityType.RunningTrainingFirstTest && (x.Laps == null || !x.Laps.Any() || (x.Laps != null && x.Laps.Count == 21)))
                                .ToList();

                // Regular tests need more than four laps and a fifth lap (index 4) faster than 6:
                // five laps with lap[4] at 7 pass, four laps fail because index 4 does not exist.
                var others = activities
                                .Where(x => x.ActivityType == ActivityType.RunningTrainingTest && x.Laps != null && x.Laps.Count > 4 && x.Laps[4].AverageSpeed > 6)
                                .ToList();

                activities = firstTest.Concat(others).ToList();
                activities = activities.OrderByDescending(x => x.StartTime).ToList();


                if (activities != null && activities.Any())
                {
                    Context.Instance.PerformanceActivities = activities;
                    await NavigationService.NavigateToAsync<PerformancePageViewModel>();
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // Throwing here sends the empty result to the catch block, which shows the
                    // same no-test alert as the earlier empty check.
                    throw new Exception("No activities");
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig()
                {
                    Title = Strings.caution,
                    Message = Strings.graph_noTest,
                    OkText = Strings.okText
                });
            }
        }
        void PerformShowRanking() => NavigationService.NavigateToAsync<MainRankingViewModel>();
        void PerformOpenBluethootSettings() => NavigationService.NavigateToAsync<BluetoothPageViewModel>();
        /// <summary>
        /// Fetches Google Fit steps at most once per calendar day according to the stored sync
        /// date; the default of DateTime.MinValue makes the first run always go ahead.
        /// </summary>
        void FetchLastSteps()
        {
            DateTime lastStepsSyncDate = Preferences.Get("lastStepsSyncDate", DateTime.MinValue);

            //Check if date synchronisation is lower than today (to not resync)
            if (lastStepsSyncDate < DateTime.Today)
            {
                //Check in googlefit
                var gfService = DependencyService.Get<IStepCounterService>();

                //Do nothing if googlefit is not installed, or user is not sign in
                if (!gfService.IsGoogleFitInstalled || !gfService.HasAutorizations) return;

                // The step count is delivered through the callback command and then sent to the
                // server by AuthRepository.UpdateUserSteps.
                gfService.AuthenticateUser(new Command<int>((steps) =>
                {
                    var authrepository = new AuthRepository();
                    authrepository.UpdateUserSteps(steps);
                }));
            }
        }

        /// <summary>
        /// Reads the latest store subscription purchase, estimates its end date and sends it to the
        /// backend for verification, linking the product id first when the user's current
        /// subscription has none.
        /// </summary>
        async Task CheckInAppSubscriptions()
        {
            SubscriptionVerificationDTO inAppSubscription = new SubscriptionVerificationDTO();
            // Chooses the first of the user's subscriptions with EndsOn on or after today.
            var currentSubscription = Context.Instance.CurrentUser.Subscriptions.FirstOrDefault(x => x.EndsOn >= DateTime.Today);

            var billing = CrossInAppBilling.Current;
            try
            {
                bool connected = await billing.ConnectAsync(reconnectIfCached: true);
                // A failed connection returns early, but the finally block still calls
                // DisconnectAsync.
                if (!connected) return;

                IEnumerable<InAppBillingPurchase> purchases = null;
                try
                {
                    var itemType = ItemType.InAppPurchaseSubscription;
                    purchases = await billing.GetPurchasesAsync(itemType);
                }
                catch (Exception ex)
                {
                    // A failure while listing purchases is logged with the "GetPurchases" tag and
                    // stops the check without reaching the backend.
                    DependencyService.Get<ILogging>().LogCrash(ex, "GetPurchases");
                    return;
                }

                if (purchases == null || purchases.Count() == 0) return;

                // Sorting by TransactionDateUtc and taking the last item selects the most recent
                // purchase.
                var purchase = purchases.OrderBy(x => x.TransactionDateUtc).Last();
                var transactionDate = purchase.TransactionDateUtc;

                // The end date is guessed from the product id, case-insensitively: "month" adds
                // one month, "year" adds one year, and any other id keeps the transaction date.
                // AddMonths clamps to the month's last day, so a purchase on the 31st before a
                // 30-day month ends on the 30th.
                if (purchase.ProductId.ToLower().Contains("month"))
                    transactionDate = transactionDate.AddMonths(1);
                else if (purchase.ProductId.ToLower().Contains("year"))
                    transactionDate = transactionDate.AddYears(1);

                // The payment platform follows the device platform, with Apple on iOS and Google
                // everywhere else.
                inAppSubscription.Platform = Device.RuntimePlatform == Device.iOS ? PaymentPlatform.Apple : PaymentPlatform.Google;
                inAppSubscription.State = purchase.State;
                inAppSubscription.EndsOn = transactionDate;

                var repository = new SubscriptionRepository();

                if (string.IsNullOrEmpty(currentSubscription.ProductId))
                {
                    await repository.LinkProductId(purchase.ProductId);
                }

                // CheckSubscription receives the platform, purchase state and computed end date.
                currentSubscription = await repository.CheckSubscription(inAppSubscription);
            }
            catch (Exception)
            {
                // Any other failure during the check is swallowed here; only the purchase listing
                // step is logged.
                return;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        void PerformOnAppearing()
        {
            // The work runs on a thread-pool task, so OnAppearingCmd returns at once and the
            // properties update as each query finishes.
            Task.Run(async () =>
            {
                var database = await LocalDatabase.Instance;
                
                // Both rank lookups use the user's TotalFitPoints. The current rank must be loaded
                // before the progress can be computed.
                CurrentFitRank = await database.GetCurrentFitRank(Context.Instance.CurrentUser.TotalFitPoints);
                NextFitRank = await database.GetNextFitRank(Context.Instance.CurrentUser.TotalFitPoints);
                // Progress is the share of the gap between the two rank thresholds already
                // covered: with 150 points, a current minimum of 100 and a next minimum of 200,
                // (150-100)/(200-100) gives 0.5.
                FitRankProgress = (double)(Context.Instance.CurrentUser.TotalFitPoints - CurrentFitRank.MinimumFitPoints) / (double)(NextFitRank.MinimumFitPoints - CurrentFitRank.MinimumFitPoints);
                
                HistoryCurrentMonthDistance = await database.GetCurrentMonthDistance();
                // Counts local activities not yet synced, for display on the home page.
                UnsyncActivities = await database.CountUnsyncActivities();
            });
        }
    }
}
