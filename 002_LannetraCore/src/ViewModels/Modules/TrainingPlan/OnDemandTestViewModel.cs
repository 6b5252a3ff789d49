#pragma warning disable 4014

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.TrainingPlan
{
    public class OnDemandTestViewModel : BaseViewModel
    {
        /// <summary>
        /// Coaching-plan sub-cycle set by LoadPlan. GenerateTrainingItems hands it to
        /// CoachingPlanHelper to build the list items.
        /// </summary>
        private SubCycleDTO _subCycle;
        private ICommand _startOnDemandTestCmd;
        public OnDemandTestViewModel()
        {
            // Started without awaiting, so the constructor returns while the plan may still be
            // loading.
            LoadPlan();
        }

        public ICommand StartOnDemandTestCmd
        {
            get
            {
                if (_startOnDemandTestCmd == null)
                {
                    // Created once and reused on later reads. The lambda starts
                    // PerformStartOnDemandTest without awaiting it.
                    _startOnDemandTestCmd = new Command(() => { PerformStartOnDemandTest(); });
                }

                return _startOnDemandTestCmd;
            }
        }

        private async Task PerformStartOnDemandTest()
        {
            // Location access is required before starting. Any status other than Granted shows an
            // alert naming GPS and returns without navigating.
            var status = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                UserDialogs.Instance.Alert(string.Format(Strings.missing_permission, "GPS"),
                    Strings.error, Strings.okText);
                IsBusy = false;
                return;
            }

            // Xamarin.Essentials returns null when the device has no cached fix, and the result is
            // stored in Context as it is.
            Context.Instance.UserCurrentLocation = await Geolocation.GetLastKnownLocationAsync();

            // The activity screen receives the generated items as an outdoor training session of
            // the running-test type.
            await NavigationService.NavigateToAsync<ActivityViewModel>(new ActivityViewModelParams
            {
                IsOutside = true,
                IsTraining = true,
                TrainingItems = new ObservableCollection<TrainingItemDTO>(GenerateTrainingItems()),
                ActivityType = ActivityType.RunningTrainingTest
            });
        }

        /// <summary>
        /// Builds a fixed 36-minute training of six exercises, each 6 minutes long (6 × 6 = 36)
        /// with one set of one repetition. The training is tagged as week 4, day 2.
        /// </summary>
        private List<TrainingItemDTO> GenerateTrainingItems()
        {
            var newTrainingItem = new TrainingDTO
            {
                TrainingDuration = new TimeSpan(0, 36, 0),
                TrainingWeekNumber = 4,
                TrainingDayOfWeekNumber = 2,
                Exercises = new List<ExerciseDTO>
                {
                    new ExerciseDTO
                    {
                        Duration = new TimeSpan(0, 6, 0),
                        ExerciseType = ExerciseType.RunningEndurance1,
                        Repetitions = 1,
                        Sets = 1
                    },
                    new ExerciseDTO
                    {
                        Duration = new TimeSpan(0, 6, 0),
                        ExerciseType = ExerciseType.RunningEndurance2,
                        Repetitions = 1,
                        Sets = 1
                    },
                    new ExerciseDTO
                    {
                        Duration = new TimeSpan(0, 6, 0),
                        ExerciseType = ExerciseType.RunningEndurance32,
                        Repetitions = 1,
                        Sets = 1
                    },
                    new ExerciseDTO
                    {
                        Duration = new TimeSpan(0, 6, 0),
                        ExerciseType = ExerciseType.Resting,
                        Repetitions = 1,
                        Sets = 1
                    },
                    new ExerciseDTO
                    {
                        Duration = new TimeSpan(0, 6, 0),
                        ExerciseType = ExerciseType.RunningVMATraining,
                        Repetitions = 1,
                        Sets = 1
                    },
                    new ExerciseDTO
                    {
                        Duration = new TimeSpan(0, 6, 0),
                        ExerciseType = ExerciseType.RunningRegeneration,
                        Repetitions = 1,
                        Sets = 1
                    },
                }
            };


            // The week number is passed both as an argument and inside the training. The helper
            // combines it with the loaded sub-cycle to produce the items the activity screen
            // shows.
            var trainingItems =
                CoachingPlanHelper.InitializeListViewAdapter(_subCycle, newTrainingItem.TrainingWeekNumber,
                    newTrainingItem);

            return trainingItems;
        }

        /// <summary>
        /// The local copy is used first, and the repository is queried only when nothing is stored.
        /// The fetched plan is then saved so that later loads read it locally.
        /// </summary>
        private async Task LoadPlan()
        {
            _subCycle = LocalFileStorage.Instance.LoadCoachingPlan();
            if (_subCycle == null)
            {
                var repo = new CoachingPlanRepository();
                _subCycle = await repo.RetrieveCoachingPlan();
                LocalFileStorage.Instance.SaveCoachingPlan(_subCycle);
            }
        }
    }
}
