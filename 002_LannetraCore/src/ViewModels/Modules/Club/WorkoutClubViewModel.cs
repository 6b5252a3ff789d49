/*
 * Edits a workout report held in the WorkoutFeedbackDTO from ClubFeedbackService.Instance. The
 * report has a total duration and load, plus a duration, load and free-text description for each
 * of upper body, lower body, core and proprioception. SetLabels builds two label scales, then
 * SetValues fetches the DTO and copies each member into its property; every setter writes back
 * into that DTO. All five durations share one rule: they are capped at 900 and raise a change
 * notification. SaveWorkoutCmd asks the service to save under a loading overlay and reports any
 * exception in an alert.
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
    public class WorkoutClubViewModel : BaseViewModel
    {
        /// <summary>
        /// This is the target of every setter. It is null until SetValues runs, so no property may
        /// be set before the constructor finishes.
        /// </summary>
        WorkoutFeedbackDTO workoutTest;

        /// <summary>
        /// The backing fields come in groups per section: minutes, load and, for the four body
        /// sections, a description.
        /// </summary>
        int totalDuration;
        double totalLoad;

        int upperDuration;
        double upperLoad;
        string upperLabel;

        int lowerDuration;
        double lowerLoad;
        string lowerLabel;

        int coreDuration;
        double coreLoad;
        string coreLabel;

        int proprioDuration;
        double proprioLoad;
        string proprioLabel;

        public WorkoutClubViewModel()
        {
            SetLabels();
            SetValues();
        }

        private void SetValues()
        {
            // Fetched before any property assignment, because each setter below writes into
            // workoutTest.
            workoutTest = ClubFeedbackService.Instance.WorkoutTest;

            // Durations over 900 are capped on the way in, so a stored 1000 is reloaded as 900 and
            // written back to the DTO as 900.
            TotalDuration = workoutTest.TotalDurationInMinutes;
            TotalLoad = workoutTest.TotalIntensity;

            UpperDuration = workoutTest.UpperBodyDurationInMinutes;
            UpperLoad = workoutTest.UpperBodyIntensity;
            UpperLabel = workoutTest.UpperBodyDescription;

            LowerDuration = workoutTest.LowerBodyDurationInMinutes;
            LowerLoad = workoutTest.LowerBodyIntensity;
            LowerLabel = workoutTest.LowerBodyDescription;

            CoreDuration = workoutTest.CoreDurationInMinutes;
            CoreLoad = workoutTest.CoreIntensity;
            CoreLabel = workoutTest.CoreDescription;

            ProprioDuration = workoutTest.ProprioceptionDurationInMinutes;
            ProprioLoad = workoutTest.ProprioceptionIntensity;
            ProprioLabel = workoutTest.ProprioceptionDescription;
        }

        void SetLabels()
        {
            // Both scales have a title at index 0 and five levels from very heavy to very light.
            // They differ only in the title entry.
            TotalLabels = new[] { Resources.Strings.club_feedback_workout_load, Resources.Strings.club_feedback_workout_veryheavy, Resources.Strings.club_feedback_workout_heavy, Resources.Strings.club_feedback_workout_medium, Resources.Strings.club_feedback_workout_light, Resources.Strings.club_feedback_workout_verylight };
            ExerciceLabels = new[] { Resources.Strings.club_feedback_workout_section_load, Resources.Strings.club_feedback_workout_veryheavy, Resources.Strings.club_feedback_workout_heavy, Resources.Strings.club_feedback_workout_medium, Resources.Strings.club_feedback_workout_light, Resources.Strings.club_feedback_workout_verylight };
        }

        #region Binding
        /// <summary>
        /// A new command is built on every read; it awaits the save.
        /// </summary>
        public ICommand SaveWorkoutCmd => new Command(async () => await PerformSaveWorkout());

        /// <summary>
        /// Shows a loading overlay, awaits the service save and hides the overlay in finally. Any
        /// exception ends in a generic error alert and is not rethrown.
        /// </summary>
        private async Task PerformSaveWorkout()
        {
            UserDialogs.Instance.ShowLoading(Resources.Strings.please_wait);
            try
            {
                await ClubFeedbackService.Instance.SaveWorkout();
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
        public string[] TotalLabels { get; set; }
        public string[] ExerciceLabels { get; set; }

        /// <summary>
        /// This clamp is shared by all five durations: values above 900 become 900 (960 → 900), and
        /// smaller or negative values are kept as given.
        /// </summary>
        public int TotalDuration
        {
            set
            {
                totalDuration = value > 900 ? 900 : value;
                // The notification carries the capped value, so a binding that showed 960 reads
                // back 900.
                OnPropertyChanged(nameof(TotalDuration));
                workoutTest.TotalDurationInMinutes = totalDuration;
            }
            get
            {
                return totalDuration;
            }
        }

        /// <summary>
        /// The load and description setters only store and mirror into the DTO. Unlike the
        /// durations, they raise no PropertyChanged.
        /// </summary>
        public double TotalLoad
        {
            set
            {
                totalLoad = value;
                workoutTest.TotalIntensity = value;
            }
            get
            {
                return totalLoad;
            }
        }

        /// <summary>
        /// Upper-body minutes use the same 900 cap and notification as TotalDuration.
        /// </summary>
        public int UpperDuration
        {
            set
            {
                upperDuration = value > 900 ? 900 : value;
                OnPropertyChanged(nameof(UpperDuration));
                workoutTest.UpperBodyDurationInMinutes = upperDuration;
            }
            get
            {
                return upperDuration;
            }
        }

        public double UpperLoad
        {
            set
            {
                upperLoad = value;
                workoutTest.UpperBodyIntensity = value;
            }
            get
            {
                return upperLoad;
            }
        }

        /// <summary>
        /// Descriptions pass through as given, including null or empty strings.
        /// </summary>
        public string UpperLabel
        {
            set
            {
                upperLabel = value;
                workoutTest.UpperBodyDescription = value;
            }
            get
            {
                return upperLabel;
            }
        }

        /// <summary>
        /// Lower-body minutes use the same 900 cap and notification as TotalDuration.
        /// </summary>
        public int LowerDuration
        {
            set
            {
                lowerDuration = value > 900 ? 900 : value;
                OnPropertyChanged(nameof(LowerDuration));
                workoutTest.LowerBodyDurationInMinutes = lowerDuration;
            }
            get
            {
                return lowerDuration;
            }
        }

        public double LowerLoad
        {
            set
            {
                lowerLoad = value;
                workoutTest.LowerBodyIntensity = value;
            }
            get
            {
                return lowerLoad;
            }
        }

        public string LowerLabel
        {
            set
            {
                lowerLabel = value;
                workoutTest.LowerBodyDescription = value;
            }
            get
            {
                return lowerLabel;
            }
        }

        /// <summary>
        /// Core minutes use the same 900 cap and notification as TotalDuration.
        /// </summary>
        public int CoreDuration
        {
            set
            {
                coreDuration = value > 900 ? 900 : value;
                OnPropertyChanged(nameof(CoreDuration));
                workoutTest.CoreDurationInMinutes = coreDuration;
            }
            get
            {
                return coreDuration;
            }
        }

        public double CoreLoad
        {
            set
            {
                coreLoad = value;
                workoutTest.CoreIntensity = value;
            }
            get
            {
                return coreLoad;
            }
        }

        public string CoreLabel
        {
            set
            {
                coreLabel = value;
                workoutTest.CoreDescription = value;
            }
            get
            {
                return coreLabel;
            }
        }

        /// <summary>
        /// Proprioception minutes use the same 900 cap and notification as TotalDuration.
        /// </summary>
        public int ProprioDuration
        {
            set
            {
                proprioDuration = value > 900 ? 900 : value;
                OnPropertyChanged(nameof(ProprioDuration));
                workoutTest.ProprioceptionDurationInMinutes = proprioDuration;
            }
            get
            {
                return proprioDuration;
            }
        }

        /// <summary>
        /// Proprioception load and description follow the same store-and-mirror pattern, without
        /// notification.
        /// </summary>
        public double ProprioLoad
        {
            set
            {
                proprioLoad = value;
                workoutTest.ProprioceptionIntensity = value;
            }
            get
            {
                return proprioLoad;
            }
        }

        public string ProprioLabel
        {
            set
            {
                proprioLabel = value;
                workoutTest.ProprioceptionDescription = value;
            }
            get
            {
                return proprioLabel;
            }
        }
        #endregion
    }
}
