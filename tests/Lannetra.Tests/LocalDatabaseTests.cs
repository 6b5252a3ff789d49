/*
 * Exercises the local database end to end against one shared instance. Each test takes
 * LocalDatabase.Instance, usually resets it through EmptyDatabase, stores activities with the Save
 * helper, and then checks what the history, sync, fit-point and in-progress queries return. The
 * module initializer sends all database files to a single temp folder for the run, so tests share
 * state. The tests therefore depend on the reset before they make exact-count assertions. The rank
 * test skips the reset because it only inserts and queries ranks.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Services.LocalDatabase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;

namespace Lannetra.Tests
{
    public class LocalDatabaseTests
    {
        /// <summary>The app's data folder (database, preferences, JSON files) is a temp folder for the whole test run.</summary>
        [ModuleInitializer]
        internal static void UseTempDataFolder()
            => Environment.SetEnvironmentVariable("LANNETRA_DATA_DIR", Directory.CreateTempSubdirectory("lannetra-tests").FullName);

        /// <summary>
        /// Calls DisconnectUser on the shared instance so that activities stored by earlier tests
        /// do not break the Assert.Single and count checks that follow.
        /// </summary>
        internal static async Task<LocalDatabase> EmptyDatabase()
        {
            var database = await LocalDatabase.Instance;
            await database.DisconnectUser();
            return database;
        }

        /// <summary>
        /// Builds a 30-minute running activity with one location point at latitude 50.1 and one
        /// heart rate of 140, both stamped at start, which the read-back test asserts. An id of 0
        /// means the activity has no server id, and the sync cleanup test relies on that.
        /// </summary>
        internal static ActivityDTO NewActivity(DateTime start, double distance, bool isSynced, int id = 0) => new ActivityDTO
        {
            Id = id,
            StartTime = start,
            StopTime = start.AddMinutes(30),
            TotalDistance = distance,
            IsSynced = isSynced,
            ActivityType = ActivityType.Running,
            LocationPoints = new List<LocationPointDTO> { new LocationPointDTO { Latitude = 50.1, Longitude = 4.2, Time = start } },
            HeartRates = new List<HeartRateDTO> { new HeartRateDTO { HeartRate = 140, Time = start } }
        };

        /// <summary>
        /// The activity is inserted first because each lap needs the LocalId that
        /// InsertActivitySession returns. With no laps, an empty list still reaches InsertLap.
        /// </summary>
        internal static async Task Save(LocalDatabase database, ActivityDTO activity, params LapDTO[] laps)
        {
            var stored = await database.InsertActivitySession(activity);
            await database.InsertLap(laps.Select(x => x.ConvertLapDTOToLapModel(stored.LocalId)).ToList());
        }

        [Fact]
        public async Task CurrentAndNextRankFollowTheFitPoints()
        {
            var database = await LocalDatabase.Instance;
            // Ranks are inserted out of threshold order (0, 5000, 1000), so the lookups must order
            // by MinimumFitPoints rather than by insertion order.
            await database.InsertAllRanks(new List<FitRankDTO>
            {
                new FitRankDTO { FitRankLabel = "Bronze", MinimumFitPoints = 0 },
                new FitRankDTO { FitRankLabel = "Gold", MinimumFitPoints = 5000 },
                new FitRankDTO { FitRankLabel = "Silver", MinimumFitPoints = 1000 }
            });

            Assert.True(await database.HasRanksLoaded());
            // Checks the boundaries: exactly 1000 points is already Silver because the minimum is
            // inclusive, and 999 falls back to Bronze. At 5000 no higher rank exists, so the next
            // rank is null.
            Assert.Equal("Silver", (await database.GetCurrentFitRank(1000)).FitRankLabel);
            Assert.Equal("Gold", (await database.GetNextFitRank(1000)).FitRankLabel);
            Assert.Equal("Bronze", (await database.GetCurrentFitRank(999)).FitRankLabel);
            Assert.Null(await database.GetNextFitRank(5000));
        }

        [Fact]
        public async Task ActivityIsReadBackWithItsLapsPointsAndHeartRates()
        {
            var database = await EmptyDatabase();
            var start = new DateTime(2026, 3, 2, 8, 0, 0);
            // The later lap is passed first. Reading back 2.0 then 1.0 shows that laps come back
            // ordered by StartTime.
            await Save(database, NewActivity(start, 6, false),
                new LapDTO { StartTime = start.AddMinutes(5), TotalDistance = 1 },
                new LapDTO { StartTime = start, TotalDistance = 2 });

            var activity = Assert.Single(await database.GetActivitiesHistory());

            Assert.Equal(new[] { 2.0, 1.0 }, activity.Laps.Select(x => x.TotalDistance));
            Assert.Equal(50.1, Assert.Single(activity.LocationPoints).Latitude);
            Assert.Equal(140, Assert.Single(activity.HeartRates).HeartRate);
            // GetActivityDTO finds the activity by its start time and loads its laps too.
            Assert.Equal(2, (await database.GetActivityDTO(start)).Laps.Count);
        }

        [Fact]
        public async Task SyncCleanupDeletesRemotelyDeletedAndResendsActivitiesWithoutServerId()
        {
            var database = await EmptyDatabase();
            // Creates three synced activities with server ids 10, 11 and 0, and distances 5, 6 and
            // 7.
            await Save(database, NewActivity(new DateTime(2026, 2, 1), 5, true, 10), new LapDTO());
            await Save(database, NewActivity(new DateTime(2026, 2, 2), 6, true, 11));
            await Save(database, NewActivity(new DateTime(2026, 2, 3), 7, true, 0));

            // The list names the ids to keep, so id 10 is removed. FixCorruptedActivities then
            // handles the activity whose id is 0.
            await database.DeleteRemoteDeletedActivity(new List<int> { 11 });
            await database.FixCorruptedActivities();

            var history = await database.GetActivitiesHistory();
            // Trace: distance 5 (id 10) is gone and 6 (id 11) stays. Distance 7 (id 0) also stays,
            // and it is now the only row that GetNotSyncActivities returns.
            Assert.Equal(new[] { 6.0, 7.0 }, history.Select(x => x.TotalDistance).OrderBy(x => x));
            Assert.Equal(7, Assert.Single(await database.GetNotSyncActivities()).TotalDistance);

            // A row is deleted by its server id.
            await database.DeleteActivityHistory(11);
            Assert.Equal(7, Assert.Single(await database.GetActivitiesHistory()).TotalDistance);
        }

        [Fact]
        public async Task FitPointsAreStoredOnTheActivityOfTheSameStartTime()
        {
            var database = await EmptyDatabase();
            var start = new DateTime(2026, 3, 9, 18, 0, 0);
            await Save(database, NewActivity(start, 5, false));
            await Save(database, NewActivity(start.AddDays(1), 5, false));

            // The update carries only a start time and fit points. Matching is by start time, so
            // the activity one day later keeps 0.
            await database.UpdateActivity(new ActivityDTO { StartTime = start, SessionFitPoints = 300 });

            Assert.Equal(new[] { 300, 0 }, (await database.GetActivitiesHistory()).OrderBy(x => x.StartTime).Select(x => x.SessionFitPoints));
        }

        [Fact]
        public async Task SessionInProgressIsRebuiltAfterACrashAndCleared()
        {
            var database = await EmptyDatabase();
            var start = new DateTime(2026, 5, 1, 7, 0, 0);
            // The second call replaces the in-progress values rather than adding a row, so
            // distance 1.5 and Walking are what is read back.
            await database.UpdateActivityInProgress(new ActivityDTO { StartTime = start, TotalDistance = 0.5 });
            await database.UpdateActivityInProgress(new ActivityDTO { StartTime = start, TotalDistance = 1.5, ActivityType = ActivityType.Walking });
            await database.InsertLocationPointInProgress(new LocationPointDTO { Latitude = 50.5, Longitude = 4.5, Time = start });
            await database.InsertHeartRateInProgress(new HeartRateDTO { HeartRate = 120, Time = start });
            await database.InsertLapInProgress(new LapDTO { StartTime = start, TotalDistance = 1 });

            var activity = await database.GetActivityInProgress();

            Assert.Equal(1.5, activity.TotalDistance);
            Assert.Equal(ActivityType.Walking, activity.ActivityType);
            Assert.Equal(start, activity.StartTime);
            // The point stored with Latitude 50.5 is read back through LatitudeKalman.
            Assert.Equal(50.5, Assert.Single(activity.LocationPoints).LatitudeKalman);
            Assert.Equal(120, Assert.Single(activity.HeartRates).HeartRate);
            Assert.Equal(1, Assert.Single(activity.Laps).TotalDistance);

            // After the delete, GetActivityInProgress returns null, meaning there is no session
            // left to rebuild.
            await database.DeleteActivityInProgress();
            Assert.Null(await database.GetActivityInProgress());
        }
    }
}
