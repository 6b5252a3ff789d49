/*
 * Collects the user's gender, birthdate, height, weight, plan goal, weekly availability and
 * session length for a new training plan, fills a shared CoachingPlanRequirementsDTO with them,
 * and navigates to a test page that receives it. The constructor builds the goal picker. Its
 * default selection cascades through PlanGoal into a freshly built availability picker. The
 * constructor then loads profile values, creates the requirements with fixed defaults, and lets a
 * subscription tied to a goal override the goal and end date. When the start command runs, the
 * values are checked and copied into the requirements and into the current user, a profile update
 * is started without waiting, and the user picks either a GPS-based test or a manual test page.
 */
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.TrainingPlan
{
    public class PlanCreationIntroViewModel : BaseViewModel
    {
        #region PrivateFields
        private readonly CoachingPlanRepository coachingPlanRepository;
        /// <summary>
        /// One requirements object is built in the constructor, changed by HandleSubscription and
        /// StartPlanCreationForm, and then passed as the navigation argument to whichever test page
        /// comes next.
        /// </summary>
        private CoachingPlanRequirementsDTO coachingPlanRequirements;
        private Gender gender;
        private DateTime birthdate;
        private int height;
        private int weight;
        private CoachingPlanGoal planGoal;
        private bool hasRacePlanned;
        private DateTime raceGoalDate;
        private int availability;
        /// <summary>
        /// When true, StartPlanCreationForm sends 0 as every session duration instead of
        /// SessionDuration.
        /// </summary>
        private bool hasAutoDurationHandler;
        private int sessionDuration;
        private bool isGoalDateNeeded;
        private bool isTestUsed;
        private List<KeyValuePair<CoachingPlanGoal, string>> coachingPlanGoals;
        private KeyValuePair<CoachingPlanGoal, string> selectedPlanGoal;
        private ObservableCollection<KeyValuePair<int, string>> availablityFrequencies;
        private KeyValuePair<int, string> selectedAvailability;
        private bool isOneShotSubscription;
        #endregion

        #region Constructors
        /// <summary>
        /// The call order matters: pickers first, then profile values, then the requirements
        /// object, and only then the subscription check, which writes into that object.
        /// </summary>
        public PlanCreationIntroViewModel()
        {
            // Selecting the default goal inside GeneratePickers sets PlanGoal, which builds the
            // availability list and sets Availability to its first entry, so Availability is not 0
            // once construction ends.
            GeneratePickers();
            InitializeValues();

            coachingPlanRepository = new CoachingPlanRepository();
            // The default end date is 169 days from now, the same span used for RaceGoalDate,
            // PlanGoalMaxDate and the fallback in StartPlanCreationForm. UserId is read from
            // Context.Instance.CurrentUser, so a current user must exist before this page is
            // created.
            coachingPlanRequirements = new CoachingPlanRequirementsDTO()
            {
                UserPastTrainingVolume = 121,
                CoachingPlanLevel = CoachingPlanLevel.Experienced,
                EndsOn = DateTime.Now.AddDays(169),
                CoachingPlanType = CoachingPlanType.Running,
                UserId = Context.Instance.CurrentUser.Id,
            };

            // This has to come after the requirements object is created, because it assigns into
            // it.
            HandleSubscription();
        }

        #endregion

        #region PrivateMethods
        /// <summary>
        /// Only the first subscription is inspected. If it carries a goal, that goal and its end
        /// date are copied into the requirements and IsOneShotSubscription turns on. A null or
        /// empty subscription list leaves the picker-driven defaults untouched.
        /// </summary>
        private void HandleSubscription()
        {
            if(Context.Instance.CurrentUser.Subscriptions != null && Context.Instance.CurrentUser.Subscriptions.Any())
            {
                if(Context.Instance.CurrentUser.Subscriptions.FirstOrDefault().CoachingPlanGoal.HasValue)
                {
                    var subscription = Context.Instance.CurrentUser.Subscriptions.FirstOrDefault();
                    if(subscription.CoachingPlanGoal != null)
                    {
                        IsOneShotSubscription = true;
                        coachingPlanRequirements.CoachingPlanGoal = subscription.CoachingPlanGoal.Value;
                        coachingPlanRequirements.EndsOn = subscription.EndsOn;
                    }
                }
            }
        }

        /// <summary>
        /// The list order is the order shown in the picker: six goals that every user gets, then
        /// six school years for high-school club members, then a football goal for sports-club
        /// members. A user in both clubs gets all thirteen entries.
        /// </summary>
        private void GeneratePickers()
        {
            CoachingPlanGoals = new List<KeyValuePair<CoachingPlanGoal, string>>
            {
                new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.Walking, Strings.planGoal_walkAndRun),
                new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.WeightLoss2, Strings.planCreator_weightLoss),
                new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.RunningImprovement, Strings.planGoal_runningImprovement),
                new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.RunningFiveTenKilometers, "5/10 km"),
                new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.RunningHalfMarathon, Strings.planGoal_halfMarathon_label),
                new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.RunningMarathon, Strings.planGoal_marathon_label),
            };

            if (ClubService.IsHighSchoolClubMember(Context.Instance.CurrentUser))
            {
                CoachingPlanGoals.AddRange(new List<KeyValuePair<CoachingPlanGoal, string>>()
                {
                    new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.HighSchoolYear1, $"{Strings.school} - {Strings.year} 1"),
                    new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.HighSchoolYear2, $"{Strings.school} - {Strings.year} 2"),
                    new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.HighSchoolYear3, $"{Strings.school} - {Strings.year} 3"),
                    new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.HighSchoolYear4, $"{Strings.school} - {Strings.year} 4"),
                    new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.HighSchoolYear5, $"{Strings.school} - {Strings.year} 5"),
                    new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.HighSchoolYear6, $"{Strings.school} - {Strings.year} 6"),
                });
            }

            if (ClubService.IsSportsClubMember(Context.Instance.CurrentUser))
            {
                CoachingPlanGoals.Add(new KeyValuePair<CoachingPlanGoal, string>(CoachingPlanGoal.Football1, Strings.planGoal_football));
            }

            // RunningFiveTenKilometers is always among the first six entries, so this lookup
            // always finds a real entry. The assignment goes through the SelectedPlanGoal setter
            // to trigger the PlanGoal cascade.
            SelectedPlanGoal = CoachingPlanGoals.FirstOrDefault(x => x.Key == CoachingPlanGoal.RunningFiveTenKilometers);
        }
        /// <summary>
        /// Builds one entry per value from minValue to maxValue inclusive, so (2, 5) gives 2, 3, 4
        /// and 5, each labelled with the number and the localized frequency text. Indexing [0]
        /// needs minValue &lt;= maxValue, which every caller in PlanGoal meets. Assigning a new
        /// collection raises PropertyChanged for AvailablityFrequencies, and resetting the
        /// selection drops whatever availability was chosen before.
        /// </summary>
        private void GenerateAvailabilityPicker(int minValue, int maxValue)
        {
            AvailablityFrequencies = new ObservableCollection<KeyValuePair<int, string>>();
            
            for(int i = minValue; i <= maxValue; i++)
            {
                AvailablityFrequencies.Add(new KeyValuePair<int, string>(i, $"{i} {Strings.planCreator_availabilityFrequency}"));
            }

            SelectedAvailability = AvailablityFrequencies[0];
        }

        /// <summary>
        /// Gender is assigned first because the height and weight fallbacks below read it.
        /// </summary>
        private void InitializeValues()
        {
            Gender = Context.Instance.CurrentUser.Gender;
            Birthdate = Context.Instance.CurrentUser.Birthday;
            // A stored value of 0 counts as unknown. For example, a male user with height 0 gets
            // 175 cm and 75 kg. Any other gender gets 165 cm and 65 kg. These values still pass
            // through the setters' 250 cap.
            Height = Context.Instance.CurrentUser.Height != 0 ? Context.Instance.CurrentUser.Height : 
                    Gender == Gender.Male ? 175 : 165;
            Weight = Context.Instance.CurrentUser.Weight != 0 ? Context.Instance.CurrentUser.Weight :
                    Gender == Gender.Male ? 75 : 65;
            RaceGoalDate = DateTime.Now.AddDays(169);
            SessionDuration = 20;
            // Automatic durations are on by default, so SessionDuration 20 only takes effect once
            // the user turns this off.
            HasAutoDurationHandler = true;
        }
        #endregion

        #region StartPlanCreationForm
        /// <summary>
        /// The command is created once, on first read. The lambda starts StartPlanCreationForm but
        /// Command does not await the returned task.
        /// </summary>
        public ICommand StartPlanCreationFormCmd => _startPlanCreationFormCmd ?? (_startPlanCreationFormCmd = new Command(() => StartPlanCreationForm()));
        ICommand _startPlanCreationFormCmd;
        async Task StartPlanCreationForm()
        {
            // Out-of-range input ends the command with no message and no navigation. For example,
            // Height 70 stops here. The setters already cap both values at 250, so in practice
            // only the lower bounds of 80 cm and 35 kg are enforced here.
            if (Height < 80 || Height > 250 || Weight < 35 || Weight > 250)
            {
                return;
            }

            // There is one slot per weekly session, each holding the same duration. For example,
            // Availability 3 with automatic duration gives [0, 0, 0], and with SessionDuration 45
            // it gives [45, 45, 45].
            int[] availabilities = new int[Availability];
            int duration = hasAutoDurationHandler ? 0 : SessionDuration;
            for (int i = 0; i < availabilities.Length; i++)
            {
                availabilities[i] = duration;
            }

            // A subscription bought for a goal keeps the goal and end date HandleSubscription set.
            if (!IsOneShotSubscription)
            {
                coachingPlanRequirements.CoachingPlanGoal = PlanGoal;
                // With a race planned, the chosen RaceGoalDate becomes the end date, which the
                // view's PlanGoalMinDate and PlanGoalMaxDate properties can keep between 15 and
                // 169 days out. Otherwise the plan ends 169 days from now.
                coachingPlanRequirements.EndsOn = hasRacePlanned ? RaceGoalDate : DateTime.Now.AddDays(169);
            }
            coachingPlanRequirements.UserAvailability = availabilities;
            // These writes change the shared current-user object directly, so the new profile
            // values are visible in the app at once, before the background update runs.
            Context.Instance.CurrentUser.Height = Height;
            Context.Instance.CurrentUser.Weight = Weight;
            Context.Instance.CurrentUser.Gender = Gender;
            Context.Instance.CurrentUser.Birthday = Birthdate;

            // The profile update is not awaited, so navigation goes ahead before it finishes.
            // CurrentUser is replaced with the returned user whenever the call completes, and
            // kept when the update fails.
            _ = Task.Run(async () =>
              {
                  Context.Instance.CurrentUser = await new AuthRepository().UpdateUser(Context.Instance.CurrentUser) ?? Context.Instance.CurrentUser;
              });

            // This runs right after the background update starts, so the dialog and navigation do
            // not wait for the server.
            await HandleTestGeneration();
        }

        /// <summary>
        /// Asks whether to take a level test. Choosing it requires location permission and leads to
        /// the Bluetooth test page, while declining leads to the manual test page. Both pages
        /// receive the same requirements object.
        /// </summary>
        async Task<bool> HandleTestGeneration()
        {
            // ConfirmAsync returns true when the OkText button (do the test) is pressed and false
            // for the continue-without-test button.
            bool result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
            {
                Title = Strings.planCreator_evaluateLevel,
                Message = Strings.planCreator_testDescription,
                CancelText = Strings.planCreator_continueWithoutTest,
                OkText = Strings.planCreator_doTest,
            });

            if (result)
            {
                // The test path needs location while the app is in use. The permission is checked,
                // and requested if needed, before leaving this page.
                var status = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    // On refusal the user stays on this page with an alert naming GPS, and can run
                    // the command again.
                    UserDialogs.Instance.Alert(string.Format(Strings.missing_permission, "GPS"), Strings.error, Strings.okText);
                    IsBusy = false;
                    return false;
                }

                await NavigationService.NavigateToAsync<PlanCreationBluetoothViewModel>(coachingPlanRequirements);
            }
            else
            {
                await NavigationService.NavigateToAsync<PlanCreationManualTestViewModel>(coachingPlanRequirements);
            }

            return false;
        }

        async Task<List<TrainingItemDTO>> GenerationOldPlanItems(ActivityDTO lastTest)
        {
            bool result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
            {
                Title = Strings.information,
                Message = $"{Strings.planCreator_wantsGenerateFromOldTest} {lastTest.StartTime:f} ?",
                OkText = Strings.planCreator_wantToUseTest,
                CancelText = Strings.noText,
            });
            isTestUsed = result;

            if (!isTestUsed)
            {
                var testItems = GenerateNewPlanItems();
                return testItems;
            }

            coachingPlanRequirements.CoachingPlanLevel = CoachingPlanLevel.Experienced;

            if (lastTest.ActivityType == ActivityType.RunningTrainingTest)
            {
                coachingPlanRequirements.TestDistance = lastTest.Laps[4].TotalDistance;

                if (lastTest.HeartRates != null && lastTest.HeartRates.Any())
                {
                    coachingPlanRequirements.TestMaximumHeartRate = lastTest.Laps[4].MaxHeartRate;
                    coachingPlanRequirements.TestAverageHeartRate = lastTest.Laps[4].AverageHeartRate;
                }
            }
            else
            {
                coachingPlanRequirements.TestDistance = lastTest.Laps[19].TotalDistance;

                if (lastTest.HeartRates != null && lastTest.HeartRates.Any() && lastTest.Laps[19].AverageHeartRate > 100 && lastTest.Laps[19].MaxHeartRate > 100)
                {
                    coachingPlanRequirements.TestMaximumHeartRate = lastTest.Laps[19].MaxHeartRate;
                    coachingPlanRequirements.TestAverageHeartRate = lastTest.Laps[19].AverageHeartRate;
                }
            }

            if (coachingPlanRequirements.TestMaximumHeartRate == 0 && coachingPlanRequirements.TestAverageHeartRate == 0)
            {
                coachingPlanRequirements.TestMaximumHeartRate = (Gender == Gender.Male ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
                coachingPlanRequirements.TestAverageHeartRate = coachingPlanRequirements.TestMaximumHeartRate - 10;
            }

            coachingPlanRequirements.TestDistance = 1;

            return null;
        }
        List<TrainingItemDTO> GenerateNewPlanItems()
        {
            double MHR = (Gender == Gender.Male ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
            double EMHR = MHR * 0.65;

            var testItems = new List<TrainingItemDTO>()
            {
                new TrainingItemDTO(Strings.stress_heatingTenMinuts, new TimeSpan(0, 10, 0), 0, EMHR, ExerciseType.Warmup, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_knees, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_knees, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_knees, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_heels, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_heels, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_heels, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_sprint, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_sprint, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 0, 20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stressTest_sprint, new TimeSpan(0, 0, 10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.rest, new TimeSpan(0, 3, 0), 0, 0, ExerciseType.LongRest, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.stress_sixMinutTest, new TimeSpan(0, 6, 0), 0, 0, ExerciseType.FullSpeed, 0, false, false, false, false, false),
                new TrainingItemDTO(Strings.detailTraining_regeneration, new TimeSpan(0, 10, 0), 0, 0, ExerciseType.RunningRegeneration, 0, false, false, false, false, false)
            };

            return testItems;
        }
        #endregion

        #region PublicProperties
        public Gender Gender
        {
            get { return gender; }
            set
            {
                gender = value;
                OnPropertyChanged(nameof(Gender));
            }
        }

        public DateTime Birthdate
        {
            get { return birthdate; }
            set
            {
                birthdate = value;
                OnPropertyChanged(nameof(Birthdate));
            }
        }

        /// <summary>
        /// Only the upper bound is enforced here: 300 becomes 250, while a low value such as 50 is
        /// stored as is and later rejected by StartPlanCreationForm.
        /// </summary>
        public int Height
        {
            get { return height; }
            set
            {
                height = value > 250 ? 250 : value;
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Same rule as Height: values above 250 are stored as 250, and small values are kept until
        /// StartPlanCreationForm checks them.
        /// </summary>
        public int Weight
        {
            get { return weight; }
            set
            {
                weight = value > 250 ? 250 : value;
                OnPropertyChanged(nameof(Weight));
            }
        }

        /// <summary>
        /// Every change rebuilds the availability picker, so setting a goal also resets
        /// Availability to the lowest allowed count.
        /// </summary>
        public CoachingPlanGoal PlanGoal
        {
            get { return planGoal; }
            set
            {
                planGoal = value;
                // Only the 5/10 km, half-marathon and marathon goals flag that a race date is
                // relevant. The value is exposed for the view and is not read by
                // StartPlanCreationForm.
                IsGoalDateNeeded = value == CoachingPlanGoal.RunningFiveTenKilometers ||
                    value == CoachingPlanGoal.RunningHalfMarathon || value == CoachingPlanGoal.RunningMarathon;

                // Walking, weight loss and school year 1 allow 2 to 5 sessions a week. Football1
                // allows exactly 4. Every other goal, including school years 2 to 6, allows 2 to
                // 6.
                if (value == CoachingPlanGoal.Walking || value == CoachingPlanGoal.WeightLoss2 || 
                    value == CoachingPlanGoal.HighSchoolYear1)
                {
                    GenerateAvailabilityPicker(2, 5);
                }
                else if (value == CoachingPlanGoal.Football1)
                {
                    GenerateAvailabilityPicker(4, 4);
                }
                else
                {
                    GenerateAvailabilityPicker(2, 6);
                }

                OnPropertyChanged(nameof(PlanGoal));
            }
        }

        public bool HasRacePlanned
        {
            get { return hasRacePlanned; }
            set
            {
                hasRacePlanned = value;
                OnPropertyChanged(nameof(HasRacePlanned));
            }
        }

        public DateTime RaceGoalDate
        {
            get { return raceGoalDate; }
            set
            {
                raceGoalDate = value;
                OnPropertyChanged(nameof(RaceGoalDate));
            }
        }

        public int Availability
        {
            get { return availability; }
            set
            {
                availability = value;
                OnPropertyChanged(nameof(Availability));
            }
        }

        public bool HasAutoDurationHandler
        {
            get { return hasAutoDurationHandler; }
            set
            {
                hasAutoDurationHandler = value;
                OnPropertyChanged(nameof(HasAutoDurationHandler));
            }
        }

        public int SessionDuration
        {
            get { return sessionDuration; }
            set
            {
                sessionDuration = value;
                OnPropertyChanged(nameof(SessionDuration));
            }
        }

        public bool IsGoalDateNeeded
        {
            get { return isGoalDateNeeded; }
            set
            {
                isGoalDateNeeded = value;
                OnPropertyChanged(nameof(IsGoalDateNeeded));
            }
        }

        /// <summary>
        /// These date bounds are computed on each read, so DateTime.Now values move with the clock
        /// rather than staying fixed at page creation.
        /// </summary>
        public DateTime MinDate { get { return new DateTime(1900, 1, 1); } }
        public DateTime PlanGoalMinDate { get { return DateTime.Now.AddDays(15); } }
        public DateTime MaxDate { get { return DateTime.Now; } }
        public DateTime PlanGoalMaxDate { get { return DateTime.Now.AddDays(169); } }

        public List<KeyValuePair<CoachingPlanGoal, string>> CoachingPlanGoals
        {
            get { return coachingPlanGoals; }
            set
            {
                coachingPlanGoals = value;
                OnPropertyChanged(nameof(CoachingPlanGoals));
            }
        }

        /// <summary>
        /// The picker binds here, and the goal key is forwarded to PlanGoal so that its
        /// availability rules apply on every selection.
        /// </summary>
        public KeyValuePair<CoachingPlanGoal, string> SelectedPlanGoal
        {
            get { return selectedPlanGoal; }
            set
            {
                selectedPlanGoal = value;
                PlanGoal = value.Key;
                OnPropertyChanged(nameof(SelectedPlanGoal));
            }
        }
        public ObservableCollection<KeyValuePair<int, string>> AvailablityFrequencies
        {
            get { return availablityFrequencies; }
            set
            {
                availablityFrequencies = value;
                OnPropertyChanged(nameof(AvailablityFrequencies));
            }
        }
        /// <summary>
        /// The numeric key becomes Availability, which StartPlanCreationForm uses as the number of
        /// weekly sessions.
        /// </summary>
        public KeyValuePair<int, string> SelectedAvailability
        {
            get { return selectedAvailability; }
            set
            {
                selectedAvailability = value;
                Availability = value.Key;
                OnPropertyChanged(nameof(SelectedAvailability));
            }
        }
        /// <summary>
        /// Set only by HandleSubscription in this class. While it is true, StartPlanCreationForm
        /// leaves the requirement's goal and end date as the subscription set them.
        /// </summary>
        public bool IsOneShotSubscription
        {
            get { return isOneShotSubscription; }
            set
            {
                isOneShotSubscription = value;
                OnPropertyChanged(nameof(IsOneShotSubscription));
            }
        }
        #endregion
    }
}
