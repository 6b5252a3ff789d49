using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.UI;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;
using static Lannetra.Tests.Phone;

namespace Lannetra.Tests
{
    [Collection("Forms")]
    public class ActivityHelperTests
    {
        [Fact]
        public void PaceIsMinutesPerKilometreAndZeroBelowTenMetres()
        {
            // Pace is duration over distance, so 30 minutes over 6 km gives 5 minutes; 0.009 km,
            // that is 9 m, gives zero.
            Assert.Equal(TimeSpan.FromMinutes(5), ActivityHelper.CalculatePaceLap(6, TimeSpan.FromMinutes(30)));
            Assert.Equal(TimeSpan.Zero, ActivityHelper.CalculatePaceLap(0.009, TimeSpan.FromMinutes(30)));
        }

        [Fact]
        public void DistanceOfOneDegreeOfLatitudeInKilometresAndMiles()
        {
            // One degree of latitude along the same meridian is compared to two decimals, and the
            // same point twice gives exactly zero.
            Assert.Equal(111.19, ActivityHelper.Distance(50, 4, 51, 4, DistanceUnits.Kilometers), 2);
            Assert.Equal(69.09, ActivityHelper.Distance(50, 4, 51, 4, DistanceUnits.Miles), 2);
            Assert.Equal(0, ActivityHelper.Distance(50.5, 4.5, 50.5, 4.5, DistanceUnits.Kilometers));
        }

        /// <summary>A session the server did not take is stored, then sent again later: both copies are the user's.</summary>
        [Fact]
        public async Task AStoredSessionKeepsItsUserForTheLaterUpload()
        {
            var database = await LocalDatabaseTests.EmptyDatabase();
            BackendStandIn.Route();
            Xamarin.Forms.Application.Current = new App();
            Context.Instance.CurrentUser = new UserDTO { Id = "user-7", Weight = 70 };
            Preferences.Set("HasCountdown", false);
            var session = new ActivityService { ActivityViewModelParams = new ActivityViewModelParams { IsOutside = true, IsFreeSession = true } };
            await session.GenerateActivityParams(true);

            await session.StartActivity();
            // Waits for the clock to run so the stopped session has a duration.
            WaitFor(() => session.ActivityDuration > TimeSpan.Zero);
            await session.StopActivity();
            // Waiting on Fits lets the background save finish before the database is read.
            WaitFor(() => session.Fits != string.Empty);

            Assert.Equal("user-7", session.Activity.UserId);
            Assert.Equal("user-7", Assert.Single(await database.GetNotSyncActivities()).UserId);
        }
    }
}
