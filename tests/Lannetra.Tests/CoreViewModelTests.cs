/*
 * Opens Core view models over the local database and the simulated phone and checks what they
 * store, show and say: the history grouping, reordered session cards, the recap of a first test
 * stopped early, and the stop of an indoor free session. The view models write from background
 * tasks, so results are read through Eventually or waited for before they are checked.
 */
using Acr.UserDialogs;
using Android.Speech.Tts;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.Navigation;
using Lannetra.Core.Services.SessionActivity;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.ViewModels.Modules.FreeSession;
using Lannetra.Core.ViewModels.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Lannetra.Tests.JobTests;
using static Lannetra.Tests.Phone;
using LocalFileStorage = Lannetra.Core.Services.LocalFileStorage.LocalFileStorage;

namespace Lannetra.Tests
{
    /// <summary>Core view models over the local database.</summary>
    [Collection("Forms")]
    public class CoreViewModelTests
    {
        /// <summary>Reads until the condition holds; the view models write from background tasks.</summary>
        static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            // Reads at most 200 times 25 ms, about 5 seconds; the last read is returned even if
            // the condition never held, so the assertion reports the real value.
            for (var i = 0; i < 200 && !done(await read()); i++)
                await Task.Delay(25);
            return await read();
        }

        [Fact]
        public async Task HistoryIsGroupedByMonthNewestFirst()
        {
            var database = await LocalDatabaseTests.EmptyDatabase();
            // 9 a.m. on the first of the month, so one day back falls in the previous month and
            // two hours later stays in this one.
            var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 9, 0, 0);
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(monthStart.AddDays(-1), 7, true, 1));
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(monthStart, 5, true, 2));
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(monthStart.AddHours(2), 3, false));

            var viewModel = new HistoryPageViewModel();
            var groups = await Eventually(() => Task.FromResult(viewModel.ActivityDTOs), x => x != null);

            Assert.Equal(new[] { monthStart.ToString("MMMM yyyy"), monthStart.AddDays(-1).ToString("MMMM yyyy") }, groups.Select(x => x.Name));
            // Newest first within the month too: 3 km at 11 a.m., then 5 km at 9 a.m.; the month's
            // distance is 3 + 5 = 8.
            Assert.Equal(new[] { 3.0, 5.0 }, groups[0].Select(x => x.TotalDistance));
            Assert.Equal(8, viewModel.CurrentMonthDistance);
        }

        [Fact]
        public async Task ReorderedSessionCardsAreStoredInTheirNewOrder()
        {
            var keys = new[] { "duration", "distance", "bpm_current" };
            var cards = new ObservableListCollection<ActivityParams>(keys.Select((x, i) => new ActivityParams { Key = x, Order = i }));
            var viewModel = new FreeSessionOrderableParamsViewModel();
            await viewModel.InitializeAsync(cards);

            // Both moves act on the one collection the view model keeps: (0, 2) gives distance,
            // bpm_current, duration, then (0, 1) gives bpm_current, distance, duration.
            cards.ChangeOrdinal(0, 2);
            viewModel.FreeSessionParams.ChangeOrdinal(0, 1);

            var database = await LocalDatabase.Instance;
            // Only these keys are compared, as earlier tests may have stored other cards.
            var stored = await Eventually(async () => (await database.RetrieveActivityParamsOrder()).Where(x => keys.Contains(x.Key)).Select(x => x.Key).ToList(),
                x => x.FirstOrDefault() == "bpm_current");
            Assert.Equal(new[] { "bpm_current", "distance", "duration" }, stored);
        }

        // --- The recap of a test stopped on the activity page ---

        /// <summary>The recap of a 20-minute first test stopped after <paramref name="laps"/> laps of 1.3 km, opened as the activity page opens it.</summary>
        static async Task<ActivityRecapViewModel> StoppedTestRecap(int laps, bool isPlanGenerated = false)
        {
            // 3 km in 20 minutes at 9 km/h, with laps of 1.3 km and no fixes or heart rates.
            var activity = new ActivityDTO
            {
                ActivityType = ActivityType.RunningTrainingFirstTest, FieldType = FieldType.Outdoor, StartTime = DateTime.Now.AddMinutes(-20), StopTime = DateTime.Now,
                TotalDuration = TimeSpan.FromMinutes(20), TotalDistance = 3, AverageSpeed = 9,
                Laps = Enumerable.Range(0, laps).Select(_ => new LapDTO { TotalDistance = 1.3 }).ToList(),
                LocationPoints = new List<LocationPointDTO>(), HeartRates = new List<HeartRateDTO>(),
            };
            await ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<ActivityRecapViewModel>(new ActivityRecapViewModelParams
            {
                ActivityService = new ActivityService { Activity = activity },
                IsFirstTest = true,
                IsPlanGenerated = isPlanGenerated,
            });
            return Shown<ActivityRecapViewModel>();
        }

        [Fact]
        public async Task AFirstTestStoppedBeforeItsLastLapKeepsThePlanOnThePhone()
        {
            SignedInNewAccount();
            var requirements = FiveTenKilometres();
            (requirements.TestDistance, requirements.TestMaximumHeartRate, requirements.TestAverageHeartRate) = (1.2, 190, 180);
            // The test measured 1.2 km at 190 and 180 bpm, and the plan is generated from it
            // before the recap opens.
            await new CoachingPlanRepository().GenerateCoachingPlan(requirements);

            await StoppedTestRecap(3, true);

            WaitFor(() => LocalFileStorage.Instance.LoadCoachingPlan() != null);
        }

        [Fact]
        public async Task AFirstTestsRecapSpeaksTheVmaItMeasured()
        {
            SignedInNewAccount();
            TextToSpeech.CharactersPerSecond = 1000;
            // Texts said in earlier tests are skipped by position.
            var before = TextToSpeech.Said.Count;

            await StoppedTestRecap(21, true);

            // The recap says the measured VMA, 13, after the end-of-test text.
            WaitFor(() => TextToSpeech.Said.Skip(before).Contains($"{Strings.stress_speak_endTestPartOne} 13"));
        }

        [Fact]
        public async Task APlanTheServerDoesNotGenerateIsOfferedAgainAndTheUserKeepsNone()
        {
            SignedInNewAccount();
            // Stopped early: the test measured nothing to generate a plan from.
            var recap = await StoppedTestRecap(3);
            recap.ValidateRecapCmd.Execute(null);
            // Validating a test that measured nothing offers to generate the plan later.
            WaitFor(() => Screen.Dialogs.LastOrDefault() is AlertArguments alert && alert.Message == Strings.stress_generateLaterProposal);

            // Choosing to build now brings the same proposal back under the caution title.
            Assert.Equal(Strings.stress_generateLaterProposal, AlertAfter(() => Screen.Answer(Strings.subscription_buildNow), Strings.caution).Message);

            // No loading dialog is left open, and the user still has no plan.
            Assert.Null(UserDialogs.Loading);
            Assert.False(Context.Instance.CurrentUser.HasCoachingPlan);
            // Choosing later goes home.
            Screen.Answer(Strings.subscription_later);
            Shown<HomePageViewModel>();
        }

        [Fact]
        public async Task LaterChosenAtOnceKeepsTheStoredFirstTestRequirements()
        {
            SignedInNewAccount();
            LocalFileStorage.Instance.SaveFirstStressTest(FiveTenKilometres()); // kept by an earlier "later"
            var recap = await StoppedTestRecap(3);

            recap.ValidateRecapCmd.Execute(null);
            Assert.True(Screen.Answer(Strings.subscription_later));

            Shown<HomePageViewModel>();
            // The requirements stored earlier are still there after choosing later.
            Assert.NotNull(LocalFileStorage.Instance.LoadFirstStressTest());
        }

        // --- Free session ---

        [Fact]
        public async Task AnIndoorFreeSessionStoppedOpensItsForm()
        {
            SignedInNewAccount();
            Context.Instance.IsOutside = false;
            // The phone's one session service; earlier tests' sessions left their fixes in it.
            DependencyService.Get<ISessionActivityServiceHandler>(DependencyFetchTarget.GlobalInstance).SessionLocationPoints.Clear();
            await ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<FreeSessionViewModel>(new SessionActivityType { Type = ActivitySessionTypeEnum.INDOOR, ActivityType = ActivityType.Running });

            // Stopping goes straight to the indoor form.
            Shown<FreeSessionViewModel>().StopFreeSessionCmd.Execute(null);

            Shown<FreeSessionIndoorFormViewModel>();
        }
    }
}
