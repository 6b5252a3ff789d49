/*
 * Edits post-training answers held in the PostTrainingFeedbackDTO from
 * ClubFeedbackService.Instance: total minutes, intensity, fruit and vegetable portions, and water.
 * SetValues fetches that DTO and loads the properties, and every setter writes its value back into
 * it. Duration is capped at 900 and raises a change notification; the other values raise none.
 * SavePostTrainingCmd asks the service to save under a loading overlay and turns any exception
 * into an alert.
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
    public class PostTrainingClubViewModel : BaseViewModel
    {
        PostTrainingFeedbackDTO postTrainingTest;

        int trainingDuration;
        double trainingIntensity;
        double fruitsQuantity;
        double waterQuantity;

        public PostTrainingClubViewModel()
        {
            // SetLabels doesn't touch the DTO, so it can run after SetValues. SetValues itself
            // must assign postTrainingTest before setting any property.
            SetValues();
            SetLabels();
        }

        private void SetValues()
        {
            postTrainingTest = ClubFeedbackService.Instance.PostTrainingTest;

            TrainingDuration = postTrainingTest.TrainingTotalDurationInMinutes;
            TrainingIntensity = postTrainingTest.TrainingIntensity;
            FruitsQuantity = postTrainingTest.FruitsAndVegetablesToday;
            WaterQuantity = postTrainingTest.WaterToday;
        }


        void SetLabels()
        {
            // The title is at index 0, followed by five levels from very hard to very easy.
            TrainingIntensityLabels = new[] { Resources.Strings.club_feedback_post_training_intensity, Resources.Strings.club_feedback_veryhard, Resources.Strings.club_feedback_hard, Resources.Strings.club_feedback_normal, Resources.Strings.club_feedback_easy, Resources.Strings.club_feedback_veryeasy };
            // The portion and water ranges are literal text after the localized title, five ranges
            // each.
            FruitsVegatablesLabels = new[] { Resources.Strings.club_feedback_post_training_fruits_quantity, "0 - 1", "2", "3", "4", "> 5" };
            WaterQuantityLabels = new[] { Resources.Strings.club_feedback_post_training_water_quantity, "< 0.5 L", "0.5 L - 1 L", "1 L - 1.5 L", "1.5 L - 2 L", "> 2 L" };
        }

        #region Binding
        /// <summary>
        /// Builds a new Command on every read.
        /// </summary>
        public ICommand SavePostTrainingCmd => new Command(async () => await PerformSavePostTraining());

        /// <summary>
        /// Errors are caught and shown as a generic alert without being rethrown. HideLoading runs
        /// in finally, so the overlay closes either way.
        /// </summary>
        private async Task PerformSavePostTraining()
        {
            UserDialogs.Instance.ShowLoading(Resources.Strings.please_wait);
            try
            {
                await ClubFeedbackService.Instance.SavePostTraining();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Resources.Strings.errorHasOccured, Resources.Strings.error);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion

        #region Properties
        public string[] TrainingIntensityLabels { get; set; }
        public string[] FruitsVegatablesLabels { get; set; }
        public string[] WaterQuantityLabels { get; set; }

        public int TrainingDuration
        {
            get
            {
                return trainingDuration;
            }
            set
            {
                // Only an upper cap applies: 1200 becomes 900, while 45 or -5 pass through
                // unchanged. The capped value, not the input, is what reaches the DTO.
                trainingDuration = value > 900 ? 900 : value;
                // Raised so bindings read back the capped value, for example 900 after 1200 was
                // entered.
                OnPropertyChanged(nameof(TrainingDuration));
                postTrainingTest.TrainingTotalDurationInMinutes = trainingDuration;
            }
        }

        /// <summary>
        /// The intensity, fruit and water setters only mirror into the DTO and raise no
        /// PropertyChanged.
        /// </summary>
        public double TrainingIntensity
        {
            set
            {
                trainingIntensity = value;
                postTrainingTest.TrainingIntensity = value;
            }
            get
            {
                return trainingIntensity;
            }
        }

        public double FruitsQuantity
        {
            set
            {
                fruitsQuantity = value;
                postTrainingTest.FruitsAndVegetablesToday = value;
            }
            get
            {
                return fruitsQuantity;
            }
        }

        public double WaterQuantity
        {
            set
            {
                waterQuantity = value;
                postTrainingTest.WaterToday = value;
            }
            get
            {
                return waterQuantity;
            }
        }

        #endregion
    }
}
