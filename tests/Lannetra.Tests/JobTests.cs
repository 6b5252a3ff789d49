using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Modules.AtWork;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.Core.ViewModels.Modules.Club;
using Lannetra.Core.ViewModels.Modules.Partnership;
using Lannetra.Core.ViewModels.Modules.Ranking;
using Lannetra.Core.ViewModels.Modules.SSO;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;
using Lannetra.Core.ViewModels.Pages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Lannetra.Tests.Phone;
using CoreContext = Lannetra.Core.Helpers.Context;

namespace Lannetra.Tests
{
    /// <summary>The app's jobs, each entered through the view model its page binds, on a fresh install and the backend stand-in.</summary>
    [Collection("Forms")]
    public class JobTests
    {
        const string Password = "secret1";

        static string NewEmail() => $"job-{Guid.NewGuid():N}@example.org";

        /// <summary>A fresh install, its sign-in page shown.</summary>
        static SignInViewModel SignedOut()
        {
            StartTests.Start();
            return Shown<SignInViewModel>();
        }

        /// <summary>A new account made on the register page of a fresh install; home is shown.</summary>
        internal static string SignedInNewAccount()
        {
            SignedOut().NavToRegisterCmd.Execute(null);
            var email = NewEmail();
            var register = Shown<RegisterViewModel>();
            (register.EmailField, register.PasswordField, register.ConfirmPasswordField, register.HasAgreeToPolicies) = (email, Password, Password, true);
            register.RegisterCmd.Execute(null);
            Shown<HomePageViewModel>();
            Assert.Equal(email, CoreContext.Instance.CurrentUser.Email);
            return email;
        }

        /// <summary>The view model of the page shown, once it is <paramref name="ready"/>.</summary>
        internal static T Shown<T>(Func<T, bool> ready = null) where T : class
        {
            WaitFor(() => Screen.CurrentPage?.BindingContext is T shown && (ready == null || ready(shown)));
            return (T)Screen.CurrentPage.BindingContext;
        }

        /// <summary>The alert titled <paramref name="title"/> (default: error) that <paramref name="action"/> opens.</summary>
        static AlertArguments AlertAfter(Action action, string title = null)
        {
            var open = Screen.Dialogs.ToList();
            action();
            AlertArguments Opened() => Screen.Dialogs.ToList().OfType<AlertArguments>().LastOrDefault(a => a.Title == (title ?? Strings.error) && !open.Contains(a));
            WaitFor(() => Opened() != null);
            return Opened();
        }

        static CoachingPlanRequirementsDTO FiveTenKilometres() => new CoachingPlanRequirementsDTO
        {
            CoachingPlanType = CoachingPlanType.Running, CoachingPlanGoal = CoachingPlanGoal.RunningFiveTenKilometers,
            EndsOn = DateTime.Now.AddDays(169), UserAvailability = new[] { 0, 0, 0 },
        };

        /// <summary>A run recorded on the phone, sent as the app sends it; the points are the ones FitService gives.</summary>
        static Task<ActivityDTO> SendRun(DateTime start, int minutes) => new ActivityRepository().SendActivity(JsonConvert.SerializeObject(new ActivityDTO
        {
            ActivityType = ActivityType.Running, FieldType = FieldType.Outdoor, StartTime = start, StopTime = start.AddMinutes(minutes),
            TotalDuration = TimeSpan.FromMinutes(minutes), TotalDistance = minutes / 6.0, SessionFitPoints = minutes * 100,
            LocationPoints = new List<LocationPointDTO>(), HeartRates = new List<HeartRateDTO>(), Laps = new List<LapDTO>(),
        }));

        // --- Account ---

        [Fact]
        public async Task SignInByEmailRefusesAWrongPasswordThenOpensHome()
        {
            var email = NewEmail();
            var signIn = SignedOut();
            await new AuthRepository().RegisterAsync(new RegisterDTO { Email = email, Password = Password, ConfirmPassword = Password });

            (signIn.EmailField, signIn.PasswordField) = (email, "wrong-password");
            Assert.Contains("connexion", AlertAfter(() => signIn.SignInWithEmailCmd.Execute(null)).Message);

            WaitFor(() => !signIn.IsBusy);
            signIn.PasswordField = Password;
            signIn.SignInWithEmailCmd.Execute(null);
            Shown<HomePageViewModel>();
            Assert.Equal(email, CoreContext.Instance.CurrentUser.Email);
        }

