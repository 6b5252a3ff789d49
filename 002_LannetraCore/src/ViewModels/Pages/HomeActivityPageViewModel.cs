/*
 * Backs the home activity page. On construction it counts the current week's unfinished trainings
 * from the locally stored coaching plan, and it exposes three commands leading to plan training, a
 * free session or manual activity entry. The training path checks the user's plan flag: it either
 * offers to reuse a saved first stress test to fetch a plan from the server, or sends the user to
 * plan creation; users who already have a plan get it loaded online with a local fallback. The
 * free-session and manual-entry paths set IsBusy, which every command's CanExecute checks.
 */
using Acr.UserDialogs;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using System;
using System.Linq;
using System.Windows.Input;
using Lannetra.Core.Helpers;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Models.Dto;

namespace Lannetra.Core.ViewModels.Pages {
    public class HomeActivityPageViewModel : BaseViewModel {

        int remainingWeekTraining;
        public int RemainingWeekTraining { 
            get => remainingWeekTraining; 
            set {
                remainingWeekTraining = value;
                OnPropertyChanged(nameof(RemainingWeekTraining));
            }
        }

        public HomeActivityPageViewModel () {
            var subCycle = LocalFileStorage.Instance.LoadCoachingPlan();
            if (subCycle != null) {
                // Counts trainings whose week number matches the computed current week and that
                // are not done; with no stored plan the count stays 0.
                RemainingWeekTraining = subCycle.Trainings.Where( x => x.TrainingWeekNumber == GetCurrentWeek(subCycle) && !x.IsDone ).Count();
            }
        }

        /// <summary>
        /// Maps the current time to plan week 1 to 4 from the expiration date. With expiration on
        /// day 28, the limits are days 8, 15 and 22, so day 10 gives week 2 and day 23 gives week
        /// 4.
        /// </summary>
        private int GetCurrentWeek(SubCycleDTO subCycle) {
            var minDateLimit = subCycle.ExpirationDate.AddDays(-3*7+1);
            var maxDateLimit = subCycle.ExpirationDate.AddDays(-2*7+1);
            var maxDateLimit2 = subCycle.ExpirationDate.AddDays(-1*7+1);
            // Thresholds are checked from latest to earliest, so the first match is the highest
            // week reached.
            if( DateTime.Now >= maxDateLimit2 ) return 4;
            if (DateTime.Now >= maxDateLimit) return 3;
            if (DateTime.Now >= minDateLimit) return 2;
            return 1;
        }

        ICommand _navToTrainCmd;
        /// <summary>
        /// Each command is created once on first access, and it can run only while IsBusy is false.
        /// </summary>
        public ICommand NavToTrainCmd => _navToTrainCmd ?? (_navToTrainCmd = new Command(() => { NavToTrain(); }, () => !IsBusy));
        ICommand _navToFreeSessionCmd;
        public ICommand NavToFreeSessionCmd => _navToFreeSessionCmd ?? (_navToFreeSessionCmd = new Command(NavToFreeSession, () => !IsBusy));
        ICommand _navToSaveActivityCmd;
        public ICommand NavToSaveActivityCmd => _navToSaveActivityCmd ?? (_navToSaveActivityCmd = new Command(async () => await NavToSaveActivity(), () => !IsBusy));

        async Task NavToTrain() {
            // Every branch below hides this loading overlay, either directly before a dialog or
            // navigation, or through LoadPlan.
            UserDialogs.Instance.ShowLoading(Strings.oneMoment);
            // A missing user is treated like a user without a coaching plan.
            if (Context.Instance.CurrentUser == null || Context.Instance.CurrentUser.HasCoachingPlan == false) {
                var firstStressTest = LocalFileStorage.Instance.LoadFirstStressTest();
                if (firstStressTest != null) {
                    
                    UserDialogs.Instance.HideLoading();
                    // The overlay is hidden first so the confirmation is not covered by it.
                    var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig() { Title = Strings.warning, Message = Strings.stress_useOldStressTest, OkText = Strings.yesText, CancelText = Strings.noText });
                    if (result) {
                        await GeneratePlan();
                    } else {
                        // Declining discards the saved stress test, so the next attempt goes
                        // straight to plan creation.
                        LocalFileStorage.Instance.SaveFirstStressTest(null);
                        await NavigationService.NavigateToAsync<PlanCreationIntroViewModel>();
                    }
                } else {
                    UserDialogs.Instance.HideLoading();
                    await NavigationService.NavigateToAsync<PlanCreationIntroViewModel>();
                }
            } else {
                await LoadPlan();
            }
        }

