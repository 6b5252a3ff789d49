using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Lannetra.Tests
{
    /// <summary>The app's repositories against the backend stand-in on a loopback port.</summary>
    public class BackendTests
    {
        public BackendTests() => BackendStandIn.Route();

        static RegisterDTO NewAccount() => new RegisterDTO
        {
            Email = $"test-{Guid.NewGuid():N}@example.org", Password = "secret1", ConfirmPassword = "secret1", Device = "Android"
        };

        /// <summary>Registers and signs in a new account; the shared client then carries its Bearer token.</summary>
        static async Task<string> SignedInAccount()
        {
            var account = NewAccount();
            await new AuthRepository().RegisterAsync(account);
            await new AuthRepository().SignInAsync(account.Email, account.Password);
            return account.Email;
        }

        static ActivityDTO Run(DateTime start, int fitPoints) => new ActivityDTO
        {
            ActivityType = ActivityType.Running, FieldType = FieldType.Outdoor, StartTime = start, StopTime = start.AddMinutes(30),
            TotalDuration = TimeSpan.FromMinutes(30), TotalDistance = 5.1, SessionFitPoints = fitPoints,
            LocationPoints = new List<LocationPointDTO> { new LocationPointDTO { Latitude = 50.1, Longitude = 4.2, Time = start } },
            HeartRates = new List<HeartRateDTO>(),
            Laps = new List<LapDTO> { new LapDTO { StartTime = start, StopTime = start.AddMinutes(5), TotalDistance = 1 } },
        };

        [Fact]
        public async Task SignUpThenSignInReadsTheAccount()
        {
            var account = NewAccount();
            var auth = new AuthRepository();

            Assert.True(await auth.RegisterAsync(account));
            Assert.Null(await auth.GetUserInformations());
            Assert.Equal(string.Empty, await auth.SignInAsync(account.Email, "wrong-password"));
            Assert.NotEmpty(await auth.SignInAsync(account.Email, account.Password));

            var user = await auth.GetUserInformations();
            Assert.Equal(account.Email, user.Email);
            Assert.Empty(user.Subscriptions);
            Assert.Empty(user.FitnessStateFeedbacks);
        }

        [Fact]
        public async Task RegisterWithATakenEmailShowsTheModelStateMessage()
        {
            var account = NewAccount();
            await new AuthRepository().RegisterAsync(account);

            var error = await Assert.ThrowsAsync<Exception>(() => new AuthRepository().RegisterAsync(account));
            Assert.Contains(account.Email, error.Message);
        }

        [Fact]
        public async Task SentActivityIsListedSyncedAndDeleted()
        {
            await SignedInAccount();
            var repository = new ActivityRepository();
            var json = JsonConvert.SerializeObject(Run(DateTime.Today.AddHours(-30), 3200));

            var sent = await repository.SendActivity(json);
            Assert.Equal(3000, sent.SessionFitPoints);
            Assert.Equal(sent.Id, (await repository.SendActivity(json)).Id);
            Assert.Equal(new List<int> { sent.Id }, await repository.GetActivitiesIdsFromApi());

            var missing = Assert.Single(await repository.SyncActivities(new List<int>()));
            Assert.Single(missing.Laps);
            Assert.Empty(await repository.SyncActivities(new List<int> { sent.Id }));
            Assert.Equal(sent.Id, Assert.Single(await repository.SyncActivitiesFromDate(DateTime.Now)).Id);

            Assert.Empty(await repository.DeleteActivity(new List<int> { sent.Id }));
            Assert.Empty(await repository.GetActivitiesIdsFromApi());
        }

        [Fact]
        public async Task GeneratedPlanGivesTheCurrentSubCycle()
        {
            await SignedInAccount();
            var repository = new CoachingPlanRepository();

            Assert.True(await repository.GenerateCoachingPlan(new CoachingPlanRequirementsDTO
            {
                CoachingPlanType = CoachingPlanType.Running, CoachingPlanGoal = CoachingPlanGoal.RunningFiveTenKilometers,
                EndsOn = DateTime.Today.AddDays(28), UserAvailability = new[] { 0, 45, 60 },
                TestDistance = 1.2, TestMaximumHeartRate = 190, TestAverageHeartRate = 180,
            }));

            var subCycle = await repository.RetrieveCoachingPlan();
            Assert.Equal(12, subCycle.Trainings.Count);
            Assert.Equal(TimeSpan.FromMinutes(60), subCycle.Trainings.Single(t => t.TrainingWeekNumber == 1 && t.TrainingDayOfWeekNumber == 3).TrainingDuration);
            Assert.All(subCycle.Trainings.SelectMany(t => t.Exercises),
                e => Assert.Contains(subCycle.ExercisesProperties, p => p.ExerciseType == e.ExerciseType));
            Assert.Equal(12 * 0.65, subCycle.ExercisesProperties.Single(p => p.ExerciseType == ExerciseType.RunningEndurance1).Speed, 2);
            Assert.NotNull(await repository.RequestPerformancePredictions());

            Assert.True(await repository.DeleteCoachingPlan(subCycle.Id));
            Assert.Null(await repository.RetrieveCoachingPlan());
        }

        [Fact]
        public async Task CommunityRankingFollowsTheEarnedPoints()
        {
            await SignedInAccount();
            await new ActivityRepository().SendActivity(JsonConvert.SerializeObject(Run(DateTime.Now.AddHours(-2), 500)));
            var other = (await new AuthRepository().GetUserInformations()).Id;
            await SignedInAccount();
            await new ActivityRepository().SendActivity(JsonConvert.SerializeObject(Run(DateTime.Now.AddHours(-3), 900)));
            await new ActivityRepository().SendActivity(JsonConvert.SerializeObject(Run(DateTime.Now.AddHours(-4), 900)));
            var me = (await new AuthRepository().GetUserInformations()).Id;

            var ranking = await new RankingRepository().GetCommunityUsers();

            var mine = Assert.Single(ranking, u => u.IsCurrentUser == 1);
            var theirs = Assert.Single(ranking, u => u.Id == other);
            Assert.Equal(me, mine.Id);
            Assert.Equal(6000, mine.Fits);
            Assert.Equal(3000, theirs.Fits);
            Assert.True(int.Parse(mine.Position) < int.Parse(theirs.Position));
            Assert.True(ranking.IndexOf(mine) < ranking.IndexOf(theirs));
        }

        [Fact]
        public async Task PurchaseVerificationIsRefused()
        {
            await SignedInAccount();
            var repository = new SubscriptionRepository();

            Assert.Null(await repository.CheckSubscription(new SubscriptionVerificationDTO { Platform = PaymentPlatform.Google, EndsOn = DateTime.Today.AddYears(1) }));
            await Assert.ThrowsAsync<HttpRequestException>(() => repository.MakePurchase(new SubscriptionInAppDTO { ProductId = "lannetra_premium_yearly", PurchaseToken = "token" }));
            Assert.Empty((await new AuthRepository().GetUserInformations()).Subscriptions);
        }
    }
}
