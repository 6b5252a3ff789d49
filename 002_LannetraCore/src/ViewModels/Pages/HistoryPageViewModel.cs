/*
 * Loads the locally stored activities, groups them by calendar month with the newest first for a
 * grouped list, and totals the distance for the current month. Pull-to-refresh runs one awaited
 * chain: send pending deletions to the server, apply the server's id list to the local database,
 * repair the database, upload unsynced activities, download remote ones, then rebuild the groups.
 * Each step sets State, Done, Total and Progress, and their setters rebuild StatusText. Loading
 * older months fetches activities from the oldest shown start time, stores them in the background
 * and appends them to the groups on the UI thread.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Pages
{
    public class HistoryPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Month groups shown by the page, each labelled "MMMM yyyy" in the current culture, with
        /// the newest month first and the newest activity first inside each group.
        /// </summary>
        private ObservableCollection<ListActivityDisplayGroup> _activityDTOs;
        private bool _isRefreshing;
        private bool _isLoading;
        private int _done;
        private int _total;
        private double _progress;
        private SyncState _state;
        private string _statusText;
        private double _currentMonthDistance;

        private readonly ActivityRepository activityRepository;
        private ICommand _refreshHistoryCmd;
        private ICommand _showHistoryDetailCmd;
        private ICommand _loadNextMonthCmd;
        /// <summary>
        /// Flat list of everything read from the database, with activities from later next-month
        /// loads appended to its end in fetch order.
        /// </summary>
        public List<ActivityDTO> _tempList;
        /// <summary>
        /// Keeps a second next-month load from starting while one runs. It is cleared when nothing
        /// is shown yet or when a fetch returns activities. After an empty fetch it stays set, so
        /// later calls return at once.
        /// </summary>
        private bool _hasLoadedNext = false;

        public HistoryPageViewModel()
        {
            activityRepository = new ActivityRepository();

            // Loading runs on the thread pool, so the constructor returns before ActivityDTOs is
            // set and the view must handle a null collection at first.
            GenerateHistoryList();
        }

        private void GenerateHistoryList()
        {
            // IsLoading and the other bound properties are set from this background thread.
            Task.Run(async () =>
            {
                IsLoading = true;
                var database = await LocalDatabase.Instance;
                _tempList = await database.GetActivitiesHistory();
                // Sorting before GroupBy fixes the order, because groups follow the order of their
                // first item. An activity on the 3rd and one on the 28th of the same month both
                // get the key for the 1st, and that month's group holds the 28th first.
                var groupByDate = _tempList.OrderByDescending(x => x.StartTime)
                            .GroupBy(x => new DateTime(x.StartTime.Year, x.StartTime.Month, 1));
                if (groupByDate.Count() > 0)
                {
                    // Looks for the group whose key has today's month and year. With no such group
                    // the distance is 0. With no activities at all, this step is skipped and the
                    // previous value stays.
                    var currentMoth = groupByDate.FirstOrDefault(x => x.Key.Month == DateTime.Now.Month && x.Key.Year == DateTime.Now.Year);
                    CurrentMonthDistance = currentMoth?.Sum(x => x.TotalDistance) ?? 0;
                }
                // A new collection replaces the old one instead of being edited, so the binding
                // swaps the whole list.
                ActivityDTOs = new ObservableCollection<ListActivityDisplayGroup>(groupByDate.Select(x => new ListActivityDisplayGroup(x.Key.ToString("MMMM yyyy"), x.ToList())).ToList());

                IsLoading = false;
            });
        }

        public ICommand RefreshHistoryCmd
        {
            get
            {
                // The can-execute check reads IsRefreshing, which a Command does not re-check by
                // itself. RefreshHistory therefore calls ChangeCanExecute each time it changes the
                // flag.
                return _refreshHistoryCmd ?? (_refreshHistoryCmd = new Command(RefreshHistory, () => !IsRefreshing));
            }
        }

        public ICommand ShowHistoryDetailCmd
        {
            get
            {
                // Navigation is blocked while IsBusy. The recap receives copies of the point,
                // heart-rate and lap lists; a list the server sent as null is given empty.
                return _showHistoryDetailCmd ?? (_showHistoryDetailCmd = new Command<ActivityDTO>(PerformShowHistoryDetail, (activity) => !IsBusy));
            }
        }

        public ICommand LoadNextMonthCmd
        {
            get
            {
                // Blocked during navigation or any refresh. IsRefreshing is also set while a
                // next-month load is running.
                return _loadNextMonthCmd ?? (_loadNextMonthCmd = new Command(PerformLoadNextMonth, () => !IsBusy && !IsRefreshing));
            }
        }

        private void PerformLoadNextMonth()
        {
            if (_hasLoadedNext)
            {
                return;
            }

            _hasLoadedNext = true;
            Task.Run(async () =>
            {
                // Groups and their items are newest first, so the last item of the last group is
                // the oldest activity on screen. A null or empty collection gives MinValue, which
                // ends the load.
                DateTime fromDate = ActivityDTOs?.LastOrDefault()?.LastOrDefault()?.StartTime ?? DateTime.MinValue;
                if (fromDate == DateTime.MinValue)
                {
                    _hasLoadedNext = false;
                    return;
                }
                State = SyncState.NextMonth;
                IsRefreshing = true;
                // State is set before IsRefreshing, so the status text already reads NextMonth
                // when the refresh indicator appears.
                var newActivities = await activityRepository.SyncActivitiesFromDate(fromDate);
                if (newActivities == null || newActivities.Count == 0)
                {
                    IsRefreshing = false;
                    return;
                }
                _hasLoadedNext = false;
                // Storing is not awaited. The groups are updated below without waiting for the
                // database writes. Each lap row is linked to the LocalId of its newly inserted
                // session.
                _ = Task.Run(async () =>
                {
                    var database = await LocalDatabase.Instance;
                    foreach (var activity in newActivities)
                    {
                        activity.IsSynced = true;
                        var dbActivity = await database.InsertActivitySession(activity);
                        if (activity.Laps != null && activity.Laps.Count > 0)
                        {
                             await database.InsertLap(activity.Laps.Select(x => ActivityHelper.ConvertLapDTOToLapModel(x, dbActivity.LocalId)).ToList());
                        }
                    }
                });

                // Uses the same month keys as GenerateHistoryList. ToList is needed so the first
                // group can be removed after it is merged.
                var groupByDate = newActivities.OrderByDescending(x => x.StartTime)
                            .GroupBy(x => new DateTime(x.StartTime.Year, x.StartTime.Month, 1)).ToList();


                // Appending to the last shown group only when the first fetched month has the same
                // "MMMM yyyy" label keeps one group per month when the fetch starts partway
                // through a month already on screen. The label depends on the current culture, so
                // both sides must be formatted the same way. The bound groups change on the UI
                // thread only.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (groupByDate.FirstOrDefault().Key.ToString("MMMM yyyy") == ActivityDTOs.LastOrDefault().Name) 
                    {
                        ActivityDTOs.LastOrDefault().AddRange(groupByDate.FirstOrDefault());
                        groupByDate.RemoveAt(0);
                    }
                
                    foreach (var group in groupByDate)
                    {
                        ActivityDTOs.Add(new ListActivityDisplayGroup(group.Key.ToString("MMMM yyyy"), group.OrderByDescending(x => x.StartTime).ToList()));
                    }

                    // Runs on the UI thread after the groups change. IsRefreshing is cleared only
                    // here, so it stays set until the new groups are visible.
                    _tempList.AddRange(newActivities);
                    IsRefreshing = false;
                });
            });
        }

        private void PerformShowHistoryDetail(ActivityDTO activity)
        {
            // The Fits text shows the session's fit points followed by "FITs" only for synced
            // activities. Any other activity gets the not-synced string.
            NavigationService.NavigateToAsync<Modules.Activity.ActivityRecapViewModel>(new Modules.Activity.ActivityRecapViewModelParams
            {
                ActivityService = new Services.ActivityService
                {
                    ActivityLocationPoints = new ObservableCollection<LocationPointDTO>(activity.LocationPoints ?? new List<LocationPointDTO>()),
                    HeartRates = new ObservableCollection<HeartRateDTO>(activity.HeartRates ?? new List<HeartRateDTO>()),
                    Laps = new ObservableCollection<LapDTO>(activity.Laps ?? new List<LapDTO>()),
                    ActivityDuration = activity.TotalDuration,
                    AvgSpeed = activity.AverageSpeed,
                    Distance = activity.TotalDistance,
                    KcalBurned = activity.KiloCalories,
                    MaxHeartRate = activity.MaxHeartRate,
                    AvgHearthRate = activity.AverageHeartRate,
                    Fits = activity?.IsSynced == true ? $"{activity.SessionFitPoints} FITs" : Strings.history_notSynced,
                    Activity = activity
                },
                IsHistory = true
            });
        }

        private async void RefreshHistory()
        {
            // Without internet access, an alert is shown and the flag and command state are reset,
            // in case a pull gesture had already set IsRefreshing.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig()
                {
                    Title = Strings.error,
                    Message = Strings.register_connectivityIssue
                });

                IsRefreshing = false;
                ((Command)RefreshHistoryCmd).ChangeCanExecute();

                return;
            }

            IsRefreshing = true;
            ((Command)RefreshHistoryCmd).ChangeCanExecute();

            // Awaits the whole sync chain, which ends by starting GenerateHistoryList. That reload
            // is not awaited, so IsRefreshing may be cleared before the new groups appear.
            await SyncDeletedLocalyActivities();

            var authRepository = new AuthRepository();
            // The profile is cached and saved only when the call returns a user. A null result
            // keeps the previous profile.
            var currentUser = await authRepository.GetUserInformations();
            if (currentUser != null)
            {
                Context.Instance.CurrentUser = currentUser;
                LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
            }

            IsRefreshing = false;
            ((Command)RefreshHistoryCmd).ChangeCanExecute();
        }

        private async Task SyncDeletedLocalyActivities()
        {
            // Each setter calls HandleEvent, so the counters are reset before State. The Deleting
            // text is then the last one set.
            Done = 0;
            Total = 0;
            Progress = 0;
            State = SyncState.Deleting;
            var activityIdsToDelete = LocalFileStorage.Instance.RetrieveActivityIdToDelete();

            if (activityIdsToDelete != null && activityIdsToDelete.Count > 0)
            {
                var returnedIds = await activityRepository.SendActivityIdsForDelete(activityIdsToDelete);
                // The stored list of pending deletions is replaced by whatever the server
                // returned, so only those ids are kept for the next refresh; a failed call (null)
                // keeps them all.
                LocalFileStorage.Instance.ReplaceActivityIdsToDelete(returnedIds ?? activityIdsToDelete);
            }

            // The refresh moves Progress through fixed points. It reaches 0.1 after the deletions
            // are sent and 0.2 after the remote-deletion step. Uploads move it from 0.2 to 0.6,
            // and downloads move it from 0.6 to 1.
            Progress = 0.1;

            await SyncDeleteRemotelyActivities();
        }

        private async Task SyncDeleteRemotelyActivities()
        {
            var database = await LocalDatabase.Instance;
            var activityIds = await activityRepository.GetActivitiesIdsFromApi();

            if (activityIds != null)
            {
                // Runs only when the id call returns a list. With a null list no local rows are
                // removed and Progress still moves on.
                await Task.Run(() => database.DeleteRemoteDeletedActivity(activityIds));
            }

            Progress = 0.2;

            await database.FixCorruptedActivities();
            await SyncUnsyncActivities();
        }

        private async Task SyncUnsyncActivities(bool shouldSyncSynchedActivities = true)
        {
            var database = await LocalDatabase.Instance;

            var unsyncActivities = await database.GetNotSyncActivities();

            if (unsyncActivities != null && unsyncActivities.Count > 0)
            {
                var doneCounter = 1;
                // Each upload adds an equal share of 0.4. With 4 unsynced activities each adds
                // 0.1, so Progress goes 0.3, 0.4, 0.5, 0.6. Progress is set to 0.6 afterwards
                // anyway, which also covers failed sends and rounding.
                var progress = 0.4 / unsyncActivities.Count;
                Total = unsyncActivities.Count;

                foreach (var activity in unsyncActivities)
                {
                    Done = doneCounter;
                    // Once the server has stored the activity, its local row (found by start time,
                    // as an unsynced activity has no server id) is replaced by one with the server's
                    // Id, fit points and IsSynced = true. A failed send (null) keeps the local row
                    // unsynced, to be sent again at the next refresh.
                    var activityInserted = await activityRepository.SendActivity(JsonConvert.SerializeObject(activity));
                    if (activityInserted != null)
                    {
                        await database.DeleteActivityHistory(activity);
                        activity.Id = activityInserted.Id;
                        activity.SessionFitPoints = activityInserted.SessionFitPoints;
                        activity.IsSynced = true;
                        var dbActivity = await database.InsertActivitySession(activity);
                        if (activity.Laps != null && activity.Laps.Count > 0)
                        {
                            await database.InsertLap(activity.Laps.Select(x => ActivityHelper.ConvertLapDTOToLapModel(x, dbActivity.LocalId)).ToList());
                        }
                    }
                    doneCounter++;
                    Progress += progress;
                }
            }

            Progress = 0.6;

            if (shouldSyncSynchedActivities)
            {
                await SyncSynchedActivities();
            }
            // Runs even when shouldSyncSynchedActivities is false, so the groups are rebuilt from
            // the database after every upload pass.
            GenerateHistoryList();
        }

        private async Task SyncSynchedActivities()
        {
            State = SyncState.Receiving;
            var doneCounter = 1;
            var database = await LocalDatabase.Instance;
            // The remote ids already stored locally go with the download request.
            var existingIds = await Task.Run(() => database.GetAllRemoteActivitiesIds());
            var activities = await activityRepository.SyncActivities(existingIds);

            if (activities != null && activities.Count > 0)
            {
                // Same equal-share scheme as the uploads. With 8 downloaded activities each adds
                // 0.05, moving Progress from 0.6 to 1.
                var progress = 0.4 / activities.Count;
                Total = activities.Count;

                foreach (var activity in activities)
                {
                    Done = doneCounter;
                    activity.IsSynced = true;
                    // Each insert is awaited before the counters move, so Done and Progress count
                    // activities already stored, with their laps linked to the new LocalId.
                    await Task.Run(async () =>
                    {
                        var dbActivity = await database.InsertActivitySession(activity);
                        if (activity.Laps != null && activity.Laps.Count > 0)
                        {
                            await database.InsertLap(activity.Laps.Select(x => ActivityHelper.ConvertLapDTOToLapModel(x, dbActivity.LocalId)).ToList());
                        }
                    });
                    doneCounter++;
                    Progress += progress;
                }
            }

            Progress = 1;
        }

        /// <summary>
        /// Turns State into StatusText and runs on every change to State, Done, Total or Progress.
        /// The Receiving and Sending texts add counts only when Total is not 0, for example "(2/5)"
        /// when Done is 2 and Total is 5. NextMonth uses a fixed literal rather than a Strings
        /// entry. Any other State leaves StatusText unchanged.
        /// </summary>
        private void HandleEvent()
        {
            switch (State)
            {
                case SyncState.Deleting:
                {
                    StatusText = Strings.historic_cleaning;
                    break;
                }
                case SyncState.Receiving:
                {
                    StatusText = Total == 0 ? Strings.historic_receiving : $"{Strings.historic_receiving} ({Done}/{Total})";
                    break;
                }
                case SyncState.Sending:
                {
                    StatusText = Total == 0 ? Strings.historic_sending : $"{Strings.historic_sending} ({Done}/{Total})";
                    break;
                }
                case SyncState.NextMonth:
                {
                    StatusText = "Récupération des anciennes activités";
                    break;
                }
            }
        }

        /// <summary>
        /// These setters raise the notification even when the value has not changed.
        /// </summary>
        public ObservableCollection<ListActivityDisplayGroup> ActivityDTOs { get => _activityDTOs; set { _activityDTOs = value; OnPropertyChanged(nameof(ActivityDTOs)); } }
        public bool IsRefreshing { get => _isRefreshing; set { _isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); } }
        public double CurrentMonthDistance { get => _currentMonthDistance; set { _currentMonthDistance = value; OnPropertyChanged(nameof(CurrentMonthDistance)); } }

        /// <summary>
        /// Done, Total, Progress and State all raise their own notification and then rebuild
        /// StatusText through HandleEvent.
        /// </summary>
        public int Done
        {
            get => _done;
            set
            {
                _done = value;
                OnPropertyChanged(nameof(Done));
                HandleEvent();
            }
        }

        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
                HandleEvent();
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
                HandleEvent();
            }
        }

        public SyncState State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
                HandleEvent();
            }
        }

        public string StatusText
        {
            get => _statusText;
            set { _statusText = value; OnPropertyChanged(nameof(StatusText)); }
        }

        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }


    }

    /// <summary>
    /// One month group for a grouped list. The base constructor copies the given activities into
    /// the group, and Name holds the header label.
    /// </summary>
    public class ListActivityDisplayGroup : List<ActivityDTO>
    {
        public string Name { get; private set; }

        public ListActivityDisplayGroup(string name, List<ActivityDTO> activities) :
            base(activities)
        {
            Name = name;
        }
    }
}