        async Task LoadPlan () {
            SubCycleDTO subCycle = null;
            // When online, the server plan is preferred and cached locally. A null server result,
            // or no connection, falls back to the cached plan.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                var coachingPlanRepository = new CoachingPlanRepository();
                subCycle = await coachingPlanRepository.RetrieveCoachingPlan();
                if (subCycle != null) {
                    LocalFileStorage.Instance.SaveCoachingPlan(subCycle);
                } else {
                    subCycle = LocalFileStorage.Instance.LoadCoachingPlan();
                }
            } else {
                subCycle = LocalFileStorage.Instance.LoadCoachingPlan();
            }

            // A plan is usable only if it expires today or later. Otherwise, including when no
            // plan exists at all, the user gets a no-subscription alert.
            if (subCycle != null && subCycle.ExpirationDate >= DateTime.Today) {
                await NavigationService.NavigateToAsync<TrainingPlanViewModel>(subCycle);
                await NavigationService.RemoveBackStackAsync();
                // The overlay stays up until navigation has finished.
                UserDialogs.Instance.HideLoading();
            } else {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig() { Title = Strings.caution, Message = Strings.menu_noSub, OkText = Strings.okText });
            }
        }

        async Task GeneratePlan () {
            UserDialogs.Instance.ShowLoading(Strings.stress_sendingData);
            var coachingPlanRepository = new CoachingPlanRepository();
            var newSubCycle = await coachingPlanRepository.RetrieveCoachingPlan();
            if (newSubCycle == null) {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig() { Title = Strings.caution, Message = Strings.stress_problemSendingData, OkText = Strings.okText });
                return;
            }
            // HasCoachingPlan is set and saved only after the server returns a plan, so a failed
            // request leaves the user on the creation path and keeps the stress test. Without a
            // loaded profile there is no flag to set.
            if (Context.Instance.CurrentUser != null) {
                Context.Instance.CurrentUser.HasCoachingPlan = true;
                LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
            }
            // The stress test is cleared only after a plan came back. LoadPlan then loads the plan
            // again and hides the overlay.
            LocalFileStorage.Instance.SaveFirstStressTest(null);
            await LoadPlan();
        }

        void NavToFreeSession () {
            // IsBusy stays true until a chosen activity finishes its flow or the sheet is
            // cancelled.
            IsBusy = true;
            var config = new ActionSheetConfig();
            config.Title = "Choisis ton type d'activité";
            // Builds one option per session activity type; each action captures its own type.
            config.Options = Context.Instance.SessionActivityTypes.Select(x => new ActionSheetOption(x.DisplayTxt, action: async () => await FreeSessionActivitySelected(x))).ToList();
            config.Cancel = new ActionSheetOption("Annuler", () => IsBusy = false);
            UserDialogs.Instance.ActionSheet(config);
        }

        async Task NavToSaveActivity () {
            IsBusy = true;
            // IsBusy is held for the whole navigation, so the commands stay disabled until it
            // completes.
            await NavigationService.NavigateToAsync<ManualActivityPageViewModel>();
            IsBusy = false;
        }

        async Task FreeSessionActivitySelected(SessionActivityType sessionActivityType) {
            var isOutside = false;
            // Only outdoor activity types need location permission and a starting position.
            if (sessionActivityType.Type == ActivitySessionTypeEnum.OUTDOOR) {
                var permissionResult = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();
                // Without granted permission the flow stops before navigation and releases IsBusy.
                if (permissionResult != PermissionStatus.Granted) {
                    UserDialogs.Instance.Alert("Impossible de lancer une session sans informations GPS", "Permission obligatoire", "J'ai compris");
                    IsBusy = false;
                    return;
                }
                if (sessionActivityType.Type == ActivitySessionTypeEnum.OUTDOOR) {
                    isOutside = true;
                }
                UserDialogs.Instance.ShowLoading("Chargement en cours");
                // Stores the last known position in the shared context; this can be null if the
                // device has no cached position.
                Context.Instance.UserCurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                UserDialogs.Instance.HideLoading();
            }
            // The same outdoor flag goes into the shared context and into the activity navigation
            // parameters.
            Context.Instance.IsOutside = isOutside;
            await NavigationService.NavigateToAsync<ActivityViewModel>(new ActivityViewModelParams() { IsOutside = isOutside, ActivityType = sessionActivityType.ActivityType, IsFreeSession = true });
            IsBusy = false;
        }
    }
}