        [Fact]
        public void RegisteringATakenEmailShowsTheServersMessage()
        {
            var email = SignedInNewAccount();
            var again = new RegisterViewModel { EmailField = email, PasswordField = Password, ConfirmPasswordField = Password, HasAgreeToPolicies = true };

            Assert.Contains(email, AlertAfter(() => again.RegisterCmd.Execute(null)).Message);
        }

        [Fact]
        public async Task TheEditedProfileIsSavedAndReadBack()
        {
            SignedInNewAccount();
            var profile = new ProfilePageViewModel { FirstName = "Ana", Pseudo = "ana-runs", Height = "170", Weight = "60" };

            profile.SaveProfileCmd.Execute(null);
            WaitFor(() => !profile.IsBusy);

            var reopened = new ProfilePageViewModel();
            Assert.Equal(("Ana", "170", "60"), (reopened.FirstName, reopened.Height, reopened.Weight));
            Assert.Equal("ana-runs", (await new AuthRepository().GetUserInformations()).PublicUsername);
        }

        // --- Plan and predictions ---

        [Fact]
        public async Task APlanMadeWithoutATestOpensOnItsWeeks()
        {
            SignedInNewAccount();
            var manual = new PlanCreationManualTestViewModel { Vma = "12", HeartRateMax = "190" };
            await manual.InitializeAsync(FiveTenKilometres());

            manual.GeneratePlanCmd.Execute(null);

            var plan = Shown<TrainingPlanViewModel>(p => p.WeekItems != null);
            // The page lays out the shown day's items in each of its lists last; the next test's app must not race it.
            var lists = PagesTests.Descendants(Screen.CurrentPage).OfType<Xamarin.Forms.StackLayout>().Where(l => l.IsSet(Xamarin.Forms.BindableLayout.ItemsSourceProperty)).ToList();
            WaitFor(() => plan.DailyTrainingsItemsToDisplay is List<TrainingItemDTO> items && lists.All(l => l.Children.Count == items.Count));
            Assert.Equal(4, plan.WeekItems.Count);
            Assert.All(plan.DailyTrainingsItemsToDisplay, item => Assert.DoesNotContain("web_enums", item.TrainingLabel));
            Assert.True(CoreContext.Instance.CurrentUser.HasCoachingPlan);
        }

        [Fact]
        public async Task HomeOpensThePredictionsOfThePlansTest()
        {
            SignedInNewAccount();
            var requirements = FiveTenKilometres();
            (requirements.TestDistance, requirements.TestMaximumHeartRate, requirements.TestAverageHeartRate) = (1.2, 190, 180);
            await new CoachingPlanRepository().GenerateCoachingPlan(requirements);

            Shown<HomePageViewModel>().NavigationToPredictionsCmd.Execute(null);

            var prediction = Shown<PredictionPageViewModel>(p => p.PerformancePrediction != null).PerformancePrediction;
            Assert.InRange(prediction.FiveKmExperiencedTime, TimeSpan.FromMinutes(10), prediction.TenKmExperiencedTime);
        }

        // --- Activities: history and rankings ---

        [Fact]
        public async Task RefreshingTheHistoryUploadsTheUnsyncedActivityAndDownloadsTheOthers()
        {
            SignedInNewAccount();
            var database = await LocalDatabaseTests.EmptyDatabase();
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(DateTime.Today.AddHours(7), 3, false), new LapDTO { TotalDistance = 1 });
            await SendRun(DateTime.Today.AddDays(-1), 30); // recorded on another phone

            var history = new HistoryPageViewModel();
            history.RefreshHistoryCmd.Execute(null);

            WaitFor(() => !history.IsRefreshing && history.ActivityDTOs?.Sum(month => month.Count) == 2);
            Assert.All(history.ActivityDTOs.SelectMany(month => month), a => Assert.True(a.IsSynced && a.Id > 0));
            Assert.Equal(2, (await new ActivityRepository().GetActivitiesIdsFromApi()).Count);
            Assert.Equal(0, await database.CountUnsyncActivities());
        }

        [Fact]
        public async Task RankingsPutTheUserWithMorePointsAhead()
        {
            SignedInNewAccount();
            await SendRun(DateTime.Today, 10);
            var theirs = (await new AuthRepository().GetUserInformations()).TotalFitPoints;
            SignedInNewAccount();
            await SendRun(DateTime.Today, 30);

            var ranking = new MainRankingViewModel();
            WaitFor(() => ranking.Ranking != null);

            foreach (var monthOnly in new[] { false, true })
            {
                ranking.IsCurrentMonthChecked = monthOnly;
                var mine = ranking.CurrentRanking;
                Assert.True(mine.Fits > theirs && theirs > 0);
                Assert.Contains(ranking.Ranking, other => other.Fits == theirs && other.Position > mine.Position);
            }
        }

