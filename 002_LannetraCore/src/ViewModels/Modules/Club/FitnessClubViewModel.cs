/*
 * Backs a form of six readiness sliders: sleep quality, sleep quantity, urine color, freshness,
 * stress and muscle soreness. The constructor builds the label and color arrays, then reads the
 * FitnessStateFeedbackDTO that ClubFeedbackService.Instance holds and loads its values into the
 * properties. Each value setter stores into a private field and writes the same value back into
 * that DTO. SaveFitnessCmd asks the service to save under a loading overlay and turns any
 * exception into an alert.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Club
{
    public class FitnessClubViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the six slider values, one per member of fitnessTest.
        /// </summary>
        double sleepQualityValue;
        double sleepQuantityValue;
        double urineColorValue;
        double freshStateValue;
        double stressStateValue;
        double musclePainValue;

        /// <summary>
        /// Every value setter writes into this object, so it stays null, and any setter would
        /// throw, until SetValues assigns it.
        /// </summary>
        FitnessStateFeedbackDTO fitnessTest;

        public FitnessClubViewModel()
        {
            SetLabels();
            SetValues();
        }

        private void SetValues()
        {
            // This is fetched before any property is assigned, because each setter below
            // dereferences fitnessTest.
            fitnessTest = ClubFeedbackService.Instance.FitnessStateTest;

            SleepQualityValue = fitnessTest.SleepQuality;
            SleepQuantityValue = fitnessTest.SleepQuantity;
            UrineColorValue = fitnessTest.UrineColor;
            FreshStateValue = fitnessTest.Freshness;
            stressStateValue = fitnessTest.Stress;
            MusclePainValue = fitnessTest.Soreness;
        }


        void SetLabels()
        {
            // Five colors, one per slider position. They pair with UrineColorLabels, which holds
            // only the title entry.
            UrineColors = new[] { Color.FromHex("#c58a00"), Color.FromHex("#ffd560"), Color.FromHex("#ffe294"), Color.FromHex("#fff0cc"), Color.FromHex("#fff9ed") };

            // Each label array has the title at index 0 followed by five levels. Here the levels
            // run from worst to best: index 1 is very bad and index 5 is excellent.
            SleepQualityLabels = new[] { Resources.Strings.club_feedback_sleep_quality, Resources.Strings.club_feedback_verybad, Resources.Strings.club_feedback_bad, Resources.Strings.club_feedback_ok, Resources.Strings.club_feedback_good, Resources.Strings.club_feedback_excellent };
            // The hour ranges are literal text, not resources, so only the title is localized.
            SleepQuantityLabels = new[] { Resources.Strings.club_feedback_sleep_quantity, "0 - 5h", "5h - 6h", "6h - 7h", "7h - 9h", "> 9h" };
            UrineColorLabels = new[] { Resources.Strings.club_feedback_urine_color };
            FreshStateLabels = new[] { Resources.Strings.club_feedback_freshness, Resources.Strings.club_feedback_verytired, Resources.Strings.club_feedback_tired, Resources.Strings.club_feedback_fresh, Resources.Strings.club_feedback_good, Resources.Strings.club_feedback_excellent };
            // The stress and soreness scales also run from worst to best. Their second level
            // reuses the third level's text with " ++" appended.
            StressStateLabels = new[] { Resources.Strings.club_feedback_stress, Resources.Strings.club_feedback_verystressed, Resources.Strings.club_feedback_stressed + " ++", Resources.Strings.club_feedback_stressed, Resources.Strings.club_feedback_slitghtlystressed, Resources.Strings.club_feedback_notstressed };
            MusclePainLabels = new[] { Resources.Strings.club_feedback_soreness, Resources.Strings.club_feedback_musclepain, Resources.Strings.club_feedback_mediumsoreness + " ++", Resources.Strings.club_feedback_mediumsoreness, Resources.Strings.club_feedback_lightsoreness, Resources.Strings.club_feedback_nosoreness };
        }

        #region Binding
        /// <summary>
        /// A new command is created on every read; it awaits the save.
        /// </summary>
        public ICommand SaveFitnessCmd => new Command(async () => await PerformSaveFitness());

        /// <summary>
        /// The overlay is hidden in finally, so it closes on both success and failure.
        /// </summary>
        private async Task PerformSaveFitness()
        {
            UserDialogs.Instance.ShowLoading(Resources.Strings.please_wait);
            try
            {
                await ClubFeedbackService.Instance.SaveFitness();
            }
            catch (Exception)
            {
                // The exception is neither rethrown nor logged, so the user sees only the generic
                // message.
                UserDialogs.Instance.Alert(Resources.Strings.errorHasOccured, Resources.Strings.error);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Label arrays are assigned once in SetLabels, and their setters raise no change
        /// notification.
        /// </summary>
        public string[] SleepQualityLabels { get; set; }
        public string[] SleepQuantityLabels { get; set; }
        public string[] UrineColorLabels { get; set; }
        public string[] FreshStateLabels { get; set; }
        public string[] StressStateLabels { get; set; }
        public string[] MusclePainLabels { get; set; }

        public Color[] UrineColors { get; set; }

        /// <summary>
        /// Each value setter stores the value and mirrors it into fitnessTest without raising
        /// PropertyChanged.
        /// </summary>
        public double SleepQualityValue
        {
            set
            {
                sleepQualityValue = value;
                fitnessTest.SleepQuality = value;
            }
            get
            {
                return sleepQualityValue;
            }
        }

        public double SleepQuantityValue
        {
            set
            {
                sleepQuantityValue = value;
                fitnessTest.SleepQuantity = value;
            }
            get
            {
                return sleepQuantityValue;
            }
        }

        public double UrineColorValue
        {
            set
            {
                urineColorValue = value;
                fitnessTest.UrineColor = value;
            }
            get
            {
                return urineColorValue;
            }
        }

        public double FreshStateValue
        {
            set
            {
                freshStateValue = value;
                fitnessTest.Freshness = value;
            }
            get
            {
                return freshStateValue;
            }
        }

        public double StressStateValue
        {
            set
            {
                stressStateValue = value;
                fitnessTest.Stress = value;
            }
            get
            {
                return stressStateValue;
            }
        }

        public double MusclePainValue
        {
            set
            {
                musclePainValue = value;
                fitnessTest.Soreness = value;
            }
            get
            {
                return musclePainValue;
            }
        }
        #endregion
    }
}
