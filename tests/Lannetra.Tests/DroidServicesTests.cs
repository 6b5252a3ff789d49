using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Speech.Tts;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.Core.ViewModels.Pages;
using Lannetra.Droid;
using Lannetra.Droid.DependencyServices;
using Lannetra.Droid.Renderers;
using Lannetra.Droid.Services.Notification;
using Lannetra.UI;
using Lannetra.UI.Customs;
using Lannetra.UI.Views.Modules.Performances;
using Lannetra.UI.Views.Modules.Run;
using MikePhil.Charting.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Lannetra.Tests.Phone;
using CoreContext = Lannetra.Core.Helpers.Context;

namespace Lannetra.Tests
{
    /// <summary>The Droid services as the app joins them: the live session, notifications, the charts, the voice.</summary>
    [Collection("Forms")]
    public class DroidServicesTests
    {
        public DroidServicesTests()
        {
            // A fresh temporary data folder per test instance, since xUnit makes a new instance
            // for each test.
            Environment.SetEnvironmentVariable("LANNETRA_DATA_DIR", Directory.CreateTempSubdirectory("lannetra-droid").FullName);
            BackendStandIn.Route();
        }

        /// <summary>
        /// The element first, then its logical children, depth first.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>The GPS gets a fix at <paramref name="latitude"/> (each 0.001° is 111 m).</summary>
        internal static void Fix(double latitude) =>
            LocationServices.Client.Deliver(new Android.Locations.Location("fused") { Latitude = latitude, Longitude = 2.35, Accuracy = 5 });

        /// <summary>
        /// The id under which the session's progress notification is posted.
        /// </summary>
        const int ProgressId = (int)FreeSessionActivityNotificationNotificationKind.ActivityProgess;

        /// <summary>The user taps a button of the session's notification, shown since its channel is not blocked.</summary>
        static void TapSessionButton(string text)
        {
            var notification = AndroidSystem.NotificationManager.Posted[ProgressId];
            // The button counts only if its channel is not blocked.
            Assert.NotEqual(NotificationImportance.None, AndroidSystem.NotificationManager.Channels[notification.ChannelId].Importance);
            // First throws if no action has that title; the tap sends the action's intent.
            notification.Actions.First(a => a.Title == text).Intent.Send();
        }

        [Fact]
        public async Task AnOutdoorSessionRecordsItsFixesAndThePauseTakenFromTheNotification()
        {
            Xamarin.Forms.Application.Current = new App();
            CoreContext.Instance.CurrentUser = new UserDTO { Weight = 70 };
            Preferences.Set("HasCountdown", false);
            var session = new ActivityService { ActivityViewModelParams = new ActivityViewModelParams { IsOutside = true, IsFreeSession = true } };
            await session.GenerateActivityParams(true);

            await session.StartActivity();
            var push = new LannetraFirebaseMessagingService();
            push.OnCreate();
            // A push message posted while the session runs.
            push.OnMessageReceived(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string> { ["message"] = "Nouveau défi" }));
            // The progress is redrawn each second; the push message stays shown beside it.
            WaitFor(() => !AndroidSystem.NotificationManager.Posted[ProgressId].Text.EndsWith("00:00:00"));
            // The push message sits under id 1, apart from the progress notification.
            Assert.Equal("Nouveau défi", AndroidSystem.NotificationManager.Posted[1].Text);
            Fix(48.850);
            Fix(48.851);
            TapSessionButton(Strings.pause);
            Fix(48.852);
            TapSessionButton(Strings.resume);
            Fix(48.853);
            await session.StopActivity();
            // The session is saved in the background: it is in the database before the test ends.
            WaitFor(() => session.Fits != string.Empty);