        [Fact]
        public void ARankingShownEndsItsLoading()
        {
            SignedInNewAccount();
            var ranking = new MainRankingViewModel();
            // The page shows the spinner instead of the list's empty text while IsLoading holds.
            WaitFor(() => ranking.Ranking != null && !ranking.IsLoading);
        }

        // --- Company, partner offers, subscription: refused ---

        [Fact]
        public void ARefusedCompanyCodeLeavesTheUserOnTheCodePage()
        {
            SignedInNewAccount();
            new SettingsPageViewModel().LannetraAtWorkCmd.Execute(null);
            var work = Shown<WorkPageViewModel>();

            work.WorkToken = "ACME-2026";
            work.JoinWorkGroupCmd.Execute(null);

            WaitFor(() => !work.IsBusy);
            Assert.Same(work, Screen.CurrentPage.BindingContext);
            Assert.Null(CoreContext.Instance.CurrentUser.Business);
        }

        [Fact]
        public void ARefusedPartnerTrialShowsTheReason()
        {
            SignedInNewAccount();
            var offers = new PartnershipViewModel();
            WaitFor(() => offers.Partnerships?.Count > 0);

            offers.OpenPartnershipCmd.Execute(offers.Partnerships[0]);
            WaitFor(() => Screen.Dialogs.LastOrDefault() is PromptArguments);
            Screen.Answer(Strings.okText, offers.Partnerships[0].PublicCode);
            var offer = Shown<PartnershipDetailViewModel>(d => d.PartnershipRequest != null);

            Assert.Equal(Strings.error_no_access_feature, AlertAfter(() => offer.AcceptOfferCmd.Execute(null)).Message);
        }

        [Fact]
        public async Task ARefusedPurchaseLeavesTheSubscriptionUnpaid()
        {
            SignedInNewAccount();
            var subscription = new SubscriptionPageViewModel();
            WaitFor(() => !subscription.IsBusy);

            Assert.Equal(Strings.errorHasOccured, AlertAfter(() => subscription.SubscribeCmd.Execute(null)).Message);

            WaitFor(() => !subscription.IsBusy);
            Assert.Equal(SubStatus.None, subscription.SubscriptionStatus);
            Assert.Empty((await new AuthRepository().GetUserInformations()).Subscriptions);
        }

        // --- Club and senior-fitness forms ---

        [Fact]
        public async Task AClubMembersFitnessFormIsSent()
        {
            SignedInNewAccount();
            CoreContext.Instance.CurrentUser.Business = new BusinessDTO { Type = BusinessType.SportsFootball };
            Shown<HomePageViewModel>().NavigationToClubCmd.Execute(null);
            Shown<IntroClubViewModel>().StartClubFormCmd.Execute(null);
            var fitness = Shown<FitnessClubViewModel>();

            fitness.SleepQualityValue = 4;
            fitness.SaveFitnessCmd.Execute(null);

            WaitFor(() => CoreContext.Instance.CurrentUser.FitnessStateFeedbacks?.Count > 0);
            Assert.Equal(4, Assert.Single((await new AuthRepository().GetUserInformations()).FitnessStateFeedbacks).SleepQuality);
        }

        [Fact]
        public async Task TheSeniorFitnessTestIsKeptThenSent()
        {
            SignedInNewAccount();
            CoreContext.Instance.CurrentUser.Business = new BusinessDTO { Type = BusinessType.SSO };
            Shown<HomePageViewModel>().NavigationToSSOCmd.Execute(null);
            var intro = Shown<IntroSSOViewModel>(i => !i.IsBusy);
            intro.StartFormCmd.Execute(null);

            var health = Shown<HealthSSOViewModel>();
            (health.Weight, health.Height, health.Waist) = ("70", "170", "80");
            ((MainSSOViewModel)Screen.CurrentPage.Parent.BindingContext).ValidateSSOCmd.Execute(null);
            Shown<IntroSSOViewModel>();

            await SSOService.Instance.RetrieveSSO(DateTime.Today);
            Assert.True(SSOService.Instance.IsHealthTabValid);
            Assert.Equal(Strings.physical_condition_test_saved, AlertAfter(() => intro.SendSSOCmd.Execute(null), Strings.success).Message);
        }
    }
}
