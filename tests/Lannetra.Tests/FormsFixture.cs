using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Lannetra.Droid;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// Forms state is global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannetra.Tests
{
    /// <summary>Starts Forms once, headless, as the app's activity does on Android, on a French phone as the Device program's.</summary>
    public class FormsFixture
    {
        public FormsFixture()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
            var context = new Android.App.Application();
            Android.App.Application.Context = context;
            Forms.Init(context, null);
        }
    }

    [CollectionDefinition("Forms")]
    public class FormsCollection : ICollectionFixture<FormsFixture>
    {
    }

    /// <summary>What the tests do as the phone: start the app's activity, answer Google's sign-in screen, wait.</summary>
    static class Phone
    {
        /// <summary>SplashScreenActivity started by its launch intent through OnCreate, OnStart and OnResume, as Android does.</summary>
        public static SplashScreenActivity Launch()
        {
            var activity = new SplashScreenActivity { Intent = new Intent(Android.App.Application.Context, typeof(SplashScreenActivity)) };
            AndroidSystem.CurrentActivity = activity;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            return activity;
        }

        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>Google's sign-in screen, open for the activity's result, answered with <paramref name="email"/> (null: cancelled).</summary>
        public static void AnswerGoogle(Activity activity, string email)
        {
            var request = AndroidSystem.ActivitiesForResult.Last(r => GoogleSignIn.IsSignInRequest(r.Intent));
            AndroidSystem.ActivitiesForResult.Remove(request);
            var data = email == null ? null : GoogleSignIn.Answer(request.Intent, email, "Ana Lopes");
            activity.OnActivityResult(request.RequestCode, data == null ? Result.Canceled : Result.Ok, data);
        }
    }
}