            // Four fixes give six points: the pause tap adds a start-of-pause point before the fix
            // taken in pause, and the resume adds a finish point after it.
            Assert.Equal(new[] { LocationPointType.Normal, LocationPointType.Normal, LocationPointType.StartPauseLocationPoint, LocationPointType.PauseLocationPoint, LocationPointType.FinishPauseLocationPoint, LocationPointType.Normal },
                session.ActivityLocationPoints.Select(p => p.LocationPointType));
            // Two moving steps of 111 m; the one walked in pause does not count.
            Assert.Equal(0.222, session.Distance, 3);
            // Stopping removes the progress notification and every location request.
            Assert.False(AndroidSystem.NotificationManager.Posted.ContainsKey(ProgressId));
            Assert.Empty(LocationServices.Client.Requests);
        }

        [Fact]
        public void ATappedStepsNotificationOpensTheReward()
        {
            // The home pages of earlier tests are still subscribed: only the one shown opens the reward.
            var activity = Launch();
            new SignInViewModel().SignInWithGoogleCmd.Execute(null);
            // A unique address makes a new account on each run.
            AnswerGoogle(activity, $"walker-{Guid.NewGuid():N}@example.org");
            WaitFor(() => Screen.CurrentPage?.BindingContext is HomePageViewModel);

            DependencyService.Get<ILocalNotificationService>().SendStepCountNotification("8000 pas hier", 8000);
            // Last, as earlier tests may have posted the same text.
            AndroidSystem.NotificationManager.Posted.Values.Last(n => n.Text == "8000 pas hier").ContentIntent.Send();

            WaitFor(() => Screen.CurrentPage?.BindingContext is GamificationSessionFitsViewModel);
            var reward = Screen.CurrentPage;
            var revealed = false;
            // Set when the first button, the continue button, is added to the page.
            reward.DescendantAdded += (s, e) => revealed |= e.Element is Button;
            Assert.Equal(8000, ((GamificationSessionFitsViewModel)reward.BindingContext).Steps);
            // The points are revealed one row at a time; the continue button comes last.
            WaitFor(() => revealed);
            // Exactly one reward page is on the stack.
            Assert.Single(reward.Navigation.NavigationStack, p => p.BindingContext is GamificationSessionFitsViewModel);
        }

        [Fact]
        public void TheBarChartStacksATestWithHeartRateIntoItsZones()
        {
            // A man of 36 by calendar years: maximum 220 - 36 = 184 bpm, zones at 70 % (128.8) and 85 % (156.4).
            CoreContext.Instance.CurrentUser = new UserDTO { Gender = Gender.Male, Birthday = new DateTime(DateTime.Now.Year - 36, 1, 1) };
            LapDTO Lap(double speed, int bpm) => new LapDTO { AverageSpeed = speed, AverageHeartRate = bpm };
            // Two heart rate samples make this a test with heart rate.
            var test = new ActivityDTO
            {
                ActivityType = ActivityType.RunningTrainingTest, StartTime = new DateTime(2024, 5, 2),
                Laps = new List<LapDTO> { Lap(8, 140), Lap(10, 155), Lap(12, 170), Lap(14, 185), Lap(16, 195) },
                HeartRates = new List<HeartRateDTO> { new HeartRateDTO(), new HeartRateDTO() },
            };
            var firstTest = new ActivityDTO { ActivityType = ActivityType.RunningTrainingFirstTest, StartTime = new DateTime(2024, 3, 1), AverageSpeed = 11 };
            CoreContext.Instance.PerformanceActivities = new List<ActivityDTO> { test, firstTest };
            var chart = Descendants(new PerformanceBarChartPageView()).OfType<UI.Customs.BarChart>().Single();

            // The renderer type is the one the registrar maps to BarChart, made with the
            // application context as Android would.
            var renderer = (BarChartRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(UI.Customs.BarChart)), Android.App.Application.Context);
            renderer.SetElement(chart);

