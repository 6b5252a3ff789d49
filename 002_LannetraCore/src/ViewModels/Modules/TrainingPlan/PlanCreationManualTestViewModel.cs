/*
 * Collects the data for a manual-test training plan and sends it to generate one. Navigation
 * passes in a requirements DTO, and the constructor fills the inputs with defaults worked out from
 * the current user's gender and birth year. The generate command saves the user, fills the test
 * values either from the inputs or from the same formulas, and asks the repository to generate the
 * plan. If that works, it fetches and stores the plan, opens the plan page and clears the back
 * stack.
 */
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.TrainingPlan
{
    public class PlanCreationManualTestViewModel : BaseViewModel
    {
        private readonly CoachingPlanRepository coachingPlanRepository;

        /// <summary>
        /// Set only by InitializeAsync. PerformGeneratePlan writes into this object, so navigation
        /// must supply a CoachingPlanRequirementsDTO first.
        /// </summary>
        private CoachingPlanRequirementsDTO requirements;
        public override Task InitializeAsync(object navigationData)
        {
            requirements = (CoachingPlanRequirementsDTO)navigationData;

            return base.InitializeAsync(navigationData);
        }

        private string heartRateMax;
        private string vma;
        private bool isManual;

        public PlanCreationManualTestViewModel() : base()
        {
            coachingPlanRepository = new CoachingPlanRepository();

            IsManual = true;
            // The age is the difference in years only, so a user born 30 years before the current
            // year gets 220 - 30 = 190 if male, or 226 - 30 = 196 otherwise, whether or not their
            // birthday has passed.
            HeartRateMax = (((Context.Instance.CurrentUser.Gender == Gender.Male) ? 220 : 226) - (DateTime.Today.Year - Context.Instance.CurrentUser.Birthday.Year)).ToString();
            // These defaults divided by 10 match the distances of 1 and 0.9 that the non-manual
            // path uses.
            Vma = ((Context.Instance.CurrentUser.Gender == Gender.Male) ? 10 : 9).ToString();
        }

        #region Commands
        private ICommand _generatePlanCmd;

        public ICommand GeneratePlanCmd
        {
            // Created once and then cached. The command starts PerformGeneratePlan without
            // awaiting it.
            get { return this._generatePlanCmd ?? (this._generatePlanCmd = new Command(() => PerformGeneratePlan())); }
        }

        /// <summary>
        /// A new Command is built on each read. It only flips IsManual.
        /// </summary>
        public ICommand ToggleIsManualCmd { get { return new Command(() => IsManual = !IsManual); } }

        private async Task PerformGeneratePlan()
        {
            UserDialogs.Instance.ShowLoading(Strings.oneMoment);

            var userRepository = new AuthRepository();

            try
            {
                // A failed update returns null; the user as it stands is kept.
                Context.Instance.CurrentUser = await userRepository.UpdateUser(Context.Instance.CurrentUser) ?? Context.Instance.CurrentUser;

                // Every plan made here is marked Experienced, whichever path follows.
                requirements.CoachingPlanLevel = CoachingPlanLevel.Experienced;

                double detectedVma, detectedHR;

                // Both parses use the current culture, which the Vma setter matches. HeartRateMax
                // gets no separator conversion.
                var parsedVMA = double.TryParse(Vma, out detectedVma);
                var parsedHR = double.TryParse(HeartRateMax, out detectedHR);

                if (IsManual)
                {
                    // Unreadable or non-positive input ends the method with no message, though
                    // finally still hides the loading dialog.
                    if (!parsedVMA || !parsedHR || detectedVma <= 0 || detectedHR <= 0)
                    {
                        return; // Wrong Data
                    }

                    // For example, a Vma of 12 gives a test distance of 1.2.
                    requirements.TestDistance = detectedVma / 10;
                    requirements.TestMaximumHeartRate = detectedHR;
                }
                else
                {
                    if (Context.Instance.CurrentUser.Gender == Gender.Male)
                    {
                        requirements.TestDistance = 1;
                        requirements.TestMaximumHeartRate = 220 - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
                    }
                    else
                    {
                        requirements.TestDistance = 0.9;
                        requirements.TestMaximumHeartRate = 226 - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
                    }
                }

                // The average is always the maximum minus 10, so 190 gives 180.
                requirements.TestAverageHeartRate = requirements.TestMaximumHeartRate - 10;
                requirements.NoTestGeneration = true;

                var result = await coachingPlanRepository.GenerateCoachingPlan(requirements);

                // The profile is saved with the result before it is checked, so a failed
                // generation stores HasCoachingPlan as false.
                Context.Instance.CurrentUser.HasCoachingPlan = result;

                LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

                if (!result)
                {
                    UserDialogs.Instance.Alert(Strings.planCreator_needConnectivity, Strings.error, Strings.okText);
                    return;
                }

                var plan = await coachingPlanRepository.RetrieveCoachingPlan();

                LocalFileStorage.Instance.SaveCoachingPlan(plan);

                await NavigationService.NavigateToAsync<TrainingPlanViewModel>(plan);
                // The creation pages are removed from the stack, so going back from the plan page
                // does not return here.
                await NavigationService.RemoveBackStackAsync(true);

                // This is not awaited. The refreshed user may replace CurrentUser after the loading
                // dialog closes; a failed refresh keeps the user as it stands.
                Task.Run(async () =>
                {
                    var user = await userRepository.GetUserInformations() ?? Context.Instance.CurrentUser;

                    Context.Instance.CurrentUser = user;

                    LocalFileStorage.Instance.SaveUserProfile(user);
                });
            }
            catch (Exception)
            {
                // Any exception in the steps above ends in this generic alert.
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion

        #region Fields

        public string HeartRateMax
        {
            get { return heartRateMax; }
            set
            {
                heartRateMax = value;
                OnPropertyChanged("HeartRateMax");
            }
        }

        public string Vma
        {
            get { return vma; }
            set
            {
                // The value is stored with the phone's decimal separator, so on a French phone
                // "10.5" becomes "10,5" before parsing. A null value throws here.
                vma = value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                OnPropertyChanged("Vma");
            }
        }

        /// <summary>
        /// When true, the typed Vma and HeartRateMax are used. When false, the gender-and-age
        /// formulas are used.
        /// </summary>
        public bool IsManual
        {
            get { return isManual; }
            set
            {
                isManual = value;
                OnPropertyChanged("IsManual");
            }
        }
        #endregion
    }
}
