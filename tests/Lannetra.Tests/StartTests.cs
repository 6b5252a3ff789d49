/*
 * Launches the splash activity as Android would and follows it through sign-in and the Droid
 * services. Start points LANNETRA_DATA_DIR at a fresh temporary directory, so there is no saved
 * token. It then routes the backend calls and launches. The sign-in tests run a SignInViewModel
 * command and wait until the screen shows a page bound to HomePageViewModel. The step counter test
 * checks that a refused Google prompt yields null and a granted one yields yesterday's count. The
 * EXIF theory traces rotateBitmap on a 3×2 pixel grid.
 */
using Android.App;
using Android.Gms.Fitness;
using Android.Graphics;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.Core.ViewModels.Pages;
using Lannetra.Droid;
using Lannetra.Droid.Helpers;
using Lannetra.UI.Views.Modules.Auth;
using Plugin.FacebookClient;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Lannetra.Tests.Phone;
using CoreContext = Lannetra.Core.Helpers.Context;

namespace Lannetra.Tests
{
    /// <summary>The start (SplashScreenActivity as Android runs it) and the Droid services it hands the activity to.</summary>
    [Collection("Forms")]
    public class StartTests
    {
        /// <summary>A fresh install (no saved token) started as Android does, its backend calls on the stand-in.</summary>
        internal static SplashScreenActivity Start()
        {
            // A new uniquely named directory per call, so no token or data carries over between
            // tests.
            Environment.SetEnvironmentVariable("LANNETRA_DATA_DIR", Directory.CreateTempSubdirectory("lannetra-start").FullName);
            BackendStandIn.Route();
            return Launch();
        }

        [Fact]
        public void WithoutASavedTokenTheAppStartsOnTheSignInPage()
        {
            Start();

            WaitFor(() => Screen.CurrentPage is SignInView);
            Assert.IsType<SignInViewModel>(Screen.CurrentPage.BindingContext);
        }

        [Fact]
        public void GoogleSignInRegistersTheAccountAndOpensHome()
        {
            var activity = Start();
            // A new GUID each run keeps the email unique, so the account signed in is not one from
            // an earlier run.
            var email = $"google-{Guid.NewGuid():N}@example.org";

            new SignInViewModel().SignInWithGoogleCmd.Execute(null);
            AnswerGoogle(activity, email);

            WaitFor(() => Screen.CurrentPage?.BindingContext is HomePageViewModel);
            Assert.Equal(email, CoreContext.Instance.CurrentUser.Email);
        }

        [Fact]
        public void FacebookSignInRegistersTheAccountAndLoadsItsProfile()
        {
            Start();
            var email = $"facebook-{Guid.NewGuid():N}@example.org";
            // Set before the command runs, so the Facebook sign-in receives this account and its
            // email.
            FacebookClientManager.Account = new FacebookAccount { Id = email, Email = email, Token = "facebook-token." + Guid.NewGuid().ToString("N") };

            new SignInViewModel().SignInWithFacebookCmd.Execute(null);

            WaitFor(() => Screen.CurrentPage?.BindingContext is HomePageViewModel);
            Assert.Equal(email, CoreContext.Instance.CurrentUser?.Email);
        }

        [Fact]
        public void YesterdaysStepsAreReadOnlyOnceTheUserGrantsGoogleFitAccess()
        {
            var activity = Start();
            var service = DependencyService.Get<IStepCounterService>();
            // Today's 99 is also recorded; expecting 4321 shows that only yesterday's count is
            // reported.
            HistoryClient.StepsByDay[DateTime.Today.AddDays(-1)] = 4321;
            HistoryClient.StepsByDay[DateTime.Today] = 99;
            // Starts at -1, a value the callback never sends, so waiting for null proves the
            // callback ran.
            int? steps = -1;
            var callback = new Command<int?>(s => steps = s);

            service.AuthenticateUser(callback);
            // A null email answers the prompt without an account, and the callback receives null.
            AnswerGoogle(activity, null);
            WaitFor(() => steps == null);

            // A second attempt on the same service and callback; this time an account is given, so
            // yesterday's 4321 arrives.
            service.AuthenticateUser(callback);
            AnswerGoogle(activity, "walker@example.org");
            WaitFor(() => steps == 4321);
            Assert.True(service.HasAutorizations);
        }

        /// <summary>A 3×2 photo (pixels 1..6 row by row) is shown upright as its EXIF orientation tag says: already upright, a flip, a turn, a flip and a turn.</summary>
        [Theory]
        [InlineData(1, 3, "1 2 3 4 5 6")]
        [InlineData(2, 3, "3 2 1 6 5 4")]
        [InlineData(6, 2, "4 1 5 2 6 3")]
        [InlineData(7, 2, "6 3 5 2 4 1")]
        public void ExifOrientationTurnsThePhotoUpright(int orientation, int width, string pixels)
        {
            // Three wide, two high, row by row: 1 2 3 over 4 5 6.
            var photo = new Bitmap(3, 2, new[] { 1, 2, 3, 4, 5, 6 });

            var upright = ExifUtil.rotateBitmap(photo, orientation);

            // Turns swap width and height. For orientation 6, the columns read bottom-up become
            // rows: 4 1, 5 2, 6 3, giving width 2.
            Assert.Equal(width, upright.Width);
            Assert.Equal(pixels, string.Join(" ", upright.Pixels));
        }
    }
}
