using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Steps;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;
using Lannetra.Core.ViewModels.Pages;
using Lannetra.Droid;
using Lannetra.UI;
using Lannetra.UI.Customs;
using Lannetra.UI.Views.Modules.Auth;
using Lannetra.UI.Views.Modules.TrainingPlan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Lannetra.Tests
{
    [Collection("Forms")]
    public class PagesTests
    {
        // Forms keeps a property's binding in a private context; it tells a bound property from a set one.
        static readonly MethodInfo GetContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic);

        [Fact]
        public void AppAndEveryPageOpenBoundToTheirViewModel()
        {
            var app = StartSignedIn(Gender.Female);
            Assert.NotNull(app.MainPage);
            // The home page sets the step parameters before it opens the step page.
            Context.Instance.StepsParams = new StepsParams();
            // The home page opens the performance pages with the user's test activities.
            Context.Instance.PerformanceActivities = new List<ActivityDTO> { new ActivityDTO { ActivityType = ActivityType.RunningTrainingFirstTest, StartTime = DateTime.Today, AverageSpeed = 10 } };

            // A page may open with a question (the activity page asks about battery optimisation): the user dismisses it.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, alert) => alert.SetResult(false));
            var failures = new List<string>();
            var opened = new HashSet<Type>();
            // Tabbed pages first: they create their tabs and give them their context.
            var pageTypes = typeof(App).Assembly.GetTypes()
                .Where(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && t.Namespace.StartsWith("Lannetra.UI.Views"))
                .OrderBy(t => !typeof(MultiPage<Page>).IsAssignableFrom(t)).ThenBy(t => t.FullName);
            foreach (var type in pageTypes.Where(t => !opened.Contains(t)))
            {
                try
                {
                    var page = (Page)Activator.CreateInstance(type);
                    // As NavigationService does for a page that does not wire its view model itself.
                    if (page.BindingContext == null)
                        ViewModelLocator.SetAutoWireViewModel(page, true);
                    var shown = new[] { page }.Concat((page as MultiPage<Page>)?.Children ?? Enumerable.Empty<Page>()).ToList();
                    opened.UnionWith(shown.Select(p => p.GetType()));
                    if (page.BindingContext == null)
                        failures.Add($"{type.Name}: no view model");
                    else if (!shown.SelectMany(Descendants).Any(e => e.BindingContext != null && IsBound(e)))
                        failures.Add($"{type.Name}: nothing bound to its view model");
                }
                catch (Exception e)
                {
                    failures.Add($"{type.Name}: {e.GetBaseException().GetType().Name} {e.GetBaseException().Message}");
                }
            }

            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Assert.True(failures.Count == 0, "Pages that cannot open:\n" + string.Join("\n", failures));
        }

        [Fact]
        public void CheckingTheOtherGenderOnThePlanFormKeepsIt()
        {
            StartSignedIn(Gender.Male);
            var page = new PlanCreationIntroView();
            var female = Descendants(page).OfType<RadioButton>().Single(b => Equals(b.Content, Strings.profile_femaleGender));

            // Checking it unchecks the male button, whose binding must not write Male back.
            female.IsChecked = true;

            Assert.Equal(Gender.Female, ((PlanCreationIntroViewModel)page.BindingContext).Gender);
        }

        [Fact]
        public void AStartWithASavedTokenLeavesTheMainThreadWhileTheProfileLoads()
        {
            var email = JobTests.SignedInNewAccount();
            var shared = Context.Instance.HttpClient;
            var slow = new HeldHandler { InnerHandler = new BackendStandIn.LoopbackHandler { InnerHandler = new HttpClientHandler() } };
            Context.Instance.HttpClient = new HttpClient(slow);
            try
            {
                // The activity starts the app on Android's main thread: its OnStart must return while the network answers.
                var launched = Task.Run(Phone.Launch);
                Phone.WaitFor(() => launched.IsCompleted);

                slow.Answer.SetResult(true);
                JobTests.Shown<HomePageViewModel>();
                Assert.Equal(email, Context.Instance.CurrentUser.Email);
            }
            finally
            {
                slow.Answer.TrySetResult(true);
                Context.Instance.HttpClient = shared;
            }
        }

        [Fact]
        public void TheSignInPagesAppleButtonIsWhiteAndRunsItsCommandOncePerTap()
        {
            var apple = Descendants(new SignInView()).OfType<AppleSignInButton>().Single();
            var runs = 0;
            apple.Command = new Command(() => runs++);

            ((IButtonController)apple).SendClicked();

            Assert.Equal((Color.Black, Color.White, 1), (apple.TextColor, apple.BorderColor, runs));
        }

        /// <summary>A network that answers only once the test lets it.</summary>
        class HeldHandler : DelegatingHandler
        {
            public readonly TaskCompletionSource<bool> Answer = new TaskCompletionSource<bool>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                await Answer.Task;
                return await base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>The app loaded by its activity as Android creates it, with a signed-in user.</summary>
        static App StartSignedIn(Gender gender)
        {
            new SplashScreenActivity { Intent = new Android.Content.Intent(Android.App.Application.Context, typeof(SplashScreenActivity)) }.OnCreate(null);
            Context.Instance.CurrentUser = new UserDTO { FirstName = "Léa", Birthday = new DateTime(1990, 5, 1), Gender = gender, Height = 168, Weight = 60 };
            return (App)Application.Current;
        }

        // The page's elements, with its toolbar items, the rows of a settings table and the spans of a label.
        internal static IEnumerable<Element> Descendants(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren
                .Concat((element as TableView)?.Root.SelectMany(section => section).OfType<ViewCell>().Select(cell => cell.View) ?? Enumerable.Empty<Element>())
                .Concat((element as Label)?.FormattedText?.Spans ?? Enumerable.Empty<Element>())
                .Concat((element as Page)?.ToolbarItems ?? Enumerable.Empty<Element>())
                .SelectMany(Descendants));

        // A property bound to the element's context (not to a source of its own).
        static bool IsBound(Element element)
            => element.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => f.FieldType == typeof(BindableProperty))
                .Select(f => GetContext.Invoke(element, new[] { f.GetValue(null) }))
                .Select(context => context?.GetType().GetField("Binding").GetValue(context))
                .Any(binding => binding != null && ((binding as Binding)?.Source ?? (binding as TypedBindingBase)?.Source) == null);
    }
}
