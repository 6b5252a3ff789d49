/*
 * Checks a race label and distance typed by the user, then fetches performance predictions from
 * the coaching plan repository and loads the locally stored coaching plan. It opens the prediction
 * page with both. The distance is held as a nullable double, so a blank or unparsable entry
 * becomes null and fails the first check. A loading dialog covers the fetch and is closed on both
 * the success path and the exception path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Run
{
    public class RunIntroductionViewModel : BaseViewModel
    {
        #region Properties

        string runLabel;
        public string RunLabel { get => runLabel; set { runLabel = value; OnPropertyChanged(nameof(RunLabel)); } }

        double? runDistance;
        /// <summary>
        /// A null distance reads back as an empty string, because ToString on an empty nullable
        /// returns "".
        /// </summary>
        public string RunDistance { get => runDistance.ToString(); 
            set
            {
                var validParsing = double.TryParse(value, out double result);
                runDistance = validParsing ? result : (double?)null;
                OnPropertyChanged(nameof(RunDistance));
            }
        }

        #endregion

        #region Commands
        ICommand _navToPredictionCmd;
        public ICommand NavToPredictionCmd => _navToPredictionCmd ?? (_navToPredictionCmd = new Command(async () => await NavToPrediction()));

        async Task NavToPrediction()
        {
            // Uses the backing fields, so validation sees the last parsed values; typing "abc"
            // stored null and is rejected here.
            if(string.IsNullOrEmpty(runLabel) || runDistance == null)
            {
                UserDialogs.Instance.Alert(Strings.beforeRace_errorEmpty, Strings.subscription_error, Strings.okText);
                return;
            }
                
            // The accepted range is 5000 to 42200 inclusive: "10000" passes, while "4000" or
            // "50000" shows the parsing alert.
            if(runDistance < 5000 || runDistance > 42200)
            {
                UserDialogs.Instance.Alert(Strings.beforeRace_errorParsing, Strings.subscription_error, Strings.okText);
                return;
            }


            UserDialogs.Instance.ShowLoading(Strings.oneMoment);

            try
            {
                CoachingPlanRepository repo = new CoachingPlanRepository();
                PerformancePredictionDTO predictions = await repo.RequestPerformancePredictions();
                SubCycleDTO subCycle = LocalFileStorage.Instance.LoadCoachingPlan();
                // The warm-up speed is taken from the first plan exercise of type
                // RunningEndurance1.
                double speed = subCycle.ExercisesProperties.FirstOrDefault(x => x.ExerciseType == Models.Commons.ExerciseType.RunningEndurance1).Speed;

                // Loading is hidden before navigating so the dialog is closed when the next page
                // opens.
                UserDialogs.Instance.HideLoading();

                await NavigationService.NavigateToAsync<RunPredictionViewModel>(new RunPredictionParams { RunLabel = RunLabel, RunDistance = runDistance.Value, WarmupSpeed = speed, Predictions = predictions });

            }catch(Exception)
            {
                // A failure in the fetch, the plan load or the navigation ends here, so the
                // loading dialog is closed and a generic alert is shown.
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig { Message = Strings.racemode_error, Title = Strings.subscription_error, OkText = Strings.okText });
            }

             
        }
        #endregion




    }
}
