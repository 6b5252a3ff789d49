/*
 * Drives a free training session. The activity service records location points and elapsed time,
 * and this view model turns them into distance, climb, descent and average speed. It mirrors the
 * service's start, pause and stop state, and on stop it uploads and stores an activity record
 * before navigating on. SessionLocations reads the service's own point collection, so the
 * CollectionChanged handler attached in the constructor sees every point the service adds.
 * Duration and notification subscriptions are made only when Context reports a running activity
 * type. InitializeAsync must receive the SessionActivityType that StopFreeSession later reads.
 */
using System;
using System.Threading.Tasks;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.SessionActivity;
using Lannetra.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Lannetra.Core.Helpers;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace Lannetra.Core.ViewModels.Modules.FreeSession
{
    public class FreeSessionViewModel : BaseViewModel
    {
        /// <summary>
        /// Elapsed time as reported by the service's SessionDurationChanged event; it is also the
        /// divisor for average speed.
        /// </summary>
        TimeSpan _sessionDuration;
        bool _isOutside;
        ObservableListCollection<ActivityParams> _sessionParams;
        FreeSessionActivityStatus _activityStatus;
        bool _isSessionStarted;
        bool _isSessionPaused;

        /// <summary>
        /// Running totals updated per added point: distance in kilometres, elevation in the points'
        /// altitude units, and speed in km per hour.
        /// </summary>
        double _distance;
        double _elevationUp;
        double _elevationDown;
        double _speedAvg;

        SessionActivityType _sessionType;

        /// <summary>
        /// Resolved as DependencyService's global instance, so every FreeSessionViewModel talks to
        /// the same service object.
        /// </summary>
        public readonly ISessionActivityServiceHandler sessionActivityService;
        ActivityRepository activityRepository;
        ActivityDTO _activity;

        #region Binding
        ICommand _startFreeSessionCmd;
        ICommand _pauseFreeSessionCmd;
        ICommand _resumeFreeSessionCmd;
        ICommand _stopFreeSessionCmd;
        ICommand _openOrderableParamsCmd;

        /// <summary>
        /// Both events are raised from the ActivityStatus setter. The status event fires only when
        /// IsOutside is true; the back-button event fires with false for any status except STOPPED.
        /// </summary>
        public event EventHandler<FreeSessionActivityStatus> OnActivitySessionStatusChanged;
        public event EventHandler<bool> HasBackButtonChanged;


        ActivityDTO Activity
        {
            get
            {
                return _activity;
            }
            set
            {
                _activity = value;
                OnPropertyChanged(nameof(Activity));
            }
        }
        #endregion

        string _startSessionButtonTxt = "Commencer";
        ObservableCollection<LocationPointDTO> _sessionLocations = new ObservableCollection<LocationPointDTO>();

        public FreeSessionViewModel()
        {
            Activity = new ActivityDTO()
            {
                AppVersion = VersionTracking.CurrentVersion,
                UserId = Context.Instance.CurrentUser.Id
            };

            // Resolved before SessionLocations is used below, because that property's getter reads
            // from the service.
            sessionActivityService = DependencyService.Get<ISessionActivityServiceHandler>(DependencyFetchTarget.GlobalInstance);
            activityRepository = new ActivityRepository();

            // Read from Context once, at construction; later changes there are not picked up.
            IsOutside = Context.Instance.IsOutside;

            IsSessionStarted = false;
            IsSessionPaused = false;

            // The handler keeps the distance and elevation totals current for each point added
            // after this subscription.
            SessionLocations.CollectionChanged += SessionLocations_CollectionChanged;

            //If a session is currently running => set values acoording to the current session (in case of "restart" of the app of "navigation user in app")
            if (Context.Instance.CurrentActivityType != null)
            {
                // Status is set to STARTED, then the duration handler updates SessionDuration and
                // refreshes the displayed params on every change.
                ActivityStatus = FreeSessionActivityStatus.STARTED;
                sessionActivityService.SessionDurationChanged += (service, sessionDuration) =>
                {
                    SessionDuration = sessionDuration;
                    HandleParams();
                };
                // Without this subscription, pause and stop from the notification would not reach
                // this view model. StopFreeSession removes it again.
                sessionActivityService.NotificationStatusChanged += SessionActivityService_NotificationStatusChanged;
            }
        }

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be a SessionActivityType; any other type makes the cast throw
            // InvalidCastException.
            SessionType = (SessionActivityType)navigationData;

            return base.InitializeAsync(navigationData);
        }

        private void SessionLocations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions count, and only from the second point on, since each step compares
            // the new point with the one before it. The first point alone adds nothing.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems[0] != null && SessionLocations.Count > 1)
            {
                // The item at Count - 2 is taken as the previous point, which assumes the new item
                // was appended at the end. Distance uses the Kalman-filtered coordinates, while
                // elevation uses raw Altitude. Average speed is kilometres over SessionDuration
                // hours: 3 km in 30 minutes gives 6 km/h. With a zero duration the double division
                // yields infinity, or NaN when the distance is also 0.
                LocationPointDTO locationPoint = e.NewItems[0] as LocationPointDTO;

                //if the session wass outside (and GPS was activated)
                if (IsOutside)
                {
                    //calcultae current distance
                    _distance += Location.CalculateDistance(SessionLocations[SessionLocations.Count - 2].LatitudeKalman, SessionLocations[SessionLocations.Count - 2].LongitudeKalman, locationPoint.LatitudeKalman, locationPoint.LongitudeKalman, DistanceUnits.Kilometers);

                    //calculate current elevation
                    if (SessionLocations[SessionLocations.Count - 2].Altitude > locationPoint.Altitude)
                    {
                        // A drop from 120 to 115 adds 5 to _elevationDown; equal altitudes change
                        // neither total.
                        _elevationDown += SessionLocations[SessionLocations.Count - 2].Altitude - locationPoint.Altitude;
                    }
                    else if (SessionLocations[SessionLocations.Count - 2].Altitude < locationPoint.Altitude)
                    {
                        // A rise from 115 to 118 adds 3 to _elevationUp.
                        _elevationUp += locationPoint.Altitude - SessionLocations[SessionLocations.Count - 2].Altitude;
                    }

                    //calculate average speed
                    _speedAvg = _distance / SessionDuration.TotalHours;
                }
            }
        }

        /// <summary>
        /// Commands are created once and cached, so ChangeCanExecute on StartFreeSessionCmd reaches
        /// the instance the view binds to.
        /// </summary>
        public ICommand StartFreeSessionCmd => _startFreeSessionCmd ?? (_startFreeSessionCmd = new Command(StartFreeSession));
        public ICommand PauseFreeSessionCmd => _pauseFreeSessionCmd ?? (_pauseFreeSessionCmd = new Command(PauseFreeSession));
        public ICommand ResumeFreeSessionCmd => _resumeFreeSessionCmd ?? (_resumeFreeSessionCmd = new Command(ResumeFreeSession));
        public ICommand StopFreeSessionCmd => _stopFreeSessionCmd ?? (_stopFreeSessionCmd = new Command(async () => await StopFreeSession()));
        public ICommand OpenOrderableParamsCmd => _openOrderableParamsCmd ?? (_openOrderableParamsCmd = new Command(async () => await OpenOrderableParams()));

        #region Event Handlers
        void StartFreeSession()
        {
        }

        /// <summary>
        /// Pause and resume tell the service first, then set ActivityStatus, which updates the
        /// flags and raises the view events.
        /// </summary>
        void PauseFreeSession()
        {
            sessionActivityService.PauseActivitySession();
            ActivityStatus = FreeSessionActivityStatus.PAUSED;
        }

        void ResumeFreeSession()
        {
            sessionActivityService.ResumeActivitySession();
            ActivityStatus = FreeSessionActivityStatus.STARTED;
        }


        /// <summary>
        /// stopFromNotification is true when the service itself reported the stop, so the service
        /// is not asked to stop again.
        /// </summary>
        async Task StopFreeSession(bool stopFromNotification = false)
        {
            if (!stopFromNotification)
            {
                //stop the current session with data that are not sent to user
                sessionActivityService.StopActivitySession(false);
            }

            ActivityStatus = FreeSessionActivityStatus.STOPPED;

            // This summary is handed as navigation data to the recap page or the indoor form page.
            var sessionData = new FreeSessionData()
            {
                Distance = _distance,
                Duration = SessionDuration,
                ElevationDown = _elevationDown,
                ElevationUp = _elevationUp,
                SpeedAvg = _speedAvg
            };

            // Unsubscribing prevents a later STOPPED notification from running this method again.
            sessionActivityService.NotificationStatusChanged -= SessionActivityService_NotificationStatusChanged;

            //Save activity details (GPS) on server
            ActivityDTO activity = new ActivityDTO()
            {
                AppVersion = Context.Instance.CurrentUser.AppVersion,
                LocationPoints = new List<LocationPointDTO>(SessionLocations),
                StartTime = DateTime.Now - SessionDuration,
                StopTime = DateTime.Now,
                TotalDuration = SessionDuration,
                TotalDistance = _distance,
                ElevationGain = _elevationUp,
                ElevationLoss = _elevationDown,
                AverageSpeed = _speedAvg,
                MaxSpeed = SessionLocations.Count > 0 ? SessionLocations.Max(x => x.Speed) : 0,
                ActivityType = SessionType.ActivityType,
                FieldType = SessionType.Type == ActivitySessionTypeEnum.OUTDOOR ? FieldType.Outdoor : FieldType.Indoor
            };
            // The record derives StartTime by subtracting SessionDuration from the current time.
            // MaxSpeed is 0 when there are no points, since Max throws on an empty sequence.
            // FieldType is Outdoor only for an OUTDOOR session type; this follows SessionType, not
            // IsOutside.
            string serializedActivity = JsonConvert.SerializeObject(activity);
            var result = await activityRepository.SendActivity(serializedActivity);

            // The local insert stores the server's returned activity when it is not null, and
            // otherwise the record built above.
            var localDb = await LocalDatabase.Instance;

            //Save activity in local database
            await localDb.InsertActivitySession(result ?? activity);

            // IsOutside, not SessionType, picks the next page: outdoor goes to the recap and
            // indoor to the indoor form, both receiving sessionData.
            if (IsOutside)
            {
                await NavigationService.NavigateToAsync<FreeSessionRecapViewModel>(sessionData);
            }
            else
            {
                await NavigationService.NavigateToAsync<FreeSessionIndoorFormViewModel>(sessionData);
            }
        }

        //Feed params list with calculated values
        void HandleParams()
        {
            // Each param is matched by key. "speedAvg" and "pace" both get the average speed with
            // two decimals (6.4567 → "6.46"), and "distance" gets the km total. "duration" is
            // formatted from the Hours component, so 1 h 5 min 9 s shows 1:05:09 while whole days
            // are dropped (25 h shows 1:00:00). The heart-rate and speed keys are left unchanged.
            foreach (ActivityParams param in SessionParams)
            {
                switch (param.Key)
                {
                    case "speedAvg":
                        param.Value = _speedAvg.ToString("F2");
                        break;
                    case "pace":
                        param.Value = _speedAvg.ToString("F2");
                        break;
                    case "distance":
                        param.Value = _distance.ToString("F2");
                        break;
                    case "duration":
                        param.Value = SessionDuration.ToString("h\\:mm\\:ss");
                        break;
                    case "bpm":
                        break;
                    case "bpmAvg":
                        break;
                    case "bpmAvg1":
                        break;
                    case "speed":
                        break;
                    default:
                        break;
                }
            }
        }

        async Task OpenOrderableParams()
        {
            // Passes the SessionParams instance itself as navigation data.
            await NavigationService.NavigateToAsync<FreeSessionOrderableParamsViewModel>(SessionParams);
        }

        #endregion

        #region Event
        void SessionActivityService_NotificationStatusChanged(object sender, FreeSessionActivityStatus e)
        {
            // STARTED and PAUSED only mirror the status, while STOPPED runs the full stop path
            // with stopFromNotification set to true.
            switch (e)
            {
                case FreeSessionActivityStatus.STARTED:
                    ActivityStatus = FreeSessionActivityStatus.STARTED;
                    break;
                case FreeSessionActivityStatus.PAUSED:
                    ActivityStatus = FreeSessionActivityStatus.PAUSED;
                    break;
                case FreeSessionActivityStatus.STOPPED:
                    // This call is not awaited: the handler returns while the upload, save and
                    // navigation continue, and an exception there is not observed here.
                    StopFreeSession(true);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Properties

        public ObservableListCollection<ActivityParams> SessionParams
        {
            get
            {
                return _sessionParams;
            }
            set
            {
                _sessionParams = value;
                OnPropertyChanged(nameof(SessionParams));
            }
        }

        public bool IsOutside
        {
            get
            {
                return _isOutside;
            }
            set
            {
                _isOutside = value;
                OnPropertyChanged(nameof(IsOutside));
            }
        }

        public FreeSessionActivityStatus ActivityStatus
        {
            get
            {
                return _activityStatus;
            }
            set
            {
                _activityStatus = value;
                // PAUSED still counts as started. Only STOPPED clears IsSessionStarted, and
                // IsSessionPaused is true for PAUSED alone.
                IsSessionStarted = value != FreeSessionActivityStatus.STOPPED;
                IsSessionPaused = value == FreeSessionActivityStatus.PAUSED;
                (StartFreeSessionCmd as Command).ChangeCanExecute();
                OnPropertyChanged(nameof(ActivityStatus));
                // STOPPED raises no back-button event; every other status reports false.
                if (value != FreeSessionActivityStatus.STOPPED)
                {
                    HasBackButtonChanged?.Invoke(this, false);
                }
                // Listeners receive status events only for outdoor sessions.
                if (IsOutside)
                {
                    OnActivitySessionStatusChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Reads through to sessionActivityService.SessionLocationPoints, the collection the
        /// constructor's CollectionChanged handler is attached to.
        /// </summary>
        public ObservableCollection<LocationPointDTO> SessionLocations
        {
            get
            {
                return sessionActivityService.SessionLocationPoints;
            }
            set
            {
                _sessionLocations = value;
                OnPropertyChanged(nameof(SessionLocations));
            }
        }

        public bool IsSessionStarted
        {
            get
            {
                return _isSessionStarted;
            }
            set
            {
                _isSessionStarted = value;
                OnPropertyChanged(nameof(IsSessionStarted));
            }
        }

        public bool IsSessionPaused
        {
            get
            {
                return _isSessionPaused;
            }
            set
            {
                _isSessionPaused = value;
                OnPropertyChanged(nameof(IsSessionPaused));
            }
        }

        public string StartSessionButtonTxt
        {
            get
            {
                return _startSessionButtonTxt;
            }
            set
            {
                _startSessionButtonTxt = value;
                OnPropertyChanged(nameof(StartSessionButtonTxt));
            }
        }

        /// <summary>
        /// Set from the service's SessionDurationChanged handler; StopFreeSession reads it for the
        /// record's duration and start time.
        /// </summary>
        public TimeSpan SessionDuration
        {
            get
            {
                return _sessionDuration;
            }
            set
            {
                _sessionDuration = value;
                OnPropertyChanged("SessionDuration");
            }
        }

        /// <summary>
        /// Assigned in InitializeAsync; StopFreeSession reads its ActivityType and Type.
        /// </summary>
        public SessionActivityType SessionType
        {
            get
            {
                return _sessionType;
            }

            set
            {
                _sessionType = value;
                OnPropertyChanged("SessionType");
            }
        }
        #endregion
    }
}
