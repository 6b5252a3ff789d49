using Xamarin.Forms;
using Xunit;

// Forms state is global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannetra.Tests
{
    /// <summary>Starts Forms once, headless, as the app's activity does on Android.</summary>
    public class FormsFixture
    {
        public FormsFixture()
        {
            var context = new Android.App.Application();
            Android.App.Application.Context = context;
            Forms.Init(context, null);
        }
    }

    [CollectionDefinition("Forms")]
    public class FormsCollection : ICollectionFixture<FormsFixture>
    {
    }
}
