using Lannetra.Core.Helpers;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Modules.FreeSession;
using Lannetra.Core.ViewModels.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Lannetra.Tests
{
    /// <summary>Core view models over the local database.</summary>
    [Collection("Forms")]
    public class CoreViewModelTests
    {
        /// <summary>Reads until the condition holds; the view models write from background tasks.</summary>
        static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            // Tries up to 200 × 25 ms = 5 s. It then reads once more and returns that value
            // whether or not the condition holds.
            for (var i = 0; i < 200 && !done(await read()); i++)
                await Task.Delay(25);
            return await read();
        }

        [Fact]
        public async Task HistoryIsGroupedByMonthNewestFirst()
        {
            var database = await LocalDatabaseTests.EmptyDatabase();
            // Set at 09:00 on the 1st, so AddDays(-1) falls in the previous month and AddHours(2)
            // stays in this one.
            var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 9, 0, 0);
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(monthStart.AddDays(-1), 7, true, 1));
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(monthStart, 5, true, 2));
            await LocalDatabaseTests.Save(database, LocalDatabaseTests.NewActivity(monthStart.AddHours(2), 3, false));

            var viewModel = new HistoryPageViewModel();
            var groups = await Eventually(() => Task.FromResult(viewModel.ActivityDTOs), x => x != null);

            Assert.Equal(new[] { monthStart.ToString("MMMM yyyy"), monthStart.AddDays(-1).ToString("MMMM yyyy") }, groups.Select(x => x.Name));
            // Newest first within the month: the 11:00 activity of 3 km comes before the 09:00 one
            // of 5 km.
            Assert.Equal(new[] { 3.0, 5.0 }, groups[0].Select(x => x.TotalDistance));
            // 5 + 3 = 8 km. The previous month's 7 km is not counted.
            Assert.Equal(8, viewModel.CurrentMonthDistance);
        }

        [Fact]
        public async Task ReorderedSessionCardsAreStoredInTheirNewOrder()
        {
            var keys = new[] { "duration", "distance", "bpm_current" };
            var cards = new ObservableListCollection<ActivityParams>(keys.Select((x, i) => new ActivityParams { Key = x, Order = i }));
            var viewModel = new FreeSessionOrderableParamsViewModel();
            await viewModel.InitializeAsync(cards);

            // Moves the first card to the end: duration goes from index 0 to index 2.
            cards.ChangeOrdinal(0, 2);

            var database = await LocalDatabase.Instance;
            // Filtered to these keys because the shared database can hold other cards.
            var stored = await Eventually(async () => (await database.RetrieveActivityParamsOrder()).Where(x => keys.Contains(x.Key)).Select(x => x.Key).ToList(),
                x => x.FirstOrDefault() == "distance");
            Assert.Equal(new[] { "distance", "bpm_current", "duration" }, stored);
        }
    }
}