            var data = (BarData)((MikePhil.Charting.Charts.BarChart)renderer.Control).Data;
            // Oldest first: the first test's single bar, then the test's green, orange and red segments.
            Assert.Equal(11f, data.DataSets[0].Entries.Single().Y);
            var zones = ((BarEntry)data.DataSets[1].Entries.Single()).YVals;
            // Segment heights: green 8, the slowest lap's speed, with no lap below 128.8 bpm;
            // orange up to 10 + 2 × (156.4 − 155) / (170 − 155) ≈ 10.19 km/h, interpolated between
            // the laps at 155 and 170 bpm, so 2.19; red from there to 16, the fastest lap, so
            // 5.81.
            Assert.Equal(new[] { 8, 2.19, 5.81 }, zones.Select(z => Math.Round(z, 2)));
        }

        [Fact]
        public void TheBarChartOfAFirstTestWithoutAQualifyingSpeedStartsItsAxisAtZero()
        {
            CoreContext.Instance.CurrentUser = new UserDTO { Gender = Gender.Female, Birthday = new DateTime(1990, 1, 1) };
            // A first test of 21 laps whose 20th lap was walked at 1.5 km/h: no speed above 2 sets the floor.
            var laps = Enumerable.Range(0, 21).Select(i => new LapDTO { AverageSpeed = i == 19 ? 1.5 : 10 }).ToList();
            CoreContext.Instance.PerformanceActivities = new List<ActivityDTO> { new ActivityDTO { ActivityType = ActivityType.RunningTrainingFirstTest, StartTime = new DateTime(2024, 3, 1), AverageSpeed = 9.6, Laps = laps } };
            var chart = Descendants(new PerformanceBarChartPageView()).OfType<UI.Customs.BarChart>().Single();

            var renderer = (BarChartRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(UI.Customs.BarChart)), Android.App.Application.Context);
            renderer.SetElement(chart);

            var native = (MikePhil.Charting.Charts.BarChart)renderer.Control;
            // The bar shows the 20th lap's 1.5 km/h rather than the 9.6 average, and the axis
            // starts at zero.
            Assert.Equal(0f, native.AxisLeft.AxisMinimum);
            Assert.Equal(1.5f, ((BarData)native.Data).DataSets[0].Entries.Single().Y);
        }

        [Fact]
        public void TheRaceDistanceFieldTakesDecimalsAndItsRendererCanBeDetached()
        {
            Xamarin.Forms.Application.Current = new App();
            // The numeric entry of the run introduction is the race distance field.
            var distance = Descendants(new RunIntroductionView()).OfType<LannetraEntry>().Single(e => e.Keyboard == Keyboard.Numeric);
            var renderer = (LannetraEntryRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(LannetraEntry)), Android.App.Application.Context);
            renderer.SetElement(distance);
            Assert.Equal("m", renderer.Control.SuffixText);
            // Decimal numbers are allowed, and the suffix shows metres.
            Assert.Equal(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal, renderer.Control.EditText.InputType);

            // Detaching with null has to leave the renderer with no element and not throw.
            renderer.SetElement(null);

            Assert.Null(renderer.Element);
        }

        [Fact]
        public void TheVoiceCoachIsHeardInTheOrderItSpeaks()
        {
            TextToSpeech.CharactersPerSecond = 1000;
            // The coach of a new session service, speaking through the shared speech engine.
            var coach = new ActivityService().voiceInstructor;

            coach.SwitchExercise("Ana", new List<TrainingItemDTO> { new TrainingItemDTO { TrainingLabel = "Footing", Duration = TimeSpan.FromMinutes(10), SpeedMax = 9 } }, ActivityType.RunningTraining, FieldType.Outdoor);

            var expected = new[] { string.Format(Strings.voice_exercise, "Footing", string.Format(Strings.voice_minutes, 10)), string.Format(Strings.voice_targetSpeed, "9") };
            // The last two texts said have to be the exercise with its 10 minutes, then the 9 km/h
            // target, in that order.
            WaitFor(() => TextToSpeech.Said.Skip(TextToSpeech.Said.Count - 2).SequenceEqual(expected));
        }
    }
}
