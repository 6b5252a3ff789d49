/*
 * Checks pages built in code against their view models and controls, using only the page's public
 * surface: the recap's validate toolbar item, the ranking list switching item templates and a
 * header column with its radio buttons, and the activity page swapping its content when its view
 * model sends "ResetView". The constructor prepares shared state before each fact. Descendants
 * walks the logical tree, so the tests find controls by type instead of by name.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.UI;
using Lannetra.UI.Views.Modules.Activity;
using Lannetra.UI.Views.Modules.Ranking;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Lannetra.Tests
{
    /// <summary>
    /// The pages built in code from pieces (A.N.xaml.cs). That they open with their view models is
    /// checked by PagesTests, which opens every page.
    /// </summary>
    [Collection("Forms")]
    public class PiecesTests
    {
        /// <summary>
        /// xUnit builds a new instance per fact, so this runs before each test; Context.Instance
        /// and Application.Current are shared, and each test resets them here.
        /// </summary>
        public PiecesTests()
        {
            BackendStandIn.Route();
            Context.Instance.CurrentUser = new UserDTO { FirstName = "Ana", BusinessName = "Acme" };
            Application.Current = new App();
        }

        /// <summary>
        /// Pre-order walk that yields the element itself, then each logical child's subtree in
        /// order, so list indices follow the page's layout order.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        [Fact]
        public void ARecordedSessionsRecapOffersToValidateIt()
        {
            var page = new ActivityRecapView();

            // As InitializeAsync does for a session just stopped: false, which the property already holds.
            ((ActivityRecapViewModel)page.BindingContext).IsHistory = false;

            Assert.Contains(page.ToolbarItems, item => item.Text == Strings.validate);
        }

        [Fact]
        public void RankingRowsAreTeamRowsOnlyForWorkAndCurrentMonth()
        {
            var page = new MainRankingView();
            var radio = Descendants(page).OfType<RadioButton>().ToList(); // community, work, always, month
            var list = Descendants(page).OfType<CollectionView>().Single();
            // The seven-column header is located by its column count; column 6 is the one whose
            // width follows the chosen filters.
            var header = Descendants(page).OfType<Grid>().First(g => g.ColumnDefinitions.Count == 7);
            Assert.Same(page.Resources["userRanking"], list.ItemTemplate);

            // Work with the "always" period still set keeps user rows; only work plus month (index
            // 3) switches to team rows and collapses column 6 to 0.
            radio[1].IsChecked = true;
            Assert.Same(page.Resources["userRanking"], list.ItemTemplate);
            radio[3].IsChecked = true;
            Assert.Same(page.Resources["teamRanking"], list.ItemTemplate);
            Assert.Equal(0, header.ColumnDefinitions[6].Width.Value);

            // Back to community restores user rows and the column's width of 90.
            radio[0].IsChecked = true;
            Assert.Same(page.Resources["userRanking"], list.ItemTemplate);
            Assert.Equal(90, header.ColumnDefinitions[6].Width.Value);
        }

        [Fact]
        public void ActivityPageIsBuiltAgainWhenItsViewModelResetsIt()
        {
            Preferences.Set("AskForBatteryOptimization", false); // the battery prompt answered "no thanks" before
            var page = new ActivityView();
            // Captured so NotSame can prove the content was replaced by a new tree rather than
            // changed in place.
            var content = page.Content;

            MessagingCenter.Instance.Send((ActivityViewModel)page.BindingContext, "ResetView");

            Assert.NotSame(content, page.Content);
            // Exactly one toolbar item after the rebuild, so rebuilding does not pile up a second
            // copy.
            Assert.Single(page.ToolbarItems);
        }
    }
}
