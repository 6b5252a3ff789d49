using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Models.SessionActivity.InProgress;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lannetra.Core.Services.LocalDatabase
{
    /// <summary>
    /// SQLite store of the device: finished activities with their laps, the session being
    /// recorded, fit ranks and point distributions, the session card layout and senior fitness
    /// tests. Awaiting Instance opens the file and creates the tables the first time.
    /// </summary>
    public class LocalDatabase
    {
        public static readonly AsyncLazy<LocalDatabase> Instance = new AsyncLazy<LocalDatabase>(async () =>
        {
            var localDatabase = new LocalDatabase();
            await localDatabase._database.CreateTablesAsync(CreateFlags.None,
                typeof(Activity), typeof(Lap), typeof(ActivityInProgress), typeof(HeartRateInProgress),
                typeof(LapInProgress), typeof(LocationPointInProgress), typeof(FitRankDTO),
                typeof(FitPointsDistributionDTO), typeof(BonusFitPointsDistributionDTO),
                typeof(ActivityParams), typeof(SeniorFitnessTestFeedbackDTO));
            return localDatabase;
        });

        private readonly SQLiteAsyncConnection _database;

        private LocalDatabase()
        {
            _database = new SQLiteAsyncConnection(Configuration.Configuration.DatabasePath);
        }

        #region Session cards

        public async Task<List<ActivityParams>> RetrieveActivityParamsOrder()
        {
            return await _database.Table<ActivityParams>().OrderBy(x => x.Order).ToListAsync();
        }

        /// <summary>
        /// Indoors only part of the cards is shown, so the given cards are stored by Key and the
        /// others keep their row.
        /// </summary>
        public Task SaveActivityParamsOrder(List<ActivityParams> activityParams)
        {
            return _database.RunInTransactionAsync(c =>
            {
                foreach (var activityParam in activityParams)
                    c.InsertOrReplace(activityParam);
            });
        }

        #endregion

        #region Session being recorded

        public Task InsertHeartRateInProgress(HeartRateDTO heartRate)
        {
            return _database.InsertAsync(Copy<HeartRateInProgress>(heartRate));
        }

        public Task InsertLocationPointInProgress(LocationPointDTO locationPoint)
        {
            return _database.InsertAsync(Copy<LocationPointInProgress>(locationPoint));
        }

        public Task InsertLapInProgress(LapDTO lap)
        {
            return _database.InsertAsync(Copy<LapInProgress>(lap));
        }

        /// <summary>
        /// The session being recorded is a single row, rewritten on every update.
        /// </summary>
        public Task UpdateActivityInProgress(ActivityDTO activity)
        {
            var activityInProgress = Copy<ActivityInProgress>(activity);
            activityInProgress.LocalId = 1;
            return _database.InsertOrReplaceAsync(activityInProgress);
        }

        /// <summary>
        /// The session left by a crash, with its points, heart rates and laps; null when none.
        /// </summary>
        public async Task<ActivityDTO> GetActivityInProgress()
        {
            var activityInProgress = await _database.Table<ActivityInProgress>().FirstOrDefaultAsync();
            if (activityInProgress == null)
                return null;

            var activity = Copy<ActivityDTO>(activityInProgress);
            activity.LocationPoints = (await _database.Table<LocationPointInProgress>().OrderBy(x => x.Time).ToListAsync())
                .Select(x =>
                {
                    // The filtered coordinates are not kept while recording; the raw ones stand in.
                    var locationPoint = Copy<LocationPointDTO>(x);
                    locationPoint.LatitudeKalman = x.Latitude;
                    locationPoint.LongitudeKalman = x.Longitude;
                    return locationPoint;
                }).ToList();
            activity.HeartRates = (await _database.Table<HeartRateInProgress>().OrderBy(x => x.Time).ToListAsync()).Select(Copy<HeartRateDTO>).ToList();
            activity.Laps = (await _database.Table<LapInProgress>().OrderBy(x => x.StartTime).ToListAsync()).Select(Copy<LapDTO>).ToList();
            return activity;
        }

        public Task DeleteActivityInProgress()
        {
            return _database.RunInTransactionAsync(c =>
            {
                c.DeleteAll<ActivityInProgress>();
                c.DeleteAll<HeartRateInProgress>();
                c.DeleteAll<LapInProgress>();
                c.DeleteAll<LocationPointInProgress>();
            });
        }

        #endregion

        #region History

        /// <summary>
        /// Stores the activity and returns the stored row, whose LocalId the laps then take.
        /// </summary>
        public async Task<Activity> InsertActivitySession(ActivityDTO activity)
        {
            var dbActivity = ActivityHelper.ConvertActivityDTOToActivityModel(activity);
            await _database.InsertAsync(dbActivity);
            return dbActivity;
        }

        public Task InsertLap(List<Lap> laps)
        {
            return _database.InsertAllAsync(laps);
        }

        /// <summary>
        /// Stores the fit points the session earned. The stored row is the one with the same start
        /// time, as an unsynced activity has no server id yet.
        /// </summary>
        public Task UpdateActivity(ActivityDTO activity)
        {
            return _database.ExecuteAsync("UPDATE Activity SET SessionFitPoints = ? WHERE StartTime = ?", activity.SessionFitPoints, activity.StartTime);
        }

        public async Task DeleteActivityHistory(ActivityDTO activity)
        {
            await DeleteActivities(await _database.Table<Activity>().Where(x => x.StartTime == activity.StartTime).ToListAsync());
        }

        /// <summary>
        /// Removes the activities stored with this server id, with their laps.
        /// </summary>
        public async Task DeleteActivityHistory(int id)
        {
            await DeleteActivities(await _database.Table<Activity>().Where(x => x.Id == id).ToListAsync());
        }

        public async Task<ActivityDTO> GetActivityDTO(DateTime startTime)
        {
            return (await WithLaps(await _database.Table<Activity>().Where(x => x.StartTime == startTime).ToListAsync())).FirstOrDefault();
        }

        /// <summary>
        /// The latest running test, first test or later test.
        /// </summary>
        public async Task<ActivityDTO> GetLastTestActivity()
        {
            return (await GetAllTests()).OrderByDescending(x => x.StartTime).FirstOrDefault();
        }

        public async Task<List<ActivityDTO>> GetAllTests()
        {
            return await WithLaps(await _database.Table<Activity>()
                .Where(x => x.ActivityType == ActivityType.RunningTrainingFirstTest || x.ActivityType == ActivityType.RunningTrainingTest)
                .ToListAsync());
        }

        public async Task<List<ActivityDTO>> GetActivitiesHistory()
        {
            return await WithLaps(await _database.Table<Activity>().ToListAsync());
        }

        public async Task<List<ActivityDTO>> GetNotSyncActivities()
        {
            return await WithLaps(await _database.Table<Activity>().Where(x => !x.IsSynced).ToListAsync());
        }

        public Task<int> CountUnsyncActivities()
        {
            return _database.Table<Activity>().Where(x => !x.IsSynced).CountAsync();
        }

        public Task<double> GetCurrentMonthDistance()
        {
            var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            return _database.ExecuteScalarAsync<double>("SELECT TOTAL(TotalDistance) FROM Activity WHERE StartTime >= ? AND StartTime < ?", monthStart, monthStart.AddMonths(1));
        }

        /// <summary>
        /// Removes the synced activities whose server id is no longer in the server's list. A row
        /// without a server id was never on the server; FixCorruptedActivities sends it again.
        /// </summary>
        public async Task DeleteRemoteDeletedActivity(List<int> remoteIds)
        {
            await DeleteActivities(await _database.Table<Activity>().Where(x => x.IsSynced && x.Id != 0 && !remoteIds.Contains(x.Id)).ToListAsync());
        }

        /// <summary>
        /// An activity marked synced without a server id is sent again, and an activity stored
        /// without its point or heart-rate list gets an empty one.
        /// </summary>
        public async Task FixCorruptedActivities()
        {
            await _database.ExecuteAsync("UPDATE Activity SET IsSynced = 0 WHERE IsSynced = 1 AND Id = 0");
            await _database.ExecuteAsync("UPDATE Activity SET LocationPoints = '[]' WHERE LocationPoints IS NULL OR LocationPoints = 'null'");
            await _database.ExecuteAsync("UPDATE Activity SET HeartRates = '[]' WHERE HeartRates IS NULL OR HeartRates = 'null'");
        }

        public Task<List<int>> GetAllRemoteActivitiesIds()
        {
            return _database.QueryScalarsAsync<int>("SELECT Id FROM Activity WHERE IsSynced = 1");
        }

        /// <summary>
        /// Removes the activities with their laps and the user's senior fitness tests.
        /// </summary>
        public async Task DisconnectUser()
        {
            await DeleteActivityInProgress();
            await _database.RunInTransactionAsync(c =>
            {
                c.DeleteAll<Activity>();
                c.DeleteAll<Lap>();
                c.DeleteAll<SeniorFitnessTestFeedbackDTO>();
            });
        }

        #endregion

        #region Fit points

        public async Task<bool> HasRanksLoaded()
        {
            return await _database.Table<FitRankDTO>().CountAsync() > 0;
        }

        public Task InsertAllRanks(List<FitRankDTO> fitRanks)
        {
            return ReplaceAll(fitRanks);
        }

        public Task<List<FitRankDTO>> GetFitRanks()
        {
            return _database.Table<FitRankDTO>().OrderBy(x => x.MinimumFitPoints).ToListAsync();
        }

        /// <summary>
        /// The highest rank reached with these points.
        /// </summary>
        public Task<FitRankDTO> GetCurrentFitRank(int totalFitPoints)
        {
            return _database.Table<FitRankDTO>().Where(x => x.MinimumFitPoints <= totalFitPoints).OrderByDescending(x => x.MinimumFitPoints).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The first rank above these points; null at the top rank.
        /// </summary>
        public Task<FitRankDTO> GetNextFitRank(int totalFitPoints)
        {
            return _database.Table<FitRankDTO>().Where(x => x.MinimumFitPoints > totalFitPoints).OrderBy(x => x.MinimumFitPoints).FirstOrDefaultAsync();
        }

        public Task InsertAllFitPointsDistribution(List<FitPointsDistributionDTO> distribution)
        {
            return ReplaceAll(distribution);
        }

        public Task InsertAllBonusFitPointsDistribution(List<BonusFitPointsDistributionDTO> distribution)
        {
            return ReplaceAll(distribution);
        }

        public Task<List<FitPointsDistributionDTO>> GetAllFitPointsDistribution()
        {
            return _database.Table<FitPointsDistributionDTO>().ToListAsync();
        }

        public Task<List<BonusFitPointsDistributionDTO>> GetAllBonusFitPointsDistribution()
        {
            return _database.Table<BonusFitPointsDistributionDTO>().ToListAsync();
        }

        #endregion

        #region Senior fitness test

        /// <summary>
        /// The test stored for the day of testDate; null when none.
        /// </summary>
        public Task<SeniorFitnessTestFeedbackDTO> GetSeniorFitnessTest(DateTime testDate)
        {
            var day = testDate.Date;
            var nextDay = day.AddDays(1);
            return _database.Table<SeniorFitnessTestFeedbackDTO>().Where(x => x.TestDate >= day && x.TestDate < nextDay).FirstOrDefaultAsync();
        }

        public Task SaveSeniorFitnessTest(SeniorFitnessTestFeedbackDTO test)
        {
            return test.Id == 0 ? _database.InsertAsync(test) : _database.UpdateAsync(test);
        }

        #endregion

        /// <summary>
        /// Fresh reference data replaces the stored rows; a failed download (nothing received)
        /// keeps them.
        /// </summary>
        private Task ReplaceAll<T>(List<T> rows)
        {
            if (rows == null || rows.Count == 0)
                return Task.CompletedTask;

            return _database.RunInTransactionAsync(c =>
            {
                c.DeleteAll<T>();
                c.InsertAll(rows);
            });
        }

        private async Task DeleteActivities(List<Activity> activities)
        {
            foreach (var activity in activities)
            {
                await _database.Table<Lap>().DeleteAsync(x => x.LocalActivityId == activity.LocalId);
                await _database.DeleteAsync(activity);
            }
        }

        /// <summary>
        /// Converts stored activities and attaches their laps in order.
        /// </summary>
        private async Task<List<ActivityDTO>> WithLaps(List<Activity> activities)
        {
            var laps = (await _database.Table<Lap>().ToListAsync()).ToLookup(x => x.LocalActivityId);
            return activities.Select(x =>
            {
                var activity = x.ConvertActivityModelToActivityDTO();
                activity.Laps = laps[x.LocalId].OrderBy(l => l.StartTime).Select(ActivityHelper.ConvertLapModelToLapDTO).ToList();
                return activity;
            }).ToList();
        }

        /// <summary>
        /// Copies the properties of the same name, between a transfer object and its in-progress
        /// row.
        /// </summary>
        private static T Copy<T>(object source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
