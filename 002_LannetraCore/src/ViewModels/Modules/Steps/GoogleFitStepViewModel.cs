/*
 * Shows step-count status from the platform step counter service: whether the fitness app is
 * installed, whether access is authorized, and the latest count. The initial state comes from
 * Context.Instance.StepsParams. On appearing, the state is refreshed from the service. When
 * authorized, the service is asked to authenticate and report back through UpdateStepCountCmd. A
 * reported count updates the display and is sent through AuthRepository when the stored sync date
 * is earlier than today.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Base;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Steps
{
    public class GoogleFitStepViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Resolved once in the constructor as the global instance of the platform implementation.
        /// </summary>
        private IStepCounterService stepService;

        private bool isInstalled;

        public bool IsInstalled
        {
            get => isInstalled;
            set
            {
                isInstalled = value;
                OnPropertyChanged("IsInstalled");
            }
        }

        private bool hasAutorization;
        
        public bool HasAutorization
        {
            get => hasAutorization;
            set
            {
                // Only a real change raises notification, so repeated identical reports do not
                // refresh the binding.
                if (hasAutorization != value)
                {
                    hasAutorization = value;
                    OnPropertyChanged("HasAutorization");
                }
            }
        }

        private int stepCount;

        public int StepCount
        {
            get => stepCount;
            set 
            {
                stepCount = value;
                OnPropertyChanged(nameof(StepCount));
            }
        }

        /// <summary>
        /// The text depends on Device.RuntimePlatform: Android gets the Google Fit wording, and any
        /// other platform gets the Apple Health wording.
        /// </summary>
        public string AutorizationDescription
        {
            get
            {
                return Device.RuntimePlatform == "Android" ? Strings.googlefit_lannetraAuthorizationDescription : Strings.applehealth_lannetraAuthorizationDescription;
            }
        }

        public string ApplicationConnected
        {
            get
            {
                return Device.RuntimePlatform == "Android" ? Strings.googlefit_googleFitConnected : Strings.applehealth_googleFitConnected;
            }
        }
        #endregion
        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command; the service receives
        /// UpdateStepCountCmd as its callback for delivering counts.
        /// </summary>
        public ICommand ViewAppearingCmd => new Command(PerformViewAppearing);

        public ICommand UpdateStepCountCmd => new Command<int?>(PerformUpdateStepCount);
        public ICommand DownloadGoogleFitCmd => new Command(PerformDownloadGoogleFit);

        public ICommand AuthorizeGoogleFitCmd => new Command(PerformAuthorizeGoogleFit);

        #endregion

        public GoogleFitStepViewModel()
        {
            stepService = DependencyService.Get<IStepCounterService>(DependencyFetchTarget.GlobalInstance);
            IsInstalled = Context.Instance.StepsParams.IsInstalled;

            // A cached count is taken as proof that authorization was granted; without one, iOS
            // explicitly sets authorization to false.
            if (Context.Instance.StepsParams.StepCount != null)
            {
                HasAutorization = true;
                StepCount = Context.Instance.StepsParams.StepCount.Value;
            }else{
                if (Device.RuntimePlatform == "iOS")
                {
                    HasAutorization = false;
                }
            }
        }

        #region Perform Actions

        private void PerformViewAppearing()
        {
            if (Context.Instance.StepsParams != null)
            {
                // iOS is always treated as installed; on other platforms the service reports
                // whether Google Fit is present.
                Context.Instance.StepsParams.IsInstalled = Device.RuntimePlatform == "iOS" || stepService.IsGoogleFitInstalled;
            }

            IsInstalled = Context.Instance.StepsParams.IsInstalled;
            HasAutorization = stepService.HasAutorizations;
            // Authentication is requested only when access is already authorized, and the step
            // callback is handed to the service.
            if (HasAutorization)
                stepService.AuthenticateUser(UpdateStepCountCmd);
        }

        private void PerformUpdateStepCount(int? count)
        {
            // A null count from the service is treated as lost authorization, and the shown count
            // is left unchanged.
            if (!count.HasValue){
                HasAutorization = false;
                return;
            }

            StepCount = count.Value;

            // A missing preference defaults to DateTime.MinValue, so the upload happens; a stored
            // date of today or later skips it.
            DateTime lastSyncDate = Preferences.Get("lastStepsSyncDate", DateTime.MinValue);
            if(lastSyncDate < DateTime.Today)
            {
                AuthRepository repo = new AuthRepository();
                repo.UpdateUserSteps(count.Value);
            }
        }
        private void PerformDownloadGoogleFit()
        {
            stepService.OpenFitStorePage();
        }

        private void PerformAuthorizeGoogleFit()
        {
			// Unlike the appearing path, this requests authentication whatever the current
			// authorization state is.
			stepService.AuthenticateUser(UpdateStepCountCmd);
        }

        #endregion
    }

    /// <summary>
    /// Cached step state kept on Context.Instance and read by the view model's constructor; a null
    /// StepCount means no count is known yet.
    /// </summary>
    public class StepsParams
    {
        public bool IsInstalled { get; set; }
        public bool HasAutorization { get; set; }
        public int? StepCount { get; set; }
    }
}
