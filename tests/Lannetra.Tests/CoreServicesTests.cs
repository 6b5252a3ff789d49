/*
 * Drives Core's services one by one against the app's shared state: navigation through a fresh
 * App, an offline launch through the splash activity, Kalman smoothing of a zigzag GPS track,
 * expansion of a training into timed items, fit points from distributions put in an empty
 * database, senior fitness tests stored by day, the voice coach as its settings allow, and a
 * session with a silent heart rate belt. The speech checks go through Said, which brackets the
 * spoken texts between two markers so that texts from earlier tests are left out.
 */
using Intent = Android.Content.Intent;
using Android.Speech.Tts;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.Services.Kalman;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.Services.Navigation;
using Lannetra.Core.Services.TextToSpeech;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.Core.ViewModels.Modules.FreeSession;
using Lannetra.Core.ViewModels.Pages;
using Lannetra.Droid;
using Lannetra.UI;
using Plugin.BLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Lannetra.Tests.Phone;

namespace Lannetra.Tests
{
    /// <summary>Core's own services: navigation, GPS smoothing, fit points, senior fitness test, voice coach.</summary>
    [Collection("Forms")]
    public class CoreServicesTests
    {
        /// <summary>What the phone's speech engine says for <paramref name="speak"/>: the texts it says between two marks.</summary>
        static List<string> Said(Action speak)
        {
            // The same speech service the coach uses, so its texts land in one ordered list with
            // the markers.
            var speech = DependencyService.Get<ITextToSpeechService>();
            // A rate of 1000 characters a second keeps each text quick to speak, so the closing
            // marker is reached fast.
            TextToSpeech.CharactersPerSecond = 1000;
            // Texts said before this call are skipped by position, so the shared list never has to
            // be cleared for other tests.
            var before = TextToSpeech.Said.Count;
            speech.SpeakAsync("début");
            speak();
            speech.SpeakAsync("fin");
            // Polls at most 500 times 20 ms, about 10 seconds, for the closing marker; on timeout
            // the result holds whatever was said after the opening one.
            for (int i = 0; i < 500 && !TextToSpeech.Said.Skip(before).Contains("fin"); i++)
                Thread.Sleep(20);
            // Keeps only what came between the two markers, dropping anything said before the
            // opening one.
            return TextToSpeech.Said.Skip(before).SkipWhile(s => s != "début").Skip(1).TakeWhile(s => s != "fin").ToList();
        }

