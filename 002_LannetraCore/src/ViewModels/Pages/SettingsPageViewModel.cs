/*
 * Backs the settings page. Five settings are read from Xamarin.Essentials Preferences into fields
 * at construction, and each setter writes its value straight back under the same key, so changes
 * persist without a save step. The other commands navigate to other pages, sign the user out, or
 * start the step-counter flow. In that flow a platform service authenticates and calls back with a
 * step count, which is placed in the shared context before the steps page opens.
 */
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.Core.ViewModels.Modules.Partnership;
using Lannetra.Core.ViewModels.Modules.Steps;
using Plugin.FacebookClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Lannetra.Core.ViewModels.Modules.AtWork;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.Models.Dto;

namespace Lannetra.Core.ViewModels.Pages
{
    public class SettingsPageViewModel : BaseViewModel
    {
        private readonly BusinessRepository businessRepository;

        public SettingsPageViewModel()
        {
            businessRepository = new BusinessRepository();

            RetrieveValues();
        }

        /// <summary>
        /// The key is the property name via nameof, which RetrieveValues reads back with the same
        /// expression.
        /// </summary>
        public bool HasCountdown
        {
            get => _hasCountdown;
            set
            {
                _hasCountdown = value;
                Preferences.Set(nameof(SettingsPageViewModel.HasCountdown), _hasCountdown);
                OnPropertyChanged(nameof(HasCountdown));
            }
        }

        public bool HasLock
        {
            get => _hasLock;
            set
            {
                _hasLock = value;
                Preferences.Set(nameof(SettingsPageViewModel.HasLock), _hasLock);
                OnPropertyChanged(nameof(HasLock));
            }
        }

        public bool HasVoiceCoach
        {
            get => _hasVoiceCoach;
            set
            {
                _hasVoiceCoach = value;
                Preferences.Set(nameof(SettingsPageViewModel.HasVoiceCoach), _hasVoiceCoach);
                OnPropertyChanged(nameof(HasVoiceCoach));
            }
        }

        public ICommand SelectSmoothSpeedTimeCmd => new Command(() => SelectSmoothSpeedTime());

        public int SmoothSpeedTime
        {
            get => _smoothSpeedTime;
            set
            {
                _smoothSpeedTime = value;
                // This literal key must stay equal to nameof(SmoothSpeedTime), the key that
                // RetrieveValues reads.
                Preferences.Set("SmoothSpeedTime", value);
                OnPropertyChanged(nameof(SmoothSpeedTime));
            }
        }

        public ICommand SelectGpsRateCmd => new Command(() => SelectGpsRate());

        public int GpsRequestRate
        {
            get => _gpsRequestRate;
            set
            {
                _gpsRequestRate = value;
                // This literal key must stay equal to nameof(GpsRequestRate), the key that
                // RetrieveValues reads.
                Preferences.Set("GpsRequestRate", value);
                OnPropertyChanged(nameof(GpsRequestRate));
            }
        }

        public ICommand SelectBluetoothDeviceCmd => new Command(() => SelectedBluetoothDevice());

        public ICommand LannetraAtWorkCmd => new Command(() => LannetraAtWork());

        public ICommand LogoutCmd => new Command(() => Logout());

        public ICommand SelectSubscriptionCmd => new Command(PerformSelectSubscription, () => false);

        public ICommand ShowProfileCmd => new Command(PerformShowProfile);

        public ICommand GoToVoiceNotificationCmd => new Command(PerformGoToVoiceNotification);

        public ICommand ThridPartyAppsCmd => new Command(PerformThridPartyApps);

        public ICommand CodeAdvantagesCmd => new Command(PerformCodeAdvantages);

        private async Task SelectSmoothSpeedTime()
        {
            // Any result that does not parse as an integer keeps the current value. That value is
            // reassigned through the setter, so the same preference is written again.
            var selectedItem = await UserDialogs.Instance.ActionSheetAsync(Strings.settings_speedSmooth, Strings.cancel, null, null, new[] { "10", "15", "20", "25", "30" });

            SmoothSpeedTime = int.TryParse(selectedItem, out int times) ? times : SmoothSpeedTime;
        }

        private async Task SelectGpsRate()
        {
            var selectedItem = await UserDialogs.Instance.ActionSheetAsync(Strings.settings_gpsFrequency, Strings.cancel, null, null, new[] { "1", "2", "3", "4" });

            // Same pattern as SelectSmoothSpeedTime, with a choice of rates from 1 to 4.
            GpsRequestRate = int.TryParse(selectedItem, out int times) ? times : GpsRequestRate;
        }

        private async Task SelectedBluetoothDevice()
        {
            await NavigationService.NavigateToAsync<BluetoothPageViewModel>();
        }

        /// <summary>
        /// A user with no business goes to WorkPageViewModel. Otherwise the teams are fetched first
        /// and passed as the navigation parameter to the detail page.
        /// </summary>
        private async Task LannetraAtWork()
        {
            if (Context.Instance.CurrentUser.Business == null)
                await NavigationService.NavigateToAsync<WorkPageViewModel>();
            else
            {
                var teams = await businessRepository.GetBusinessTeams();

                await NavigationService.NavigateToAsync<WorkPageDetailViewModel>(teams);
            }
        }

