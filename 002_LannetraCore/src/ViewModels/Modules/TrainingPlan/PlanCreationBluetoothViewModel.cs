/*
 * Drives the step of training-plan creation where the user connects a Bluetooth device and then
 * runs a fitness test or reuses an earlier one. InitializeAsync stores the plan requirements
 * passed in by navigation, and every later step reads or fills that same object. Starting the test
 * first looks up the last stored test activity. If it has enough laps, the user may reuse it: its
 * distance and heart rates are copied into the requirements, a plan is generated on the server,
 * and the plan is fetched, saved locally and shown. Otherwise an outdoor test activity is started
 * with a fixed list of training items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.ViewModels.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.TrainingPlan
{
	public class PlanCreationBluetoothViewModel : BaseViewModel
	{
		#region Variables

		/// <summary>
		/// Plan requirements received in InitializeAsync; OfferOldTestGeneration fills in the test
		/// results and GeneratePlan sends the object to the server.
		/// </summary>
		CoachingPlanRequirementsDTO requirements;
		readonly CoachingPlanRepository coachingPlanRepository;
		bool isSearching;
		bool hasSearched;

		#endregion

		public PlanCreationBluetoothViewModel()
		{
			coachingPlanRepository = new CoachingPlanRepository();
			// When a device is already connected, the search step counts as done from the start.
			HasSearched = BluetoothService.Instance.HasDeviceConnected;
		}

		public override Task InitializeAsync(object navigationData)
		{
			// The cast throws if the navigation data is another type; null is accepted and leaves
			// requirements null.
			requirements = (CoachingPlanRequirementsDTO)navigationData;
			return base.InitializeAsync(navigationData);
		}

		#region ICommands

		ICommand _connectCmd;
		public ICommand ConnectCmd
		{
			get
			{
				// Built lazily on first read, so the same Command instance is returned each time.
				return _connectCmd ?? (_connectCmd = new Command(() => { PerformConnect(); }));
			}
		}

		ICommand _startTestCmd;
		public ICommand StartTestCmd
		{
			get
			{
				// The can-execute check runs again only when ChangeCanExecute is called, as
				// UpdateCommandCanExecute does.
				return _startTestCmd ?? (_startTestCmd = new Command(() => { PerformStartTest(); },
									   () => { return !IsBusy && !IsSearching; }));
			}
		}
		#endregion

		#region ICommand implements

		async Task PerformConnect()
		{
			// With a device already connected there is nothing to do, and HasSearched keeps its
			// value.
			if (BluetoothService.Instance.HasDeviceConnected)
			{
				return;
			}
			await NavigationService.NavigateToAsync<BluetoothPageViewModel>();
			// Set once the navigation call completes, whether or not the user actually connected a
			// device on that page.
			HasSearched = true;
		}

		async Task PerformStartTest()
		{
			// LocalDatabase.Instance is awaited first to get the database, then the query for the
			// last test activity is awaited.
			var lastTestActivity = await (await LocalDatabase.Instance).GetLastTestActivity();
			if (lastTestActivity != null)
			{
				// The two test types need different lap counts before their result can be reused:
				// 20 for the first test and 5 for the repeat test. OfferOldTestGeneration indexes
				// into these laps.
				if ((lastTestActivity.ActivityType == ActivityType.RunningTrainingFirstTest && lastTestActivity.Laps != null && lastTestActivity.Laps.Count() >= 20)
					|| (lastTestActivity.ActivityType == ActivityType.RunningTrainingTest && lastTestActivity.Laps != null && lastTestActivity.Laps.Count() >= 5))
				{
					OfferOldTestGeneration(lastTestActivity);
					return;
				}
			}
			// Reached when there is no earlier test or it has too few laps; a fresh test is
			// started.
			GoToTestPresentation();
		}

		private async void GoToTestPresentation()
		{
			// The test runs outdoors, so location permission is required; on denial a GPS alert is
			// shown, IsBusy is reset, and no navigation happens.
			var permissionStatus = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();
			if (permissionStatus != PermissionStatus.Granted)
			{
				UserDialogs.Instance.Alert(string.Format(Strings.missing_permission, "GPS"), Strings.error, Strings.okText);
				IsBusy = false;
				return;
			}
			Context.Instance.UserCurrentLocation = await Geolocation.GetLastKnownLocationAsync();

			// The activity is always a RunningTrainingFirstTest outdoors. The walking item list is
			// chosen only when requirements exist and their goal is Walking.
			await NavigationService.NavigateToAsync<ActivityViewModel>(new ActivityViewModelParams()
			{
				ActivityType = ActivityType.RunningTrainingFirstTest,
				IsOutside = true,
				Requirements = requirements,
				TrainingItems = new ObservableCollection<TrainingItemDTO>(requirements != null && requirements.CoachingPlanGoal == CoachingPlanGoal.Walking ? BuildWalkingStressTestItems() : BuildStressTestItems())
			});
		}

		private async Task OfferOldTestGeneration(ActivityDTO lastTest)
		{
			// The prompt shows the earlier test's start time in the "f" format, a long date with a
			// short time.
			var doOldTestGeneration = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
			{
				Title = Strings.information,
				Message = $"{Strings.planCreator_wantsGenerateFromOldTest} {lastTest.StartTime:f} ?",
				OkText = Strings.planCreator_wantToUseTest,
				CancelText = Strings.planCreator_dontWantToUseTest,
			});
			if (!doOldTestGeneration)
			{
				// If the user declines, a new test starts just as if no earlier test existed.
				GoToTestPresentation();
				return;
			}
			// Is running test
			if (lastTest.ActivityType == ActivityType.RunningTrainingTest)
			{
				// Lap index 4, the fifth lap, is in range because PerformStartTest requires at
				// least 5 laps for this test type.
				requirements.TestDistance = lastTest.Laps[4].TotalDistance;
				requirements.CoachingPlanLevel = CoachingPlanLevel.Experienced;
				// Unlike the other branch, any recorded heart rate is enough here; the lap values
				// are not checked against a minimum.
				if (lastTest.HeartRates != null && lastTest.HeartRates.Any())
				{
					requirements.TestMaximumHeartRate = lastTest.Laps[4].MaxHeartRate;
					requirements.TestAverageHeartRate = lastTest.Laps[4].AverageHeartRate;
				}
				else
				{
					// Fallback maximum heart rate: 220 when Gender casts to 0, otherwise 226,
					// minus the difference in calendar years. For example, Gender 0 and a year
					// difference of 35 give 185, and the average below becomes 175. Month and day
					// are ignored.
					requirements.TestMaximumHeartRate = ((int)Context.Instance.CurrentUser.Gender == 0 ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
					requirements.TestAverageHeartRate = requirements.TestMaximumHeartRate - 10;
				}
			}
			// Is cooper test
			else
			{
				requirements.CoachingPlanLevel = CoachingPlanLevel.Experienced;
				// Lap index 19, the six-minute run, exists: PerformStartTest asks 20 laps of a
				// RunningTrainingFirstTest.
				requirements.TestDistance = lastTest.Laps[19].TotalDistance;
				// Lap heart rates are used only if samples exist and both the average and the
				// maximum exceed 100; otherwise the age estimate applies.
				if (lastTest.HeartRates != null && lastTest.HeartRates.Any() && lastTest.Laps[19].AverageHeartRate > 100 && lastTest.Laps[19].MaxHeartRate > 100)
				{
					requirements.TestMaximumHeartRate = lastTest.Laps[19].MaxHeartRate;
					requirements.TestAverageHeartRate = lastTest.Laps[19].AverageHeartRate;
				}
				else
				{
					requirements.TestMaximumHeartRate = ((int)Context.Instance.CurrentUser.Gender == 0 ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
					requirements.TestAverageHeartRate = requirements.TestMaximumHeartRate - 10;
				}
			}
			// Runs only after the user accepts, with requirements now holding the test distance,
			// level and heart rates.
			GeneratePlan();
		}

		async Task GeneratePlan()
		{
			// The finally block hides the loading dialog on every path, including after
			// exceptions.
			UserDialogs.Instance.ShowLoading(Strings.oneMoment);
			try
			{
				// The user is updated on the server before plan generation, and the returned user
				// replaces the local one; a failed update returns null and the local one is kept.
				Context.Instance.CurrentUser = await new AuthRepository().UpdateUser(Context.Instance.CurrentUser) ?? Context.Instance.CurrentUser;
				// Cleared because the requirements now carry test results for the generation.
				requirements.NoTestGeneration = false;
				bool res = await coachingPlanRepository.GenerateCoachingPlan(requirements);
				// The flag mirrors the generation result and is saved to the local profile whether
				// the call succeeded or failed.
				Context.Instance.CurrentUser.HasCoachingPlan = res;
				LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
				if (res)
				{
					await LoadPlan();
				}
				else
				{
					// A false result from the repository is reported to the user as a connectivity
					// problem.
					UserDialogs.Instance.Alert(new AlertConfig { Title = Strings.error, Message = Strings.planCreator_needConnectivity, OkText = Strings.okText });
				}
			}
			catch (Exception)
			{
				// Any exception from the update, generation or loading steps ends here with a
				// generic error; the loading dialog is still hidden by finally.
				UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}

		private async Task LoadPlan()
		{
			// Without internet the generated plan cannot be fetched, so the user goes back to the
			// root page instead.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				NavigationService.ReturnToRootAsync();
				return;
			}
			// The pattern match sends a null result, or one that is not a SubCycleDTO, to the else
			// branch.
			if (await coachingPlanRepository.RetrieveCoachingPlan() is SubCycleDTO plan)
			{
				// The plan is shown only after it has been saved locally; if saving fails, the
				// user returns to the root page.
				var savedSuccess = LocalFileStorage.Instance.SaveCoachingPlan(plan);
				if (!savedSuccess)
				{
					NavigationService.ReturnToRootAsync();
					return;
				}
				await NavigationService.NavigateToAsync<TrainingPlanViewModel>(plan);
				// Called after the plan page is pushed, so the back stack no longer leads into the
				// creation pages.
				await NavigationService.RemoveBackStackAsync(true);
			}
			else
			{
				NavigationService.ReturnToRootAsync();
			}
		}

		#endregion

		/// <summary>
		/// Returns 21 items in a fixed order: a 10-minute warmup aimed at 65% of the estimated
		/// maximum heart rate, three 10-second knee drills, three heel drills and three sprints
		/// each followed by a 20-second rest (none after the last sprint), a 3-minute long rest,
		/// the 6-minute full-speed run at index 19, and a 10-minute regeneration.
		/// </summary>
		public List<TrainingItemDTO> BuildStressTestItems()
		{
			// Calcul BPM à cibler pour le réchauffement
			var maxHeartRate = ((int)Context.Instance.CurrentUser.Gender == 0 ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
			// With an estimated maximum of 185, the warmup target is 185 × 0.65 = 120.25.
			var reachingHeartRate = maxHeartRate * 0.65;
			var bestStressTestItems = new List<TrainingItemDTO>();
			// Preparation of muscles
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stress_heatingTenMinuts, TimeSpan.FromMinutes(10), 0, reachingHeartRate, ExerciseType.Warmup, 0, false, false, false, false, false));
			// Stress test items
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_knees, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_knees, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_knees, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_heels, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_heels, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_heels, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_sprint, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_sprint, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stressTest_sprint, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.rest, TimeSpan.FromMinutes(3), 0, 0, ExerciseType.LongRest, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.stress_sixMinutTest, TimeSpan.FromMinutes(6), 0, 0, ExerciseType.FullSpeed, 0, false, false, false, false, false));
			bestStressTestItems.Add(new TrainingItemDTO(Strings.detailTraining_regeneration, TimeSpan.FromMinutes(10), 0, 0, ExerciseType.RunningRegeneration, 0, false, false, false, false, false));
			return bestStressTestItems;
		}

		/// <summary>
		/// Builds the same 21-item sequence as BuildStressTestItems with a collection initializer,
		/// and uses the same 65% warmup heart-rate target.
		/// </summary>
		public List<TrainingItemDTO> BuildWalkingStressTestItems()
		{
			// Calcul BPM à cibler pour le réchauffement
			var maxHeartRate = ((int)Context.Instance.CurrentUser.Gender == 0 ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
			var reachingHeartRate = maxHeartRate * 0.65;
			var bestStressTestItems = new List<TrainingItemDTO>()
			{
					// Preparation of muscles
					new TrainingItemDTO(Strings.stress_heatingTenMinuts, TimeSpan.FromMinutes(10), 0, reachingHeartRate, ExerciseType.Warmup, 0, false, false, false, false, false),
					// Stress test items
					new TrainingItemDTO(Strings.stressTest_knees, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_knees, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_knees, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.KneeUps, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_heels, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_heels, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_heels, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Buttkick, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_sprint, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_sprint, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromSeconds(20), 0, 0, ExerciseType.Resting, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stressTest_sprint, TimeSpan.FromSeconds(10), 0, 0, ExerciseType.Sprint, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.rest, TimeSpan.FromMinutes(3), 0, 0, ExerciseType.LongRest, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.stress_sixMinutTest, TimeSpan.FromMinutes(6), 0, 0, ExerciseType.FullSpeed, 0, false, false, false, false, false),
					new TrainingItemDTO(Strings.detailTraining_regeneration, TimeSpan.FromMinutes(10), 0, 0, ExerciseType.RunningRegeneration, 0, false, false, false, false, false)
			};
			return bestStressTestItems;
		}

		/// <summary>
		/// Sets both flags to one value and re-evaluates StartTestCmd, so the button disables while
		/// busy and enables again when the value is false.
		/// </summary>
		void UpdateCommandCanExecute(bool isBusy)
		{
			IsBusy = isBusy;
			IsSearching = isBusy;
			((Command)StartTestCmd).ChangeCanExecute();
		}

		#region Public accessors

		/// <summary>
		/// Each set raises the change notification, even when the value does not change.
		/// </summary>
		public bool IsSearching
		{
			get => isSearching;
			set
			{
				isSearching = value;
				OnPropertyChanged(nameof(IsSearching));
			}
		}

		/// <summary>
		/// Bound state that is true after the Bluetooth page was opened or when a device was
		/// already connected at construction.
		/// </summary>
		public bool HasSearched
		{
			get => hasSearched;
			set
			{
				hasSearched = value;
				OnPropertyChanged(nameof(HasSearched));
			}
		}
		#endregion
	}
}