        [Fact]
        public async Task NavigationStartsOnSignInPushesWithItsParameterGoesBackAndReturnsToRoot()
        {
            Application.Current = new App();
            // With no access token the start lands on the sign-in page, which becomes the root of
            // a NavigationPage.
            Context.Instance.UserAccessToken = null;
            var navigation = ViewModelLocator.Resolve<INavigationService>();
            await navigation.InitializeAsync(typeof(App).Assembly.FullName);
            var root = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<SignInViewModel>(root.CurrentPage.BindingContext);

            var cards = new ObservableListCollection<ActivityParams>(new[] { new ActivityParams { Key = "duration" } });
            await navigation.NavigateToAsync<FreeSessionOrderableParamsViewModel>(cards);
            // The navigation parameter reaches the view model as the same object, not a copy.
            Assert.Same(cards, ((FreeSessionOrderableParamsViewModel)root.CurrentPage.BindingContext).FreeSessionParams);

            await navigation.NavigateToAsync<RegisterViewModel>();
            await navigation.NavigateToPreviousPageAsync();
            Assert.IsType<FreeSessionOrderableParamsViewModel>(root.CurrentPage.BindingContext);

            await navigation.NavigateToAsync<RegisterViewModel>();
            // Here the stack SignIn, FreeSessionOrderableParams, Register loses its middle page
            // and becomes SignIn, Register.
            await navigation.RemoveBackStackAsync(true);
            Assert.Equal(new[] { typeof(SignInViewModel), typeof(RegisterViewModel) }, root.Navigation.NavigationStack.Select(x => x.BindingContext.GetType()));

            Assert.True(await navigation.ReturnToRootAsync());
            Assert.IsType<SignInViewModel>(Assert.Single(root.Navigation.NavigationStack).BindingContext);

            // A page that cleared the whole back stack returns to the root the start makes.
            await navigation.NavigateToAsync<RegisterViewModel>();
            await navigation.RemoveBackStackAsync();
            Assert.True(await navigation.ReturnToRootAsync());
            // MainPage is read again rather than through root, so the check holds for whichever
            // navigation page is main after the return.
            Assert.IsType<SignInViewModel>(Assert.Single(((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack).BindingContext);
        }

        [Fact]
        public async Task OfflineStartWithASavedUserOpensHome()
        {
            // A saved token and profile with no network: the start has to open home from local
            // data alone.
            await SecureStorage.SetAsync("token", "saved");
            LocalFileStorage.Instance.SaveUserProfile(new UserDTO { FirstName = "Léa" });
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                // The splash activity is created and started as Android would, with an intent
                // addressed to its own type.
                var activity = new SplashScreenActivity { Intent = new Intent(Android.App.Application.Context, typeof(SplashScreenActivity)) };
                activity.OnCreate(null);
                activity.OnStart();
                // Polls up to 500 times 20 ms for home to be shown.
                for (int i = 0; i < 500 && !(Screen.CurrentPage?.BindingContext is HomePageViewModel); i++)
                    await Task.Delay(20);
                Assert.IsType<HomePageViewModel>(Screen.CurrentPage.BindingContext);
            }
            finally
            {
                // The network and token are put back so later tests in the collection start online
                // and signed out.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                SecureStorage.Remove("token");
            }
        }

        [Fact]
        public void KalmanSmoothingKeepsANoisyStraightTrackCloseToItsTrueLength()
        {
            // A runner going north at about 3.3 m/s; each fix is 7 m off to one side or the other (10 m accuracy).
            var start = DateTime.Now;
            // 0.00003° of latitude is about 3.3 m; at 50° latitude 0.0001° of longitude is 0.0001
            // × 111.19 km × cos 50° ≈ 7.1 m, so consecutive fixes are some 14 m apart sideways.
            var points = Enumerable.Range(0, 60).Select(i => new LocationPointDTO
            {
                Latitude = 50 + i * 0.00003,
                Longitude = 4 + (i % 2 == 0 ? 0.0001 : -0.0001),
                HorizontalAccuracy = 10,
                Time = start.AddSeconds(i)
            }).ToList();
            // The filter works from the previous point's smoothed values, so the first one is
            // seeded on its own latitude and the track's true longitude of 4.
            points[0].LatitudeKalman = points[0].Latitude;
            points[0].LongitudeKalman = 4;
            // Each call writes the new point's Kalman fields and returns that same point.
            for (int i = 1; i < points.Count; i++)
                Assert.Same(points[i], KalmanFilter.ApplyKalmanFilter(points[i - 1], points[i]));

            // Sums the step lengths between consecutive points, reading either the raw or the
            // smoothed coordinates.
            double Length(Func<LocationPointDTO, double> lat, Func<LocationPointDTO, double> lon) => points.Zip(points.Skip(1),
                (a, b) => ActivityHelper.Distance(lat(a), lon(a), lat(b), lon(b), DistanceUnits.Kilometers)).Sum();
            // The truth is the straight northward length: 59 steps of 0.00003° make 0.00177°,
            // about 0.197 km.
            double truth = ActivityHelper.Distance(50, 4, points.Last().Latitude, 4, DistanceUnits.Kilometers);

            // Raw steps are near √(14.3² + 3.3²) ≈ 14.7 m against 3.3 m of progress, well over
            // three times the truth; the smoothed track has to land within 0.8 to 1.25 of it.
            Assert.True(Length(x => x.Latitude, x => x.Longitude) > 3 * truth);
            Assert.InRange(Length(x => x.LatitudeKalman, x => x.LongitudeKalman), truth * 0.8, truth * 1.25);
        }

        [Fact]
        public void PlanTrainingExpandsIntoEffortsSeparatedByActiveRestAtTheSubCycleSpeeds()
        {
            var subCycle = new SubCycleDTO { ExercisesProperties = new List<ExercisePropertiesDTO>
            {
                new ExercisePropertiesDTO { ExerciseType = ExerciseType.RunningVMATraining, Speed = 16, HeartRate = 185 },
                new ExercisePropertiesDTO { ExerciseType = ExerciseType.RunningRegeneration, Speed = 8, HeartRate = 140 }
            } };
            var training = new TrainingDTO { Exercises = new List<ExerciseDTO>
            {
                new ExerciseDTO { ExerciseType = ExerciseType.Warmup, Duration = TimeSpan.FromMinutes(10), Speed = 9 },
                new ExerciseDTO { ExerciseType = ExerciseType.RunningVMATraining, Duration = TimeSpan.FromSeconds(30), Repetitions = 3 }
            } };

            // The warm-up keeps its own 9 km/h; the three 30-second efforts take 16 km/h from the
            // sub-cycle's VMA properties, and the regeneration's 8 km/h fills one rest between
            // each two efforts, none after the last: six items in all.
            var items = CoachingPlanHelper.InitializeListViewAdapter(subCycle, 1, training);

            Assert.Equal(new[] { 9.0, 16, 8, 16, 8, 16 }, items.Select(x => x.SpeedMax));
            Assert.Equal(new[] { false, false, true, false, true, false }, items.Select(x => x.IsRest));
            Assert.Equal(new[] { false, true, false, true, false, true }, items.Select(x => x.IsVMA));
            Assert.Equal(Strings.exercise_warmup, items[0].TrainingLabel);
        }

        [Fact]
        public async Task SessionFitPointsFollowTheDistributionsAndTheBonusRules()
        {
            var database = await LocalDatabaseTests.EmptyDatabase();
            await database.InsertAllFitPointsDistribution(new List<FitPointsDistributionDTO> { new FitPointsDistributionDTO { ActivityType = ActivityType.Swimming, FitPoints = 250 } });
            await database.InsertAllBonusFitPointsDistribution(new List<BonusFitPointsDistributionDTO>
            {
                new BonusFitPointsDistributionDTO { BonusEvent = FitBonusEvent.RunningMinute, FitPoints = 100 },
                new BonusFitPointsDistributionDTO { BonusEvent = FitBonusEvent.WalkingMinute, FitPoints = 66 },
                new BonusFitPointsDistributionDTO { BonusEvent = FitBonusEvent.KCAL, FitPoints = 2 }
            });
            var fits = FitService.Instance;
            await fits.InitValues();

            var running = await fits.GetFits(new ActivityDTO { ActivityType = ActivityType.Running, TotalDuration = TimeSpan.FromMinutes(30.5), KiloCalories = 300 });
            // Running earns 100 per whole minute: 30.5 minutes gives 30 × 100 = 3000, the half
            // minute dropping out, and no KCAL entry is expected.
            Assert.Equal(new Dictionary<string, int> { ["Running"] = 3000 }, running);

            var walking = await fits.GetFits(new ActivityDTO { ActivityType = ActivityType.Walking, TotalDuration = TimeSpan.FromMinutes(45), KiloCalories = 200 });
            // Walking gives 45 × 66 = 2970, and the calories give 200 × 2 = 400.
            Assert.Equal(new Dictionary<string, int> { ["Walking"] = 2970, ["KCAL"] = 400 }, walking);
            Assert.Equal(string.Empty, fits.ReasonNoFits);

            // 50 seconds earns nothing and sets the too-short reason, which the successful calls
            // above leave empty.
            Assert.Empty(await fits.GetFits(new ActivityDTO { ActivityType = ActivityType.Running, TotalDuration = TimeSpan.FromSeconds(50) }));
            Assert.Equal(Strings.fits_reason_tooShort, fits.ReasonNoFits);
        }

        [Fact]
        public async Task SeniorFitnessTabsAreValidForTheTestStoredThatDay()
        {
            var day = new DateTime(2026, 3, 2);
            // The test carries health measures and strength counts only, so only those two tabs
            // count as valid.
            await SSOService.Instance.SaveSSO(new SeniorFitnessTestFeedbackDTO { TestDate = day, Weight = 70, Height = 170, WaistSize = 80, StrengthChairStand = 12, StrengthArmCurls = 15 });

            // Any time on the stored test's day finds it.
            await SSOService.Instance.RetrieveSSO(day.AddHours(10));
            Assert.Equal(12, SSOService.Instance.SeniorFitnessTest.StrengthChairStand);
            Assert.True(SSOService.Instance.IsHealthTabValid && SSOService.Instance.IsStrengthTabValid);
            Assert.False(SSOService.Instance.IsEnduranceTabValid || SSOService.Instance.IsFlexibilityTabValid || SSOService.Instance.IsBalancedTabValid);

            // A later day gives a fresh test dated that day, whose strength tab is not valid.
            await SSOService.Instance.RetrieveSSO(day.AddDays(1));
            Assert.Equal(day.AddDays(1), SSOService.Instance.SeniorFitnessTest.TestDate);
            Assert.False(SSOService.Instance.IsStrengthTabValid);
        }

        [Fact]
        public void VoiceCoachAnnouncesEachKilometreAndTheLostBeltAsTheSettingsAllow()
        {
            var voiceSettings = new SettingsVoicePageViewModel();
            var settings = new SettingsPageViewModel();
            try
            {
                var said = Said(() =>
                {
                    var coach = new VoiceInstructorService();
                    // At 6 minutes per km only the crossing of kilometre 1 is announced: 0.6 is
                    // before it, and 1.4 does not reach 2.
                    foreach (var km in new[] { 0.6, 1.0, 1.4 })
                        coach.UpdateLastKmFeedbackFreeSession(km, 10, TimeSpan.FromMinutes(6 * km), ActivityType.Running);
                    coach.HrLost();
                });
                Assert.Equal(new[] { "Kilomètre 1 en 6 minutes. Allure moyenne : 6 minutes 0 par kilomètre.", Strings.voice_hrLost }, said);

                // The settings view models change shared settings; the finally block puts both
                // back for later tests.
                voiceSettings.HasDistanceAndPace = false;
                said = Said(() =>
                {
                    var coach = new VoiceInstructorService();
                    coach.UpdateLastKmFeedbackFreeSession(1.0, 10, TimeSpan.FromMinutes(6), ActivityType.Running);
                    coach.HrLost();
                });
                Assert.Equal(new[] { Strings.voice_hrLost }, said);

                settings.HasVoiceCoach = false;
                // With the voice coach off, even the lost belt is not said.
                Assert.Empty(Said(() => new VoiceInstructorService().HrLost()));
            }
            finally
            {
                voiceSettings.HasDistanceAndPace = true;
                settings.HasVoiceCoach = true;
            }
        }

        [Fact]
        public async Task ASessionWithABeltThatHasSentNoHeartRateYetRecordsItsFixes()
        {
            Application.Current = new App();
            Context.Instance.CurrentUser = new UserDTO { Weight = 70 };
            Preferences.Set("HasCountdown", false);
            // A belt from the simulated Bluetooth range that sends no heart rate.
            await BluetoothService.Instance.ConnectToDevice(BluetoothRange.AddHeartRateBelt("Silent belt"));
            WaitFor(() => BluetoothService.Instance.HasDeviceConnected);
            try
            {
                var session = new ActivityService { ActivityViewModelParams = new ActivityViewModelParams { IsOutside = true, IsFreeSession = true } };
                await session.GenerateActivityParams(true);

                await session.StartActivity();
                // Three fixes 0.001° apart make two steps of 111 m, 0.222 km, which have to be
                // kept although no heart rate came.
                DroidServicesTests.Fix(48.850);
                DroidServicesTests.Fix(48.851);
                DroidServicesTests.Fix(48.852);
                await session.StopActivity();
                WaitFor(() => session.Fits != string.Empty);

                Assert.Equal(0.222, session.Activity.TotalDistance, 3);
            }
            finally
            {
                // Disconnects and waits, so later tests start with no device.
                await BluetoothService.Instance.DisconnectDevice();
                WaitFor(() => !BluetoothService.Instance.HasDeviceConnected);
            }
        }
    }
}