        /// <summary>
        /// Assigns the backing fields directly rather than through the setters, so loading neither
        /// writes Preferences back nor raises change notifications. Defaults apply when a key was
        /// never set: all three switches on, smoothing 15 and GPS rate 2.
        /// </summary>
        private void RetrieveValues()
        {
            _hasCountdown = Preferences.Get(nameof(SettingsPageViewModel.HasCountdown), true);
            _hasLock = Preferences.Get(nameof(SettingsPageViewModel.HasLock), true);
            _hasVoiceCoach = Preferences.Get(nameof(SettingsPageViewModel.HasVoiceCoach), true);
            _smoothSpeedTime = Preferences.Get(nameof(SettingsPageViewModel.SmoothSpeedTime), 15);
            _gpsRequestRate = Preferences.Get(nameof(SettingsPageViewModel.GpsRequestRate), 2);
            AppVersion = VersionTracking.CurrentVersion;
        }

        /// <summary>
        /// Clears the session in this order: the in-memory user and token, then the local file
        /// storage and local database copies, then the stored token. After that come the social
        /// sign-outs and the return to sign-in.
        /// </summary>
        private async Task Logout()
        {
            Context.Instance.CurrentUser = null;
            Context.Instance.UserAccessToken = null;

            LocalFileStorage.Instance.DisconnectUser();
            var localDb = await LocalDatabase.Instance;
            await localDb.DisconnectUser();

            SecureStorage.Remove("token");
            // Facebook and Google sign-out run only on Android.
            if (Device.RuntimePlatform == "Android")
            {
                CrossFacebookClient.Current.Logout();
                DependencyService.Get<IGoogleClientManager>().Logout();
            }
            await NavigationService.NavigateToAsync<SignInViewModel>();
        }

        /// <summary>
        /// A user who already has a business name gets a warning instead of the subscription page.
        /// </summary>
        private void PerformSelectSubscription()
        {
            if (!string.IsNullOrEmpty(Context.Instance.CurrentUser.BusinessName))
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.caution,
                    Message = Strings.work_alreadyHaveSub,
                    OkText = Strings.okText,
                });
            }
            else
            {
                NavigationService.NavigateToAsync<SubscriptionPageViewModel>();
            }
        }

        private void PerformShowProfile()
        {
            NavigationService.NavigateToAsync<ProfilePageViewModel>();
        }

        private void PerformGoToVoiceNotification()
        {
            NavigationService.NavigateToAsync<SettingsVoicePageViewModel>();
        }

        /// <summary>
        /// The loading indicator shown here is hidden in one of two places: right away when the
        /// store page opens, or later in ShowUserSteps once authentication calls back.
        /// </summary>
        private void PerformThridPartyApps()
        {
            var stepCounterService = DependencyService.Get<IStepCounterService>();
            UserDialogs.Instance.ShowLoading(Strings.please_wait);

            if (Device.RuntimePlatform == "iOS" || stepCounterService.IsGoogleFitInstalled)
            {
                stepCounterService.AuthenticateUser(StepUserAuthenticated);
            }
            else
            {
                stepCounterService.OpenFitStorePage();
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Callback handed to the step service. Each access builds a new Command that wraps
        /// ShowUserSteps and receives the step count, which may be null.
        /// </summary>
        private ICommand StepUserAuthenticated => new Command<int?>(ShowUserSteps);

        /// <summary>
        /// Records in the shared context whether a step source is available and authorised, then
        /// opens the steps page. A source counts as available always on iOS and elsewhere only when
        /// Google Fit is installed.
        /// </summary>
        private void ShowUserSteps(int? stepCount)
        {
            var stepCounterService = DependencyService.Get<IStepCounterService>();

            var stepsParams = new StepsParams
            {
                IsInstalled = Device.RuntimePlatform == "iOS" || stepCounterService.IsGoogleFitInstalled,
                StepCount = stepCount
            };

            // Authorisation counts only when a source is installed.
            stepsParams.HasAutorization = stepsParams.IsInstalled && stepCounterService.HasAutorizations;
            Context.Instance.StepsParams = stepsParams;

            // Navigation is posted to the main thread, so it runs there whichever thread invokes
            // the callback.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.NavigateToAsync<GoogleFitStepViewModel>());
            UserDialogs.Instance.HideLoading();
        }

        private void PerformCodeAdvantages()
        {
            NavigationService.NavigateToAsync<PartnershipViewModel>();
        }

        private bool _hasCountdown;
        private bool _hasLock;
        private bool _hasVoiceCoach;
        private int _smoothSpeedTime;
        private int _gpsRequestRate;
        private string _appVersion;

        public string AppVersion
        {
            get => _appVersion;
            set { _appVersion = value; OnPropertyChanged(nameof(AppVersion)); }
        }        
    }
}
