using System;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Fitness;
using Android.Gms.Fitness.Data;
using Android.Gms.Fitness.Request;
using Java.Util.Concurrent;
using Lannetra.Core.DependencyServices;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(StepCounterService))]
namespace Lannetra.Droid.DependencyServices
{
    /// <summary>
    /// The step count from Google Fit. The read grant is asked on Google's sign-in screen, whose result
    /// the activity hands on as the "GoogleSignIn" message (request 143).
    /// </summary>
    public class StepCounterService : IStepCounterService
    {
        const string GoogleFitPackage = "com.google.android.apps.fitness";
        const int GoogleSignInRequestCode = 143;

        static readonly FitnessOptions fitnessOptions = FitnessOptions.InvokeBuilder()
            .AddDataType(DataType.TypeStepCountDelta, FitnessOptions.AccessRead)
            .Build();

        public static Activity Activity { get; set; }

        public bool IsGoogleFitInstalled => Activity.PackageManager.GetLaunchIntentForPackage(GoogleFitPackage) != null;

        public bool HasAutorizations => GoogleSignIn.HasPermissions(GoogleSignIn.GetAccountForExtension(Activity, fitnessOptions), fitnessOptions);

        public void OpenFitStorePage()
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + GoogleFitPackage));
            intent.AddFlags(ActivityFlags.NewTask);
            Activity.StartActivity(intent);
        }

        /// <summary>
        /// Reads the steps into the callback, asking for the grant first when it is missing. The callback
        /// gets null when the grant is refused or the steps cannot be read.
        /// </summary>
        public void AuthenticateUser(ICommand callback)
        {
            if (HasAutorizations)
            {
                ReadYesterdaySteps(callback);
                return;
            }

            MessagingCenter.Subscribe<SplashScreenActivity, Intent>(this, "GoogleSignIn", (sender, data) =>
            {
                MessagingCenter.Unsubscribe<SplashScreenActivity, Intent>(this, "GoogleSignIn");
                if (HasAutorizations)
                    ReadYesterdaySteps(callback);
                else
                    callback.Execute(null);
            });
            GoogleSignIn.RequestPermissions(Activity, GoogleSignInRequestCode, GoogleSignIn.GetAccountForExtension(Activity, fitnessOptions), fitnessOptions);
        }

        /// <summary>
        /// The steps are synced once a day, so the count read is yesterday's whole day.
        /// </summary>
        async void ReadYesterdaySteps(ICommand callback)
        {
            int? steps;
            try
            {
                var today = new DateTimeOffset(DateTime.Today);
                var request = new DataReadRequest.Builder()
                    .Read(DataType.TypeStepCountDelta)
                    .SetTimeRange(today.AddDays(-1).ToUnixTimeMilliseconds(), today.ToUnixTimeMilliseconds(), TimeUnit.Milliseconds)
                    .Build();
                var account = GoogleSignIn.GetAccountForExtension(Activity, fitnessOptions);
                var response = await FitnessClass.GetHistoryClient(Activity, account).ReadDataAsync(request);
                steps = response.GetDataSet(DataType.TypeStepCountDelta).DataPoints.Sum(point => point.GetValue(Field.FieldSteps).AsInt());
            }
            catch (Exception)
            {
                steps = null;
            }

            callback.Execute(steps);
        }
    }
}
