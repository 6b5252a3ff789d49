/*
 * Runs one workout session from countdown to saved result and publishes its live figures to bound
 * views through PropertyChanged and through the display strings in ActivityParams.
 * GenerateActivityParams must run first, because it sets the local database and the display list
 * that most later steps write to; StartActivity then starts a one-second timer and, for outdoor
 * sessions, listens for each GPS point added to the collection it shares with the session service.
 * Each accepted point updates distance, speed, pace and heart rate and is saved to an in-progress
 * record; each timer tick recomputes the duration without pauses and passes it to the voice
 * instructor for the current mode. Pauses and resumes are stored as marker points in that same
 * collection, and every duration calculation reads them back from there. StopActivity builds the
 * final ActivityDTO and calories, uploads it and stores it locally, or, for a race warm-up, resets
 * everything so the real race can start.
 */
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.Kalman;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Services.LocalFileStorage;
using Lannetra.Core.Services.SessionActivity;
using Lannetra.Core.Services.TextToSpeech;
using Lannetra.Core.ViewModels.Modules.Activity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.Services
{
    /// <summary>
    /// Bindable session state: several property setters also write formatted text into the matching
    /// ActivityParams entry, so assigning the property is enough to refresh the on-screen figure.
    /// </summary>
    public class ActivityService : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by HandleStopService from CreateActivity, then replaced in the background by the
        /// copy read back from the local database once it has been stored.
        /// </summary>
        public ActivityDTO Activity { get; set; }

        /// <summary>
        /// Filled by AttemptGeneratePlanAsync with the first-test results that are sent to the
        /// coaching-plan request.
        /// </summary>
        public CoachingPlanRequirementsDTO CoachingPlanRequirements = null;

        /// <summary>
        /// Result of the coaching-plan request made after the first test; it stays false if that
        /// request throws.
        /// </summary>
        public bool IsPlanGenerated = false;

        /// <summary>
        /// Set by HandleTimer when the newest point is more than 30 s old, and cleared by each
        /// added point that passes the iOS and accuracy checks, so the lost-GPS message is spoken
        /// once per outage.
        /// </summary>
        bool _isGpsLost = false;

        /// <summary>
        /// Raised at the end of every timer tick except the ticks that HandleTimer drops as a
        /// repeat of the same whole second.
        /// </summary>
        public event EventHandler<TimeSpan> ActivityDurationChanged;

        /// <summary>
        /// Raised once per countdown second, carrying the value from before the decrement, so
        /// listeners see 10, 9 and so on down to 1.
        /// </summary>
        public event EventHandler<TimeSpan> CountdownTimerChanged;

        /// <summary>
        /// Raised with the Kalman-filtered point, both for running and paused points; points
        /// discarded by the filters in the collection handler never reach it.
        /// </summary>
        public event EventHandler<LocationPointDTO> LocationPointAdded;

        /// <summary>
        /// Raised during the race warm-up reset, before ActivityLocationPoints is cleared, so
        /// listeners can drop their own copies of the route.
        /// </summary>
        public event EventHandler ResetLocationPoints;

        /// <summary>
        /// Raised when the notification reports STOPPED; the session is not stopped here, so a
        /// listener has to call StopActivity.
        /// </summary>
        public event EventHandler StopSessionFromNotification;

        /// <summary>
        /// A new handler instance per ActivityService; its SessionLocationPoints collection is the
        /// same object used as ActivityLocationPoints.
        /// </summary>
        readonly ISessionActivityServiceHandler sessionActivityService;
        readonly ITextToSpeechService textToSpeechService;
        public readonly VoiceInstructorService voiceInstructor;
        readonly BluetoothService BluetoothService;

        /// <summary>
        /// Read once from the "HasCountdown" preference, default true; when set, StartActivity
        /// waits through the spoken ten-second countdown.
        /// </summary>
        readonly bool hasCooldown;
        /// <summary>
        /// Length in seconds of the sliding window HandleInstantSpeed averages over, from the
        /// "SmoothSpeedTime" preference, default 15.
        /// </summary>
        readonly int smoothSpeedTime;
        readonly int smoothGpsRate;
        /// <summary>
        /// True only when a heart-rate device was connected at start; set back to false after the
        /// 80-second outage step in HandleHeartRate, after which no more samples are taken.
        /// </summary>
        bool _shouldPerformHeartRequests = false;
        /// <summary>
        /// Step of the reconnect escalation in HandleHeartRate; any nonzero reading puts it back to
        /// 0.
        /// </summary>
        int _disconnectBluetoothDeviceCount = 0;
        FreeSessionActivityStatus activityStatus;
        ActivityType activityType;
        bool _isOutside;

        /// <summary>
        /// Fires every 1000 ms; it is stopped on pause, started on resume, and replaced by a new
        /// instance when the race warm-up is reset.
        /// </summary>
        Timer _timer;
        /// <summary>
        /// Starts at 10 s and is decremented by HandleCooldown; only the race warm-up reset sets it
        /// back to 10.
        /// </summary>
        TimeSpan CountdownTimer;
        bool _isStarted = false;
        bool _isPaused = false;
        double _distance = 0;
        double _currentExerciceDistance = 0;
        double _currentSpeed = 0;
        TimeSpan _currentExercicePace = new TimeSpan();
        double _avgSpeed = 0;
        double _currentExerciceAvgSpeed = 0;
        double _avgHearthRate = 0;
        double _maxHeartRate = 0;
        string _fits = string.Empty;
        double _kcalBurned = 0;
        string _activityTitle = string.Empty;
        ObservableListCollection<ActivityParams> activityParams;

        TimeSpan activityDuration;
        DateTime activityStartTime;
        TimeSpan activityPace;
        public ActivityViewModelParams ActivityViewModelParams;
        /// <summary>
        /// Whole second of effective duration last handed to the training, first-test or warm-up
        /// handlers; it drops a second tick within the same second and detects jumps of more than
        /// one second.
        /// </summary>
        int _lastOnTimeSecond = 0;
        /// <summary>
        /// Counted each time an added point has no previous point to measure a distance from.
        /// </summary>
        int _missedLocationCount = 0;

        /// <summary>
        /// Assigned in GenerateActivityParams; the heart-rate, lap and location code all write
        /// through it, so that call must finish before the session starts.
        /// </summary>
        private LocalDatabase.LocalDatabase _database;

        /// <summary>
        /// Besides GPS fixes it holds the start-pause and finish-pause markers that PauseActivity
        /// and ResumeActivity append, which every duration calculation reads back.
        /// </summary>
        public ObservableCollection<LocationPointDTO> ActivityLocationPoints;
        public ObservableCollection<HeartRateDTO> HeartRates;
        public ObservableCollection<LapDTO> Laps;

        /// <summary>
        /// Listens for heart-rate changes straight away so bpm_current shows a live value before
        /// the session starts; StartActivity removes that listener.
        /// </summary>
        public ActivityService()
        {
            textToSpeechService = DependencyService.Get<ITextToSpeechService>();
            voiceInstructor = new VoiceInstructorService();
            BluetoothService = BluetoothService.Instance;
            // NewInstance gives this service its own session handler and so its own location
            // collection rather than a shared one.
            sessionActivityService = DependencyService.Get<ISessionActivityServiceHandler>(DependencyFetchTarget.NewInstance);
            ActivityStatus = FreeSessionActivityStatus.NOT_STARTED;
            ActivityLocationPoints = sessionActivityService.SessionLocationPoints;
            _timer = new Timer(1000);
            CountdownTimer = TimeSpan.FromSeconds(10);
            hasCooldown = Preferences.Get("HasCountdown", true);
            smoothSpeedTime = Preferences.Get("SmoothSpeedTime", 15);
            smoothGpsRate = Preferences.Get("GpsRequestRate", 2);
            // ActivityParams is still null here, so the setter's lookup is skipped and only the
            // backing field and PropertyChanged are affected.
            ActivityDuration = new TimeSpan();
            BluetoothService.HearthBeatValueChanged += HandleHeartRateBeforeStartOfSession;
        }

        /// <summary>
        /// Handles pause, resume and stop pressed in the notification; it is attached in
        /// StartActivity and detached in StopActivity. PauseActivity and ResumeActivity set the
        /// status again and also append the pause markers that duration calculations need.
        /// </summary>
        void SessionActivityService_NotificationStatusChanged(object sender, FreeSessionActivityStatus e)
        {
            ActivityStatus = e;

            switch (ActivityStatus)
            {
                case FreeSessionActivityStatus.STARTED:
                    ResumeActivity();
                    break;
                case FreeSessionActivityStatus.PAUSED:
                    PauseActivity();
                    break;
                case FreeSessionActivityStatus.STOPPED:
                    StopSessionFromNotification?.Invoke(this, null);
                    break;
            }
        }

        /// <summary>
        /// Runs only between construction and StartActivity; the null-conditional lookup covers
        /// readings that arrive before GenerateActivityParams has built the list.
        /// </summary>
        void HandleHeartRateBeforeStartOfSession(object sender, int e)
        {
            var activityParam = ActivityParams?.FirstOrDefault(x => x.Key == "bpm_current");

            if (activityParam != null)
            {
                activityParam.Value = e.ToString();
            }
        }

        /// <summary>
        /// Picks the spoken introduction from the first matching case: first the test session, then
        /// the first test, then training, then race. Free sessions match none of them and get no
        /// introduction here. Intensity limits are computed from the first and last training items
        /// before the training, test and race introductions.
        /// </summary>
        public void InitializeTTS()
        {
            DependencyService.Get<ITextToSpeechService>().CancelSpeaking();
            if (ActivityType == ActivityType.RunningTrainingTest)
            {
                voiceInstructor.CalculateIntensityLimits(ActivityViewModelParams.TrainingItems?.FirstOrDefault(), ActivityViewModelParams.TrainingItems?.LastOrDefault());
                voiceInstructor.PresentTestSeance(Context.Instance.CurrentUser.FirstName, ActivityViewModelParams.TrainingItems?.FirstOrDefault());
            }
            else if (ActivityType == ActivityType.RunningTrainingFirstTest)
            {
                voiceInstructor.PresentFirstTest(ActivityViewModelParams.TrainingItems?.FirstOrDefault(x => x.TrainingItemType == ExerciseType.Warmup));
            }
            else if (ActivityViewModelParams.IsTraining)
            {
                voiceInstructor.CalculateIntensityLimits(ActivityViewModelParams.TrainingItems?.FirstOrDefault(), ActivityViewModelParams.TrainingItems?.LastOrDefault());
                voiceInstructor.PresentSeance(Context.Instance.CurrentUser.FirstName, _isOutside ? FieldType.Outdoor : FieldType.Indoor, ActivityViewModelParams.TrainingItems?.ToList(), ActivityType);
            }
            else if (ActivityViewModelParams.IsRace)
            {
                voiceInstructor.CalculateIntensityLimits(ActivityViewModelParams.TrainingItems?.FirstOrDefault(), ActivityViewModelParams.TrainingItems?.LastOrDefault());
                voiceInstructor.PresentRace(Context.Instance.CurrentUser.FirstName, ActivityViewModelParams.RaceParams.RacePredictionTime, ActivityViewModelParams.RaceParams.RaceDistance, ActivityViewModelParams.RaceParams.RaceAvgSpeed, ActivityViewModelParams.RaceParams.WarmupSpeed);
            }
        }

        /// <summary>
        /// Builds the list of figures shown during the session, using the saved order when one
        /// exists and otherwise saving a default list of eight. Names come from resources by key
        /// and every value starts as "-".
        /// </summary>
        public async Task GenerateActivityParams(bool isOutside)
        {
            _isOutside = isOutside;
            sessionActivityService.Initialize(_isOutside);
            _database = await LocalDatabase.LocalDatabase.Instance;
            List<ActivityParams> _activityParams;
            _activityParams = await _database.RetrieveActivityParamsOrder();

            if (_activityParams != null && _activityParams.Count > 0)
            {
                // Outdoor sessions keep every entry; indoor sessions keep only entries whose
                // IsOutside is false. For the default list indoors this leaves duration,
                // bpm_current and bpm_session_avg.
                _activityParams = _activityParams.Where(x => _isOutside || (x.IsOutside == _isOutside))
               .Select(x =>
               {
                   x.Name = Strings.ResourceManager.GetString("session_data_label_" + x.Key);

                   x.Value = "-";
                   return x;


               }).ToList();


                ActivityParams = new ObservableListCollection<ActivityParams>(_activityParams);
                return;

            }

            _activityParams = new List<ActivityParams>()
            {
                new ActivityParams { Key = "duration", Name = Strings.session_data_label_duration,  Value = "-", Order = 0},
                new ActivityParams { Key = "speed_current", Name = Strings.session_data_label_speed_current,  Value = "-", Order = 1 , IsOutside = true},
                new ActivityParams { Key = "distance", Name = Strings.session_data_label_distance,  Value = "-", Order = 2 , IsOutside = true},
                new ActivityParams { Key = "bpm_current", Name = Strings.session_data_label_bpm_current,  Value = "-", Order = 3 },
                new ActivityParams { Key = "bpm_session_avg", Name = Strings.session_data_label_bpm_session_avg,  Value = "-", Order = 4 },
                new ActivityParams { Key = "pace_exercise_avg", Name = Strings.session_data_label_pace_exercise_avg,  Value = "-", Order = 5, IsOutside = true },
                new ActivityParams { Key = "bpm_exercise_avg", Name = Strings.session_data_label_bpm_exercise_avg,  Value = "-", Order = 6, IsOutside = true },
                new ActivityParams { Key = "pace_session_avg", Name = Strings.session_data_label_pace_session_avg,  Value = "-", Order = 7, IsOutside = true }
            };


            // The full unfiltered default list is saved, so the indoor filter never shortens the
            // stored order.
            _database.SaveActivityParamsOrder(_activityParams);

            ActivityParams = new ObservableListCollection<ActivityParams>(_activityParams.Where(x => _isOutside || (x.IsOutside == _isOutside)).ToList());
        }

        /// <summary>
        /// The order matters: the countdown is awaited before the status becomes STARTED and before
        /// activityStartTime is taken, so countdown seconds never count toward the duration. The
        /// timer only starts after the location listener is attached.
        /// </summary>
        public async Task StartActivity()
        {
            BluetoothService.HearthBeatValueChanged -= HandleHeartRateBeforeStartOfSession;
            sessionActivityService.NotificationStatusChanged += SessionActivityService_NotificationStatusChanged;

            textToSpeechService.CancelSpeaking();
            // The session service is started before the countdown, so its location collection can
            // already receive points while the countdown runs.
            sessionActivityService.StartActivitySession();

            if (hasCooldown)
            {
                await HandleCooldown();
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(this, "CooldownEnd");
            }

            if (ActivityType == ActivityType.RunningTrainingFirstTest)
            {
                voiceInstructor.StartingTest();
            }

            ActivityStatus = FreeSessionActivityStatus.STARTED;
            Laps = new ObservableCollection<LapDTO>();
            Laps = new ObservableCollection<LapDTO>();
            // Every timestamp in this class is built from local DateTime.Now ticks with
            // Unspecified kind; DateTime.Subtract compares ticks only, so these values subtract
            // consistently from one another.
            activityStartTime = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);

            if (_isOutside)
            {
                ActivityLocationPoints.CollectionChanged += ActivityLocationPoints_CollectionChanged;
            }

            _timer.Elapsed += HandleTimer;
            _timer.Start();

            // HeartRates is created only here; without a connected device it stays null, and
            // HandleHeartRate returns early because the flag stays false.
            if (BluetoothService.HasDeviceConnected)
            {
                HeartRates = new ObservableCollection<HeartRateDTO>();
                _shouldPerformHeartRequests = true;
            }

            // Removing a training item is how the end of each exercise is reported;
            // TrainingItems_CollectionChanged reacts to those removals.
            if (ActivityViewModelParams.TrainingItems != null)
            {
                ActivityViewModelParams.TrainingItems.CollectionChanged += TrainingItems_CollectionChanged;
            }

            // Three openings: training, first test or a race warm-up with items start the training
            // voice; a null item list gives the welcome message; a race with an empty list starts
            // the race voice.
            if (ActivityViewModelParams.TrainingItems != null && (!ActivityViewModelParams.IsRace || ActivityViewModelParams.TrainingItems.Any()))
            {
                voiceInstructor.StartTraining();
            }
            else if (ActivityViewModelParams.TrainingItems == null)
            {
                textToSpeechService.SpeakAsync(Strings.tracking_welcomeMessage);
            }
            else if (ActivityViewModelParams.IsRace && !ActivityViewModelParams.TrainingItems.Any())
            {
                voiceInstructor.LetsGoRace();
            }
        }

        /// <summary>
        /// Runs on each timer elapse. It first checks for GPS loss, then routes the effective
        /// duration to the handler for the session mode, and finally raises
        /// ActivityDurationChanged.
        /// </summary>
        private void HandleTimer(object sender, ElapsedEventArgs args)
        {
            var now = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);

            if (!_isGpsLost)
            {
                if (ActivityLocationPoints != null && ActivityLocationPoints.Any())
                {
                    var timeElapsedSinceLastLocationPoint = now.Subtract(ActivityLocationPoints.Last().Time);
                    // With no new point for more than 30 s the loss is announced once; _isGpsLost
                    // blocks repeats until an accepted point clears it.
                    if (timeElapsedSinceLastLocationPoint.TotalSeconds > 30)
                    {
                        _isGpsLost = true;
                        textToSpeechService.SpeakAsync(Strings.lostGPS);
                    }
                }
            }

            // Handling Indoor and Outdoor Training
            if (ActivityViewModelParams.IsTraining || ActivityViewModelParams.ActivityType == ActivityType.RunningTrainingFirstTest || (ActivityViewModelParams.IsRace && ActivityViewModelParams.TrainingItems.Any()))
            {
                ActivityDuration = CalculateSessionDuration();
                bool skippedSecond = false;

                // Example: ticks at 12.9 s and 13.4 s give 12 and 13, so the second is handled; a
                // later tick at 13.95 s gives 13 again and returns before ActivityDurationChanged.
                // A jump from 13 to 15 sets skippedSecond.
                if (_lastOnTimeSecond == (int)ActivityDuration.TotalSeconds)
                {
                    return;
                }
                else if (((int)ActivityDuration.TotalSeconds - _lastOnTimeSecond) > 1)
                {
                    skippedSecond = true;
                }

                _lastOnTimeSecond = (int)ActivityDuration.TotalSeconds;
                if (ActivityViewModelParams.IsTraining)
                {
                    HandleTrainingTimer(ActivityDuration, skippedSecond);
                }
                else if (ActivityViewModelParams.IsRace)
                {
                    HandleRaceHeatingTimer(ActivityDuration);
                }
                else
                {
                    HandleFirstTestTimer(ActivityDuration);
                }
            }
            else if (ActivityViewModelParams.IsFreeSession) // Free Session
            {
                ActivityDuration = CalculateSessionDuration();
                HandleFreeSessionTimer(ActivityDuration);
            }
            else if (ActivityViewModelParams.IsRace && !ActivityViewModelParams.TrainingItems.Any()) // RealRace
            {
                ActivityDuration = CalculateSessionDuration();
                voiceInstructor.HandleRealRaceVoiceInstructions(ActivityDuration, Context.Instance.CurrentUser.FirstName, AvgSpeed, CurrentSpeed, ActivityPace);
            }

            ActivityDurationChanged?.Invoke(this, ActivityDuration);
        }

        /// <summary>
        /// Effective duration is wall-clock time since activityStartTime minus every closed pause.
        /// Example: start 10:00:00, pause at 10:05:00, resume at 10:07:00, now 10:10:00 gives 10:00
        /// minus 2:00, so 8:00. A pause not yet resumed has no finish marker and is not subtracted,
        /// but the timer is stopped during it anyway.
        /// </summary>
        private TimeSpan CalculateSessionDuration()
        {
            var totalPausedDuration = new TimeSpan();
            var time = DateTime.Now;
            time = new DateTime(time.Ticks, DateTimeKind.Unspecified);
            var totalDuration = time.Subtract(activityStartTime);

            try
            {
                // The list is a snapshot of the points; any exception while pairing markers is
                // caught, and only the pauses summed before it are subtracted.
                var loc = ActivityLocationPoints.ToList().Where(l => l.LocationPointType == LocationPointType.StartPauseLocationPoint || l.LocationPointType == LocationPointType.FinishPauseLocationPoint).ToList();

                if (loc != null)
                {
                    foreach (var location in loc.Where(p => p.LocationPointType == LocationPointType.StartPauseLocationPoint))
                    {
                        // Each start marker is paired with the first finish marker in list order
                        // whose time is not earlier, which is the resume appended after that
                        // pause.
                        var stopLocation = loc.FirstOrDefault(l => l.Time >= location.Time && l.LocationPointType == LocationPointType.FinishPauseLocationPoint);

                        if (stopLocation != null)
                        {
                            time = stopLocation.Time;
                            totalPausedDuration = totalPausedDuration.Add(time.Subtract(location.Time));
                        }
                    }
                }
            }
            catch
            {
            }

            var currentEffectiveActivityDuration = totalDuration.Subtract(totalPausedDuration);

            // Also sent through MessagingCenter as "TimerUpdate" so listeners outside this service
            // get each computed duration.
            MessagingCenter.Send(this, "TimerUpdate", currentEffectiveActivityDuration);

            return currentEffectiveActivityDuration;
        }

        /// <summary>
        /// Samples the heart-rate sensor once. Outdoors it is called for each running location
        /// point, indoors for free sessions on even seconds. A zero reading drives the reconnect
        /// escalation; any other reading is recorded, shown and saved.
        /// </summary>
        private void HandleHeartRate()
        {
            if (!_shouldPerformHeartRequests)
            {
                return;
            }
            else if (BluetoothService.HeartBeatValue == 0)
            {
                var recordedHeartRates = HeartRates.ToList();
                var lastRecordedHeartRate = recordedHeartRates.LastOrDefault();
                var timeElapsedSinceLastHeartRateRecorded = DateTime.Now.Subtract(lastRecordedHeartRate?.Time ?? activityStartTime);

                // Escalating recovery while the sensor reports 0, measured from the last recorded
                // sample, or from the start when none is recorded yet. Reconnect after 10 s, then
                // after 20 s and 40 s with a spoken warning each time. After 80 s, sampling stops
                // for the rest of the session.
                switch (_disconnectBluetoothDeviceCount)
                {
                    case 0:
                        if (timeElapsedSinceLastHeartRateRecorded.TotalSeconds > 10)
                        {
                            _disconnectBluetoothDeviceCount++;
                            BluetoothService.ConnectToLastDevice();
                        }
                        break;
                    case 1:
                        if (timeElapsedSinceLastHeartRateRecorded.TotalSeconds > 20)
                        {
                            _disconnectBluetoothDeviceCount++;
                            voiceInstructor.HrLost();
                            BluetoothService.ConnectToLastDevice();
                        }
                        break;
                    case 2:
                        if (timeElapsedSinceLastHeartRateRecorded.TotalSeconds > 40)
                        {
                            _disconnectBluetoothDeviceCount++;
                            voiceInstructor.HrLost();
                            BluetoothService.ConnectToLastDevice();
                        }
                        break;
                    default:
                        if (timeElapsedSinceLastHeartRateRecorded.TotalSeconds > 80)
                        {
                            _shouldPerformHeartRequests = false;
                            HeartRates = null;
                            ActivityParams.FirstOrDefault(x => x.Key == "bpm_current").Value = "-";
                            ActivityParams.FirstOrDefault(x => x.Key == "bpm_session_avg").Value = "-";
                        }
                        break;
                }
            }
            else
            {
                // A nonzero reading is stored with its own timestamp; CreateNewLap later averages
                // the samples whose timestamps fall inside each lap.
                var heartRate = new HeartRateDTO()
                {
                    HeartRate = BluetoothService.HeartBeatValue,
                    Time = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified)
                };
                HeartRates.Add(heartRate);

                ActivityParams.FirstOrDefault(x => x.Key == "bpm_current").Value = BluetoothService.HeartBeatValue.ToString();
                // The session average is truncated, not rounded: samples 140, 150 and 155 average
                // 148.33 and show as 148.
                ActivityParams.FirstOrDefault(x => x.Key == "bpm_session_avg").Value = ((int)HeartRates.Average(x => x.HeartRate)).ToString();

                _disconnectBluetoothDeviceCount = 0;

                // Saved to the in-progress record on a pool thread, so the sensor path does not
                // wait for the database.
                Task.Run(() => _database.InsertHeartRateInProgress(heartRate));
            }
        }

        /// <summary>
        /// The timer is stopped first, so no tick runs during the pause. The start-pause marker
        /// copies the last point's coordinates, so its distance from that point is about zero. The
        /// status changes only after Add, so the collection handler sees this marker while the
        /// status is still STARTED.
        /// </summary>
        public void PauseActivity()
        {
            _timer.Stop();
            sessionActivityService.PauseActivitySession();

            var location = new LocationPointDTO
            {
                LocationPointType = LocationPointType.StartPauseLocationPoint,
                Time = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified)
            };
            if (ActivityLocationPoints.Any())
            {
                location.Latitude = ActivityLocationPoints.Last().Latitude;
                location.Longitude = ActivityLocationPoints.Last().Longitude;
                location.Altitude = ActivityLocationPoints.Last().Altitude;
            }
            ActivityLocationPoints.Add(location);
            ActivityStatus = FreeSessionActivityStatus.PAUSED;
        }

        /// <summary>
        /// Restarts the timer and appends the finish-pause marker that closes the pause in every
        /// duration sum. The status is set after Add, so the collection handler sees this marker
        /// while still PAUSED and marks it as a pause point.
        /// </summary>
        public void ResumeActivity()
        {
            _timer.Start();
            sessionActivityService.ResumeActivitySession();

            var location = new LocationPointDTO { LocationPointType = LocationPointType.FinishPauseLocationPoint, Time = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified) };
            if (ActivityLocationPoints.Any())
            {
                location.Latitude = ActivityLocationPoints.Last().Latitude;
                location.Longitude = ActivityLocationPoints.Last().Longitude;
                location.Altitude = ActivityLocationPoints.Last().Altitude;
            }
            ActivityLocationPoints.Add(location);
            ActivityStatus = FreeSessionActivityStatus.STARTED;
        }

        /// <summary>
        /// Detaches the timer and notification listeners, then takes one of three paths: a race
        /// warm-up goes to the reset for the real race, a real race speaks its summary and is
        /// saved, and every other session is saved, with a training first marked done in the stored
        /// coaching plan.
        /// </summary>
        public async Task StopActivity(bool isFreeIndoorSession = false)
        {
            _timer.Stop();
            _timer.Dispose();
            _timer.Elapsed -= HandleTimer;
            sessionActivityService.NotificationStatusChanged -= SessionActivityService_NotificationStatusChanged;

            if (ActivityViewModelParams.TrainingItems != null)
            {
                ActivityViewModelParams.TrainingItems.CollectionChanged -= TrainingItems_CollectionChanged;
            }

            // The warm-up still holds items, or has just been reset by the removal of its last
            // one; the race itself, started after that reset, has none.
            if (ActivityViewModelParams.IsRace && (ActivityViewModelParams.TrainingItems.Any() || !IsStarted))
            {
                await TerminateRaceHeatingActivity();
            }
            else if (ActivityViewModelParams.IsRace)
            {
                TerminateRace();
            }
            else
            {
                if (ActivityViewModelParams.IsTraining)
                {
                    // The whole coaching plan is loaded, every training whose Id matches is marked
                    // done, and the plan is written back.
                    var subCycleDTO = LocalFileStorage.LocalFileStorage.Instance.LoadCoachingPlan();
                    foreach (var tr in subCycleDTO.Trainings)
                    {
                        if (tr.Id == ActivityViewModelParams.TrainingId)
                        {
                            tr.IsDone = true;
                        }
                    }
                    LocalFileStorage.LocalFileStorage.Instance.SaveCoachingPlan(subCycleDTO);
                }
                await HandleStopService(isFreeIndoorSession);
            }
        }


        /// <summary>
        /// Only outdoor sessions attached this listener in StartActivity, so only they detach it.
        /// </summary>
        private void Unsubcscribe()
        {
            if (_isOutside)
            {
                ActivityLocationPoints.CollectionChanged -= ActivityLocationPoints_CollectionChanged;
            }
        }

        /// <summary>
        /// The final figures are computed synchronously so the caller can show them at once; upload
        /// and local storage then continue on a pool thread. With isFreeIndoorSession the method
        /// returns before that, so nothing is sent or stored and the in-progress record is kept.
        /// </summary>
        private async Task HandleStopService(bool isFreeIndoorSession = false)
        {
            sessionActivityService.StopActivitySession(false);
            Unsubcscribe();
            ActivityStatus = FreeSessionActivityStatus.STOPPED;
            // Average speed in km/h over the effective duration: 5 km in 0.5 h gives 10 km/h.
            AvgSpeed = Distance / ActivityDuration.TotalHours;
            Activity = CreateActivity();
            AvgHearthRate = Activity.AverageHeartRate;
            MaxHeartRate = Activity.MaxHeartRate;
            // CalculateCalories may already write KiloCalories for some activity types; it is
            // written again here so every type carries the value.
            KcalBurned = CalculateCalories(Activity, Context.Instance.CurrentUser.Weight);
            Activity.KiloCalories = KcalBurned;

            if (isFreeIndoorSession)
            {
                return;
            }

            Task.Run(async () =>
            {
                // Records the last step that finished, so the crash log shows where the background
                // work stopped: a failure inside InsertActivitySession logs code 4.
                int errorCode = 0;
                try
                {
                    ActivityRepository activityRepository = new ActivityRepository();
                    var activityJson = JsonConvert.SerializeObject(Activity);
                    errorCode = 1;
                    var returnedActivity = await activityRepository.SendActivity(activityJson);
                    errorCode = 2;
                    if (returnedActivity != null)
                    {
                        returnedActivity.IsSynced = true;
                        errorCode = 3;
                    }

                    // When the upload returns nothing, the local Activity is stored instead and
                    // keeps IsSynced false.
                    var dealingActivity = returnedActivity ?? Activity;

                    dealingActivity.LocationPoints = ActivityLocationPoints != null ? new List<LocationPointDTO>(ActivityLocationPoints) : new List<LocationPointDTO>();
                    dealingActivity.HeartRates = HeartRates != null ? new List<HeartRateDTO>(HeartRates) : new List<HeartRateDTO>();
                    errorCode = 4;

                    LocalDatabase.LocalDatabase database = await LocalDatabase.LocalDatabase.Instance;

                    // The stored record supplies the LocalId that each lap is linked to before the
                    // laps are inserted.
                    var dbActivity = await database.InsertActivitySession(dealingActivity);
                    errorCode = 5;
                    if (Activity.Laps != null && Activity.Laps.Count > 0)
                    {
                        await database.InsertLap(Activity.Laps.Select(x => x.ConvertLapDTOToLapModel(dbActivity.LocalId)).ToList());
                        errorCode = 6;
                    }
                    // Activity is replaced by the stored copy, then laps and heart rates are
                    // attached again from the live collections, with paces of a day or more set to
                    // zero as in CreateActivity.
                    Activity = dbActivity.ConvertActivityModelToActivityDTO();
                    errorCode = 7;
                    Activity.Laps = Laps != null && Laps.Count > 0 ? Laps.Select(x =>
                    {
                        if (x.Pace.TotalDays >= 1)
                        {
                            x.Pace = new TimeSpan(0);
                        }

                        return x;
                    }).ToList() : new List<LapDTO>();

                    errorCode = 8;
                    Activity.HeartRates = HeartRates != null ? new List<HeartRateDTO>(HeartRates) : new List<HeartRateDTO>();
                    errorCode = 9;
                    // Synced sessions show the server's FIT count, for example "42 FITs";
                    // otherwise the not-synced text is shown.
                    Fits = ((returnedActivity != null ? returnedActivity.IsSynced : false)
                        ? string.Format("{0} FITs", returnedActivity.SessionFitPoints)
                        : Strings.history_notSynced);
                    errorCode = 10;
                    // The in-progress record is deleted only after every earlier step succeeded;
                    // any exception before this point leaves it in place.
                    _database.DeleteActivityInProgress();
                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILogging>().LogCrash(ex, $"Service Error code: {errorCode}");
                }
            });
        }

        /// <summary>
        /// Snapshot of the session: StopTime is the start plus the effective duration, so it
        /// excludes pauses and is not the wall-clock end. A null Laps gives null laps, and a null
        /// HeartRates gives an empty list with both heart-rate figures 0.
        /// </summary>
        public ActivityDTO CreateActivity()
        {
            var activity = new ActivityDTO
            {
                LocationPoints = ActivityLocationPoints != null ? new List<LocationPointDTO>(ActivityLocationPoints) : null,
                Laps = Laps?.Select(x =>
                {
                    if (x.Pace.TotalDays >= 1)
                    {
                        x.Pace = new TimeSpan(0);
                    }
                    return x;
                })?.ToList(),
                HeartRates = HeartRates != null ? new List<HeartRateDTO>(HeartRates) : new List<HeartRateDTO>(),
                StartTime = activityStartTime,
                StopTime = activityStartTime + ActivityDuration,
                TotalDuration = ActivityDuration,
                TotalDistance = Distance,
                ElevationGain = 0,
                ElevationLoss = 0,
                AverageSpeed = AvgSpeed,
                MaxSpeed = ActivityLocationPoints != null && ActivityLocationPoints.Count > 0 ? ActivityLocationPoints.Max(x => x.Speed) : 0,
                ActivityType = ActivityType,
                FieldType = _isOutside ? FieldType.Outdoor : FieldType.Indoor,
                UserId = Context.Instance.CurrentUser.Id,
                AppVersion = VersionTracking.CurrentVersion,
                AverageHeartRate = HeartRates != null && HeartRates.Count > 0 ? (int)HeartRates.Average(x => x.HeartRate) : 0,
                MaxHeartRate = HeartRates != null && HeartRates.Count > 0 ? HeartRates.Max(x => x.HeartRate) : 0,
                TrainingId = TrainingId,
                Pace = ActivityPace.TotalDays >= 1 ? new TimeSpan(0) : ActivityPace
            };

            return activity;
        }

        /// <summary>
        /// Runs for every change to the shared location collection and is the whole per-point
        /// pipeline: sampling and accuracy filters, distance from the previous point, Kalman
        /// smoothing, then either pause tagging or the updates to distance, speed, pace and heart
        /// rate plus saving the progress.
        /// </summary>
        private void ActivityLocationPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                return;
            }
            else if (Device.RuntimePlatform == Device.iOS && e.NewItems != null && e.NewItems.Count == 1)
            {
                // On iOS, single points added while the duration's seconds are odd are removed.
                // The Remove raises another change event, which the Remove action check at the top
                // of this handler ignores.
                if (ActivityDuration.Seconds % 2 != 0)
                {
                    var iosLocationPoint = (LocationPointDTO)e.NewItems[0];
                    ActivityLocationPoints.Remove(iosLocationPoint);
                    return;
                }
            }

            if (e.NewItems != null && e.NewItems.Count == 1)
            {
                // Discard locations with horizontal accuracy in meters of 100 or greater
                var locationPointToRemove = (LocationPointDTO)e.NewItems[0];


                if (locationPointToRemove.HorizontalAccuracy >= 100)
                {
                    ActivityLocationPoints.Remove(locationPointToRemove);
                    return;
                }
            }

            _isGpsLost = false;
            // The new point is the last item, so the one before it is the previous fix; with fewer
            // than two items there is nothing to measure from.
            var locationPoint = ActivityLocationPoints.Count >= 2 ? ActivityLocationPoints[ActivityLocationPoints.Count - 2] : null;
            LocationPointDTO addedLocationPoint = e.NewItems?.Count == 1 ? (LocationPointDTO)e.NewItems[0] : null;

            // The first point of a session stays in the collection but adds no distance and
            // updates no statistics.
            if (locationPoint == null || addedLocationPoint == null)
            {
                _missedLocationCount++;
                if (locationPoint != null && addedLocationPoint != null)
                {
                    ActivityLocationPoints.Remove(addedLocationPoint);
                }
                return;
            }

            // Distance in kilometres between the raw coordinates of the previous and new points.
            var distance = ActivityHelper.Distance(locationPoint.Latitude, locationPoint.Longitude, addedLocationPoint.Latitude, addedLocationPoint.Longitude, DistanceUnits.Kilometers);

            // This will happen if there is no previous location to calculate the distance (e.g. GPS was turned off and turned on again)
            if (double.IsNaN(distance))
            {
                ActivityLocationPoints.Remove(addedLocationPoint);
                return;
            }

            // Distance above uses the raw positions; the smoothed point is what is tagged, saved
            // and passed to LocationPointAdded.
            addedLocationPoint = KalmanFilter.ApplyKalmanFilter(locationPoint, addedLocationPoint);

            // Pause location points
            if (ActivityStatus == FreeSessionActivityStatus.PAUSED)
            {
                addedLocationPoint.IsPause = true;

                if (addedLocationPoint.LocationPointType != LocationPointType.FinishPauseLocationPoint
                    && addedLocationPoint.LocationPointType != LocationPointType.StartPauseLocationPoint)
                {
                    addedLocationPoint.LocationPointType = LocationPointType.PauseLocationPoint;
                }
            }
            else
            {
                // Distance is added to both the session total and the current exercise total
                // before the handlers run, because HandleDistance, HandleAverageSpeed and
                // HandleAveragePace read the updated totals.
                Distance += distance;
                CurrentExerciceDistance += distance;

                HandleHeartRate();
                HandleDistance();

                HandleInstantSpeed();
                HandleAverageSpeed();
                HandleAveragePace();

                // Set after HandleInstantSpeed so each point stores the smoothed speed at its
                // arrival; a NaN speed is stored as 0.
                addedLocationPoint.Speed = !double.IsNaN(CurrentSpeed) ? CurrentSpeed : 0;

                // The point and a progress snapshot of the session are saved on a pool thread.
                Task.Run(() =>
                {
                    _database.InsertLocationPointInProgress(addedLocationPoint);

                    _database.UpdateActivityInProgress(new ActivityDTO
                    {
                        TrainingId = 0,
                        ActivityType = ActivityViewModelParams.ActivityType,
                        FieldType = ActivityViewModelParams.IsOutside ? FieldType.Outdoor : FieldType.Indoor,
                        StartTime = activityStartTime,
                        StopTime = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified),
                        TotalDistance = Distance,
                        TotalDuration = ActivityDuration,
                        AverageHeartRate = HeartRates?.Average(x => x.HeartRate) ?? 0,
                        AverageSpeed = AvgSpeed,
                        IsSynced = false,
                        ActivityPictureUri = string.Empty,
                        ElevationGain = 0,
                        ElevationLoss = 0,
                        KiloCalories = 0,
                        MaxHeartRate = HeartRates?.Max(x => x.HeartRate) ?? 0,
                        MaxSpeed = ActivityLocationPoints?.Max(x => x.Speed) ?? 0,
                        Mood = Mood.Disgusted,
                        Pace = ActivityPace,
                        AppVersion = VersionTracking.CurrentVersion,
                        Difficulty = 0
                    });
                });
            }

            LocationPointAdded?.Invoke(this, addedLocationPoint);
        }

        /// <summary>
        /// Averages are left unchanged until at least 0.01 km is covered. The exercise average
        /// divides exercise distance by the time since the last lap ended, or since the start, with
        /// pauses removed: 1.2 km in 6 minutes, 0.1 h, gives 12 km/h. Exceptions are caught and
        /// leave both averages as they were.
        /// </summary>
        private void HandleAverageSpeed()
        {
            try
            {
                if (Distance >= 0.01)
                {
                    AvgSpeed = Distance / ActivityDuration.TotalHours;
                }
                if (CurrentExerciceDistance >= 0.01)
                {
                    var currentLapDuration = Laps.Any() ? CalculateLapDuration(Laps.LastOrDefault().StopTime) : CalculateLapDuration(activityStartTime);
                    CurrentExerciceAvgSpeed = CurrentExerciceDistance / currentLapDuration.TotalHours;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only removals count: the first remaining item is the current exercise. In a race, an
        /// empty list ends the warm-up and resets for the real race, otherwise the next warm-up
        /// item is announced. In training the limits are recomputed and the switch announced; in
        /// the first test the next item is announced.
        /// </summary>
        private void TrainingItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (ActivityViewModelParams.IsRace)
                {
                    if (!ActivityViewModelParams.TrainingItems.Any())
                    {
                        TerminateRaceHeatingActivity();
                    }
                    else
                    {
                        voiceInstructor.HandleRaceHeatingExerciseSwitch(ActivityViewModelParams.TrainingItems.FirstOrDefault());
                    }
                }
                else if (ActivityViewModelParams.IsTraining && ActivityViewModelParams.TrainingItems.Any())
                {
                    voiceInstructor.CalculateIntensityLimits(ActivityViewModelParams.TrainingItems.FirstOrDefault(), ActivityViewModelParams.TrainingItems.LastOrDefault());
                    voiceInstructor.SwitchExercise(Context.Instance.CurrentUser.FirstName, ActivityViewModelParams.TrainingItems.ToList(), ActivityType, ActivityViewModelParams.IsOutside ? FieldType.Outdoor : FieldType.Indoor);
                }
                else if (ActivityType == ActivityType.RunningTrainingFirstTest)
                {
                    voiceInstructor.SwitchFirstTestExercise(ActivityViewModelParams.TrainingItems.FirstOrDefault());
                    // Reaching the regeneration item of the first test starts plan generation
                    // without waiting for it to finish.
                    if (ActivityViewModelParams.TrainingItems.FirstOrDefault()?.TrainingItemType == ExerciseType.RunningRegeneration)
                    {
                        AttemptGeneratePlanAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Builds the first-test requirements from the twentieth lap, which must exist; any
        /// exception, including a missing lap, is caught and no plan is requested.
        /// </summary>
        private async Task AttemptGeneratePlanAsync()
        {
            try
            {
                var requirements = ActivityViewModelParams.Requirements;
                requirements.TestDistance = Laps[19].TotalDistance;
                if (HeartRates != null && HeartRates.Count > 0)
                {
                    requirements.TestMaximumHeartRate = Laps[19].MaxHeartRate;
                    requirements.TestAverageHeartRate = Laps[19].AverageHeartRate;
                }
                else
                {
                    // Without heart-rate data the maximum comes from the year difference alone: a
                    // man with a year difference of 30 gets 220 - 30 = 190 and an average of 180;
                    // a woman gets 226 - 30 = 196 and an average of 186.
                    requirements.TestMaximumHeartRate = (Context.Instance.CurrentUser.Gender == Gender.Male ? 220 : 226) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
                    requirements.TestAverageHeartRate = requirements.TestMaximumHeartRate - 10;
                }

                CoachingPlanRequirements = requirements;
                // The requirements are saved before the request and cleared only when a plan is
                // generated, so a failed request leaves them stored. HasCoachingPlan is saved
                // either way.
                LocalFileStorage.LocalFileStorage.Instance.SaveFirstStressTest(CoachingPlanRequirements);

                var repo = new CoachingPlanRepository();
                IsPlanGenerated = await repo.GenerateCoachingPlan(CoachingPlanRequirements);

                Context.Instance.CurrentUser.HasCoachingPlan = IsPlanGenerated;
                LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
                if (IsPlanGenerated)
                {
                    LocalFileStorage.LocalFileStorage.Instance.SaveFirstStressTest(null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Chooses the per-kilometre spoken feedback: free sessions (no items), training, or a real
        /// race (race with no items). A race warm-up and the first test match no case and get none.
        /// </summary>
        private void HandleDistance()
        {
            if (ActivityViewModelParams.TrainingItems == null)
            {
                voiceInstructor.UpdateLastKmFeedbackFreeSession(Distance, AvgSpeed, ActivityDuration, ActivityType);
            }
            else if (ActivityViewModelParams.IsTraining)
            {
                voiceInstructor.UpdateLastKmFeedback(ActivityViewModelParams.TrainingItems.ToList(), ActivityType, Distance, ActivityDuration);
            }
            else if (ActivityViewModelParams.IsRace && !ActivityViewModelParams.TrainingItems.Any())
            {
                voiceInstructor.UpdateLastKmRaceFeedback(ActivityViewModelParams.RaceParams.RaceDistance, Distance, AvgSpeed);
            }
        }

        /// <summary>
        /// Current speed is the sum of the smoothed segment lengths inside a recent time window
        /// divided by the time between the window's first and last points. Example: 0.05 km across
        /// 15 s is 0.05 / (15/3600), so 12 km/h.
        /// </summary>
        private void HandleInstantSpeed()
        {
            if (ActivityLocationPoints != null && ActivityLocationPoints.Count > 1)
            {
                double positiveSpeed = 0;

                var locationPoints = ActivityLocationPoints.ToList();

                if (!ActivityViewModelParams.IsFreeSession && ActivityViewModelParams.TrainingItems.Any())
                {
                    // In training and test sessions, the time left in the current exercise is the
                    // item's duration minus the time since the last lap ended, or since the start.
                    var currentExerciseDuration = ActivityViewModelParams.TrainingItems.FirstOrDefault().Duration - (Laps.Any()
                        ? DateTime.Now.Subtract(Laps.LastOrDefault().StopTime)
                        : DateTime.Now.Subtract(activityStartTime));

                    // When less than the smoothing time is left in the exercise, the window
                    // shrinks to the time left: with 10 s left of a 60 s item, only points from
                    // the last 10 s are used.
                    if (currentExerciseDuration.TotalSeconds < smoothSpeedTime)
                    {
                        locationPoints = ActivityLocationPoints.Where(a => a.Time >= DateTime.Now.AddSeconds((int)-currentExerciseDuration.TotalSeconds)).ToList();
                    }
                    else
                    {
                        locationPoints = ActivityLocationPoints.Where(a => a.Time >= DateTime.Now.AddSeconds(-smoothSpeedTime)).ToList();
                    }
                }
                else
                {
                    var smoothMinTime = DateTime.Now.AddSeconds(-smoothSpeedTime);
                    locationPoints = ActivityLocationPoints.Where(a => a.Time >= smoothMinTime).ToList();
                }

                if (locationPoints.Count > 1)
                {
                    var timeFirstLastLocSpan = locationPoints.LastOrDefault().Time.Subtract(locationPoints.FirstOrDefault().Time);

                    for (int i = 0; i < locationPoints.Count - 1; i++)
                    {
                        positiveSpeed += ActivityHelper.Distance(locationPoints[i].LatitudeKalman, locationPoints[i].LongitudeKalman, locationPoints[i + 1].LatitudeKalman, locationPoints[i + 1].LongitudeKalman, DistanceUnits.Kilometers);
                    }

                    // With one point, or no movement, in the window the speed is 0, so a stop
                    // shows 0 once the window has passed.
                    CurrentSpeed = positiveSpeed > 0 ? positiveSpeed / timeFirstLastLocSpan.TotalHours : 0;
                }
                else
                {
                    CurrentSpeed = 0;
                }

                var speedparam = ActivityParams.FirstOrDefault(x => x.Key == "speed_current");
                if (speedparam != null)
                {
                    speedparam.Value = CurrentSpeed.ToString("F2");
                }
            }
        }

        /// <summary>
        /// Pace is minutes per kilometre: 25 minutes over 5 km gives 5:00. With zero distance the
        /// division gives infinity or NaN, and the check keeps the previous pace.
        /// </summary>
        private void HandleAveragePace()
        {
            double averageMinutes = ActivityDuration.TotalMinutes / Distance;
            if (!(double.IsInfinity(averageMinutes) || double.IsNaN(averageMinutes)))
            {
                ActivityPace = TimeSpan.FromMinutes(averageMinutes);
            }

            // The exercise pace uses the same lap duration as HandleAverageSpeed, with pauses
            // removed, divided by the current exercise distance.
            var currentLapDuration = Laps.Any() ? CalculateLapDuration(Laps.LastOrDefault().StopTime) : CalculateLapDuration(activityStartTime);
            averageMinutes = currentLapDuration.TotalMinutes / CurrentExerciceDistance;
            if (!(double.IsInfinity(averageMinutes) || double.IsNaN(averageMinutes)))
            {
                CurrentExercicePace = TimeSpan.FromMinutes(averageMinutes);
            }
        }

        /// <summary>
        /// Speaks the race summary from the target distance and the covered figures, then saves the
        /// session through HandleStopService.
        /// </summary>
        private void TerminateRace()
        {
            voiceInstructor.TerminateRaceFeedback(ActivityViewModelParams.RaceParams.RaceDistance, Distance, ActivityDuration, ActivityPace);
            HandleStopService();
        }

        /// <summary>
        /// Ends the race warm-up without saving it and sets everything up for the real race. The
        /// status goes back to NOT_STARTED, the figures are zeroed through their setters so the
        /// display follows, and the items, points and heart rates are cleared. Laps are kept.
        /// </summary>
        private async Task TerminateRaceHeatingActivity()
        {
            Unsubcscribe();
            sessionActivityService.StopActivitySession(false);

            ActivityStatus = FreeSessionActivityStatus.NOT_STARTED;
            CountdownTimer = TimeSpan.FromSeconds(10);
            ActivityDuration = new TimeSpan();
            IsStarted = false;
            IsPaused = false;
            Distance = 0;
            CurrentExerciceDistance = 0;
            CurrentSpeed = 0;
            AvgSpeed = 0;
            AvgHearthRate = 0;
            MaxHeartRate = 0;

            ActivityViewModelParams.TrainingItems?.Clear();
            ResetLocationPoints?.Invoke(this, null);
            ActivityLocationPoints?.Clear();
            HeartRates?.Clear();

            // The display list is rebuilt as outdoor regardless of the warm-up's field type, so
            // every outdoor figure appears for the race.
            await GenerateActivityParams(true);

            voiceInstructor.PresentRealRace();
            // The items were just cleared, so a RunningRace type now gets the race title instead
            // of the training-run one.
            GenerateActivityTitle(ActivityType, _isOutside);
            // A warm-up ended by the removal of its last item comes here without StopActivity, so
            // the warm-up's timer is released here. StartActivity attaches HandleTimer to whatever
            // _timer holds, so this new one drives the real race.
            _timer.Stop();
            _timer.Elapsed -= HandleTimer;
            _timer.Dispose();
            _timer = new Timer(1000);

            Task.Run(() =>
            {
                _database.DeleteActivityInProgress();
            });
        }

        /// <summary>
        /// The time left in the current warm-up item is the finished lap durations plus the current
        /// item's duration, minus the effective duration. Example: 300 s of laps, a 120 s item and
        /// 350 s elapsed give 70 s left.
        /// </summary>
        private void HandleRaceHeatingTimer(TimeSpan time)
        {
            var elapsedTime = new TimeSpan(Laps?.Sum(x => x.TotalDuration.Ticks) ?? 0) + (ActivityViewModelParams.TrainingItems.FirstOrDefault()?.Duration ?? new TimeSpan());
            var actualTime = elapsedTime - ActivityDuration;

            voiceInstructor.HandleRaceHeatingInstructions(actualTime, ActivityViewModelParams.TrainingItems.FirstOrDefault());
        }

        /// <summary>
        /// Same time-left sum as the warm-up, handed with all items and the latest heart-rate
        /// sample to the first-test instructions.
        /// </summary>
        private void HandleFirstTestTimer(TimeSpan time)
        {
            var elapsedTime = new TimeSpan(Laps?.Sum(x => x.TotalDuration.Ticks) ?? 0) + (ActivityViewModelParams.TrainingItems.FirstOrDefault()?.Duration ?? new TimeSpan());
            var actualTime = elapsedTime - ActivityDuration;

            voiceInstructor.HandleFirstTestInstructions(actualTime, ActivityViewModelParams.TrainingItems.ToList(), HeartRates?.LastOrDefault());
        }

        /// <summary>
        /// Indoor free sessions get no location events, so the heart rate is sampled here on even
        /// seconds instead.
        /// </summary>
        private void HandleFreeSessionTimer(TimeSpan time)
        {
            voiceInstructor.HandleFreeSessionInstructions(time, HeartRates?.LastOrDefault(), ActivityType);

            if (!_isOutside && (int)time.TotalSeconds % 2 == 0)
            {
                HandleHeartRate();
            }
        }

        /// <summary>
        /// Same time-left sum as the other timed modes; once every item is removed no instruction
        /// is given.
        /// </summary>
        private void HandleTrainingTimer(TimeSpan time, bool skippedSecond)
        {
            var elapsedTime = new TimeSpan(Laps?.Sum(x => x.TotalDuration.Ticks) ?? 0) + (ActivityViewModelParams.TrainingItems.FirstOrDefault()?.Duration ?? new TimeSpan());
            var actualTime = elapsedTime - ActivityDuration;

            if (ActivityViewModelParams.TrainingItems.Any())
            {
                voiceInstructor.HandleTrainingTime(actualTime, skippedSecond, Context.Instance.CurrentUser.FirstName, ActivityViewModelParams.TrainingItems.ToList(), ActivityType, HeartRates?.LastOrDefault(), CurrentSpeed, ActivityViewModelParams.IsOutside ? FieldType.Outdoor : FieldType.Indoor);
            }
        }

        /// <summary>
        /// Counts down from 10 on a pool thread, about once a second: each step cancels the
        /// previous speech, says the number and reports the countdown before decrementing it, so
        /// the StartActivity that awaits it resumes after about ten seconds.
        /// </summary>
        async Task HandleCooldown()
        {
            await Task.Run(async () =>
            {
                var cooldown = 10;
                while (cooldown > 0)
                {
                    textToSpeechService.CancelSpeaking();
                    textToSpeechService.SpeakAsync(cooldown.ToString());
                    CountdownTimerChanged?.Invoke(this, CountdownTimer);
                    CountdownTimer = CountdownTimer.Add(TimeSpan.FromSeconds(-1));
                    await Task.Delay(1000);
                    cooldown--;
                }
            });
        }

        /// <summary>
        /// Picks a table factor from the average speed and multiplies it by weight and distance.
        /// Speeds below the first key use it, speeds above the last key use the last one, and any
        /// other speed uses the largest key strictly below it, so a speed exactly equal to a key
        /// takes the key below.
        /// </summary>
        public double CalculateCalories(ActivityDTO outdoorActivity, double weight)
        {
            var values = new Dictionary<double, double>
            {
                [6.3] = 1.58,
                [7.5] = 1.042,
                [8.7] = 1.039,
                [9.9] = 1.034,
                [11.1] = 1.028,
                [12.3] = 1.026,
                [13.5] = 1.025,
                [14.7] = 1.0275,
                [15.9] = 1.029,
                [17.1] = 1.035,
                [18.3] = 1.039,
                [19.5] = 1.044,
                [20.7] = 1.047,
                [21.9] = 1.055,
                [23.1] = 1.06,
                [24] = 1.06
            };

            double key;
            if (outdoorActivity.AverageSpeed < values.Keys.First())
            {
                key = values.Keys.First();
            }
            else if (outdoorActivity.AverageSpeed > values.Keys.Last())
            {
                key = values.Keys.Last();
            }
            else
            {
                key = values.Keys.Where(k => k < outdoorActivity.AverageSpeed).Max();
            }

            var grossOxygenConsumption = values[key];
            // Example: average speed 10 selects 9.9 and factor 1.034; weight 70 and distance 5
            // give 70 × 5 × 1.034 = 361.9.
            var grossCalPerMin = weight * outdoorActivity.TotalDistance * grossOxygenConsumption;

            // Cycling returns a third and walking two thirds of the figure (120.63 and 241.27 for
            // the example above); only the other types get it written into KiloCalories here.
            if (outdoorActivity.ActivityType == ActivityType.Cycling)
            {
                return grossCalPerMin / 3;
            }
            else if (outdoorActivity.ActivityType == ActivityType.Walking)
            {
                return (grossCalPerMin / 3) * 2;
            }

            outdoorActivity.KiloCalories = grossCalPerMin;

            return grossCalPerMin;
        }

        /// <summary>
        /// Closes the current exercise as a lap spanning from the previous lap's end, or the
        /// session start, to now, with pauses removed from its duration. Heart rate and maximum
        /// speed use only samples strictly inside that span. The exercise counters are then zeroed
        /// so the next exercise starts from zero. Laps must exist, so this needs StartActivity
        /// first.
        /// </summary>
        public void CreateNewLap()
        {
            var lap = new LapDTO();

            lap.StartTime = Laps?.Count > 0 ? Laps.Last().StopTime : activityStartTime;
            lap.StopTime = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified);
            lap.TotalDistance = CurrentExerciceDistance;
            lap.TotalDuration = CalculateExactLapDuration(lap.StartTime);
            // Lap speed in km/h: 1.0 km over 5 minutes gives 12 km/h; a lap with no distance gets
            // 0.
            lap.AverageSpeed = lap.TotalDistance > 0 ? (lap.TotalDistance / lap.TotalDuration.TotalHours) : 0;
            lap.AverageHeartRate = HeartRates != null && HeartRates.Count > 0 ? HeartRates.Where(x => x.Time > lap.StartTime && x.Time < lap.StopTime).Select(x => x.HeartRate).DefaultIfEmpty().Average() : 0;
            lap.MaxSpeed = ActivityLocationPoints != null && ActivityLocationPoints.Count > 0 ? (ActivityLocationPoints.Where(x => x.Time > lap.StartTime && x.Time < lap.StopTime).DefaultIfEmpty(new LocationPointDTO()).Max(x => x.Speed)) : 0;
            lap.MaxHeartRate = HeartRates != null && HeartRates.Count > 0 ? HeartRates.Where(x => x.Time > lap.StartTime && x.Time < lap.StopTime).Select(x => x.HeartRate).DefaultIfEmpty().Max() : 0;
            lap.Pace = ActivityHelper.CalculatePaceLap(lap.TotalDistance, lap.TotalDuration);

            Laps.Add(lap);

            Task.Run(() => _database.InsertLapInProgress(lap));

            CurrentExercicePace = new TimeSpan();
            CurrentExerciceAvgSpeed = 0;
            CurrentExerciceDistance = 0;
        }

        /// <summary>
        /// Subtracts the closed pauses whose markers fall between startTime and now, the same way
        /// CalculateLapDuration does. A pause that began before startTime and ended after it has
        /// its finish marker in range but no start marker, so it is not subtracted.
        /// </summary>
        private TimeSpan CalculateExactLapDuration(DateTime startTime)
        {
            var motionlesslocs = ActivityLocationPoints.ToList().Where(l => l.Time >= startTime && l.Time <= DateTime.Now && (l.LocationPointType == LocationPointType.StartPauseLocationPoint || l.LocationPointType == LocationPointType.FinishPauseLocationPoint)).ToList();

            var totalDuration = DateTime.Now.Subtract(startTime);

            var totalPausedDuration = new TimeSpan();

            if (motionlesslocs != null)
            {
                foreach (var location in motionlesslocs.Where(p => p.LocationPointType == LocationPointType.StartPauseLocationPoint))
                {
                    var stopLocation = motionlesslocs.FirstOrDefault(l => l.Time >= location.Time && l.LocationPointType == LocationPointType.FinishPauseLocationPoint);

                    if (stopLocation != null)
                    {
                        totalPausedDuration = totalPausedDuration.Add(stopLocation.Time.Subtract(location.Time));
                    }
                }
            }

            totalDuration = totalDuration.Subtract(totalPausedDuration);

            return totalDuration;
        }

        /// <summary>
        /// The exercise duration read by the average speed and pace updates, computed with the same
        /// marker pairing as CalculateExactLapDuration.
        /// </summary>
        private TimeSpan CalculateLapDuration(DateTime startTime)
        {
            var totalPausedDuration = new TimeSpan();
            var totalDuration = DateTime.Now.Subtract(startTime);
            var motionlesslocs = ActivityLocationPoints.ToList().Where(x => x.Time >= startTime && x.Time <= DateTime.Now && (x.LocationPointType == LocationPointType.StartPauseLocationPoint || x.LocationPointType == LocationPointType.FinishPauseLocationPoint)).ToList();
            if (motionlesslocs != null && motionlesslocs.Count > 0)
            {
                foreach (var location in motionlesslocs.Where(x => x.LocationPointType == LocationPointType.StartPauseLocationPoint))
                {
                    var stopLocation = motionlesslocs.FirstOrDefault(x => x.Time >= location.Time && x.LocationPointType == LocationPointType.FinishPauseLocationPoint);
                    if (stopLocation != null)
                    {
                        totalPausedDuration = totalPausedDuration.Add(stopLocation.Time.Subtract(location.Time));
                    }
                }
            }
            totalDuration = totalDuration.Subtract(totalPausedDuration);

            return totalDuration;
        }

        /// <summary>
        /// Uses the field type held at the time of the call, so setting ActivityType before
        /// GenerateActivityParams picks the indoor title.
        /// </summary>
        private void GenerateActivityTitle(ActivityType type, bool isOutside)
        {
            if (type == ActivityType.CyclingTraining || type == ActivityType.EllipticalTraining || type == ActivityType.RunningTraining)
            {
                ActivityTitle = Strings.training;
            }
            else if (type == ActivityType.RunningRace)
            {
                ActivityTitle = (ActivityViewModelParams.TrainingItems != null && ActivityViewModelParams.TrainingItems.Any()) ? Strings.session_trainingrun : Strings.race;
            }
            else
            {
                // Titles for the remaining types come from the matching entry in the session type
                // list; with no match the title becomes null.
                var activity = Context.Instance.SessionActivityTypes.FirstOrDefault(x => x.ActivityType == type && x.Type == (isOutside ? ActivitySessionTypeEnum.OUTDOOR : ActivitySessionTypeEnum.INDOOR));

                ActivityTitle = activity?.DisplayTxt;
            }
        }

        public bool IsStarted
        {
            get => _isStarted;
            set
            {
                _isStarted = value;
                OnPropertyChanged(nameof(IsStarted));
            }
        }

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                _isPaused = value;
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        /// <summary>
        /// The setter also writes the distance display with two decimals, so every distance change
        /// reaches the screen.
        /// </summary>
        public double Distance
        {
            get => _distance;
            set
            {
                _distance = value;

                if (ActivityParams != null)
                {
                    var activityParam = ActivityParams.FirstOrDefault(x => x.Key == "distance");

                    if (activityParam != null)
                    {
                        activityParam.Value = value.ToString("F2");
                    }
                }

                OnPropertyChanged(nameof(Distance));
            }
        }

        public double CurrentExerciceDistance
        {
            get => _currentExerciceDistance;
            set
            {
                _currentExerciceDistance = value;

                OnPropertyChanged(nameof(CurrentExerciceDistance));
            }
        }

        public double CurrentSpeed
        {
            get => _currentSpeed;
            set
            {
                _currentSpeed = value;

                OnPropertyChanged(nameof(CurrentSpeed));
            }
        }

        public double AvgSpeed
        {
            get => _avgSpeed;
            set
            {
                _avgSpeed = value;

                OnPropertyChanged(nameof(AvgSpeed));
            }
        }

        public double CurrentExerciceAvgSpeed
        {
            get => _currentExerciceAvgSpeed;
            set
            {
                _currentExerciceAvgSpeed = value;

                OnPropertyChanged(nameof(CurrentExerciceAvgSpeed));
            }
        }

        public double KcalBurned
        {
            get => _kcalBurned;
            set
            {
                _kcalBurned = value;

                OnPropertyChanged(nameof(KcalBurned));
            }
        }

        /// <summary>
        /// Keeps IsStarted and IsPaused derived from the status: anything but NOT_STARTED counts as
        /// started, and only PAUSED counts as paused.
        /// </summary>
        public FreeSessionActivityStatus ActivityStatus
        {
            get => activityStatus;
            set
            {
                activityStatus = value;
                IsStarted = value != FreeSessionActivityStatus.NOT_STARTED;
                IsPaused = value == FreeSessionActivityStatus.PAUSED;

                OnPropertyChanged(nameof(ActivityStatus));
            }
        }

        /// <summary>
        /// This setter looks the display entry up with no null check, so ActivityParams must exist
        /// before a pace is assigned.
        /// </summary>
        public TimeSpan ActivityPace
        {
            get => activityPace;
            set
            {
                activityPace = value;

                var param = ActivityParams.FirstOrDefault(x => x.Key == "pace_session_avg");
                if (param != null)
                {
                    param.Value = value.ToString(@"mm\:ss");
                }

                OnPropertyChanged(nameof(ActivityPace));
            }
        }

        /// <summary>
        /// The display switches to an hours format from one hour on: 45 minutes 10 seconds shows as
        /// 45:10, and 1 hour 5 minutes 30 seconds as 1:05:30.
        /// </summary>
        public TimeSpan ActivityDuration
        {
            get => activityDuration;
            set
            {
                activityDuration = value;

                var parm = ActivityParams?.FirstOrDefault(x => x.Key == "duration");
                if (parm != null)
                {
                    parm.Value = value.ToString(value.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
                }

                OnPropertyChanged(nameof(ActivityDuration));
            }
        }

        public ObservableListCollection<ActivityParams> ActivityParams
        {
            get => activityParams;
            set
            {
                activityParams = value;
                OnPropertyChanged(nameof(ActivityParams));
            }
        }

        /// <summary>
        /// Setting the type also recomputes the title, using whatever field type is held at that
        /// moment.
        /// </summary>
        public ActivityType ActivityType
        {
            get => activityType;
            set
            {
                activityType = value;
                GenerateActivityTitle(value, _isOutside);
                OnPropertyChanged(nameof(ActivityType));
            }
        }

        public string ActivityTitle
        {
            get => _activityTitle;
            set
            {
                _activityTitle = value;
                OnPropertyChanged(nameof(ActivityTitle));
            }
        }

        /// <summary>
        /// Copied into the ActivityDTO built by CreateActivity.
        /// </summary>
        public int TrainingId { get; set; }

        public double AvgHearthRate
        {
            get => _avgHearthRate;
            set
            {
                _avgHearthRate = value;

                OnPropertyChanged(nameof(AvgHearthRate));
            }
        }

        public double MaxHeartRate
        {
            get => _maxHeartRate;
            set
            {
                _maxHeartRate = value;

                OnPropertyChanged(nameof(MaxHeartRate));
            }
        }

        public string Fits
        {
            get => _fits;
            set
            {
                _fits = value;

                OnPropertyChanged(nameof(Fits));
            }
        }

        /// <summary>
        /// Like ActivityPace, it writes its display entry without a null check, so it needs
        /// ActivityParams to exist.
        /// </summary>
        public TimeSpan CurrentExercicePace
        {
            get => _currentExercicePace;
            set
            {
                _currentExercicePace = value;

                var param = ActivityParams.FirstOrDefault(x => x.Key == "pace_exercise_avg");
                if (param != null)
                {
                    param.Value = value.ToString(@"mm\:ss");
                }

                OnPropertyChanged(nameof(CurrentExercicePace));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
