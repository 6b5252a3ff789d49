/*
 * Drives the recap screen shown after an activity ends or when a past activity is opened from
 * history. InitializeAsync unpacks ActivityRecapViewModelParams, computes calories and elevation
 * at once, and then starts a background task. For a new activity, that task speaks a summary,
 * awards FIT points, stores the activity and posts a notification. For a first stress test, it
 * records the VMA and makes sure a coaching plan is cached. The three commands share a photo
 * through ShareViewModel, validate the recap, or delete the activity. Validating a first test
 * leads to the gamification page, to plan generation, or to saving the test for later.
 * _requirements and _pointDistribution are shared between the background task and those later
 * steps.
 */
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;
using Lannetra.Core.ViewModels.Pages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using LocalFileStorage = Lannetra.Core.Services.LocalFileStorage;

namespace Lannetra.Core.ViewModels.Modules.Activity
{
    public class ActivityRecapViewModel : BaseViewModel
    {
        private ActivityService activityService;
        private bool isHistory;
        /// <summary>
        /// Selects the first-stress-test branches in GenerateTTS, InitializeData and
        /// PerformeValidateRecap.
        /// </summary>
        private bool _isFirstTest;
        /// <summary>
        /// Read only by PerformeValidateRecap, to choose between the gamification page and the
        /// offer to build a plan.
        /// </summary>
        private bool _isPlanGenerated;
        /// <summary>
        /// Comes from the navigation params and may be replaced from local storage by the
        /// background task. It is then sent to GenerateCoachingPlan or stored by SaveForLater.
        /// </summary>
        private CoachingPlanRequirementsDTO _requirements;
        private double _elevationGain;
        private double _elevationLoss;
        /// <summary>
        /// FIT points per key as returned by FitService.GetFits. It is summed into
        /// SessionFitPoints, serialized into the notification and passed to the gamification page.
        /// It is assigned only when IsHistory is false, inside the background task.
        /// </summary>
        private Dictionary<string, int> _pointDistribution;

        /// <summary>
        /// navigationData is read with "as", so anything other than an ActivityRecapViewModelParams
        /// yields null and the first member access throws. Calories are computed before
        /// InitializeData, so the notification sent from the background task reads the computed
        /// KiloCalories, truncated by the int cast.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            ActivityService = (navigationData as ActivityRecapViewModelParams).ActivityService;
            IsHistory = (navigationData as ActivityRecapViewModelParams).IsHistory;
            _isFirstTest = (navigationData as ActivityRecapViewModelParams).IsFirstTest;
            _isPlanGenerated = (navigationData as ActivityRecapViewModelParams).IsPlanGenerated;
            _requirements = (navigationData as ActivityRecapViewModelParams).Requirements;
            ActivityService.CalculateCalories(ActivityService.Activity, Context.Instance.CurrentUser.Weight);

            InitializeData();

            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Elevation is computed on the calling thread. All other work runs in a Task.Run that is
        /// not awaited, so InitializeAsync returns before FIT points, the database update or plan
        /// caching have finished.
        /// </summary>
        private void InitializeData()
        {
            GetHeightDifference();

            Task.Run(async () =>
            {
                // An activity opened from history is not spoken, rescored, saved again or
                // notified.
                if (!IsHistory)
                {
                    GenerateTTS();

                    // FitService values are initialised before GetFits uses them on this activity.
                    await FitService.Instance.InitValues();
                    var database = await LocalDatabase.Instance;

                    _pointDistribution = await FitService.Instance.GetFits(ActivityService.Activity);
                    // The session total is the sum of all values. For example, a distribution of
                    // {a: 10, b: 5} stores 15.
                    ActivityService.Activity.SessionFitPoints = _pointDistribution.Sum(x => x.Value);

                    // The activity is saved to the local database with its new SessionFitPoints.
                    database.UpdateActivity(ActivityService.Activity);

                    // A positive total gives a message with the count and a tap hint. Zero gives
                    // FitService.ReasonNoFits instead. The same comparison becomes the
                    // notification's last argument.
                    var messageHelper = ActivityService.Activity.SessionFitPoints > 0 ?
                        $"{Resources.Strings.fits_popup_yoursessiongaveyou} {ActivityService.Activity.SessionFitPoints} FITs. {Resources.Strings.fits_popup_tapherefordetails}" :
                        $"{Resources.Strings.fits_popup_yoursessiongaveyounothing} {FitService.Instance.ReasonNoFits}";

                    DependencyService.Get<ILocalNotificationService>().SendActivityFitsNotification(
                        messageHelper,
                        ActivityService.Activity.TotalDistance,
                        (int)ActivityService.Activity.KiloCalories,
                        Context.Instance.CurrentUser.TotalFitPoints,
                        JsonConvert.SerializeObject(_pointDistribution),
                        ActivityService.Activity.SessionFitPoints > 0);
                }

                // This block does not test IsHistory, so it runs for any recap opened as a first
                // test.
                if (_isFirstTest)
                {
                    if (_requirements == null)
                    {
                        // With no requirements passed in, the first-test requirements kept in
                        // local file storage are used.
                        _requirements = LocalFileStorage.LocalFileStorage.Instance.LoadFirstStressTest();
                    }

                    // VMA is read from the lap at index 19, times 10. A test stopped before its
                    // 20th lap measured none, so the VMA stays as it was.
                    if (ActivityService.Activity.Laps.Count > 19)
                        Context.Instance.CurrentUser.VMA = ActivityService.Activity.Laps[19].TotalDistance * 10;
                    // A coaching plan already cached locally is kept as is. Only when none is
                    // stored is one fetched from the server and cached.
                    SubCycleDTO plan = LocalFileStorage.LocalFileStorage.Instance.LoadCoachingPlan();

                    if (plan == null)
                    {
                        CoachingPlanRepository coachingPlanRepository = new CoachingPlanRepository();
                        SubCycleDTO planHelper = await coachingPlanRepository.RetrieveCoachingPlan();
                        LocalFileStorage.LocalFileStorage.Instance.SaveCoachingPlan(planHelper);
                    }
                }
            });
        }

        /// <summary>
        /// The SpeakAsync calls are not awaited, so this method returns as soon as they are
        /// started.
        /// </summary>
        private void GenerateTTS()
        {
            var tts = DependencyService.Get<Services.TextToSpeech.ITextToSpeechService>();

            // The ":0" format rounds to a whole number. For example, a lap 19 TotalDistance of
            // 1.57 gives 15.7, which is spoken as "16".
            if (_isFirstTest)
            {
                // This speaks the VMA the test measured (lap 19), which the background task
                // stores on the user later; a test stopped before it speaks the VMA stored.
                tts.SpeakAsync($"{Resources.Strings.stress_speak_endTestPartOne} {(ActivityService.Activity.Laps.Count > 19 ? ActivityService.Activity.Laps[19].TotalDistance * 10 : Context.Instance.CurrentUser.VMA):0}");
                tts.SpeakAsync($"{Resources.Strings.stress_speak_endTestPartTwo}");
            }
            else
            {
                // A training test speaks the VMA of its lap at index 4; one stopped before it gets
                // the session summary. Sessions longer than one hour also speak the hours. Shorter
                // sessions speak only minutes and seconds, so the Hours part is dropped.
                tts.SpeakAsync(ActivityService.Activity.ActivityType == ActivityType.RunningTrainingTest && ActivityService.Activity.Laps.Count > 4 ?
                    $"{Resources.Strings.freeRunSummary_summaryTrainingTestCongrats} {ActivityService.Activity.Laps[4].TotalDistance * 10:F1} {Resources.Strings.freeRunSummary_summaryTrainingTest}" :
                    ActivityService.Activity.TotalDuration > TimeSpan.FromHours(1) ?
                    $"{Resources.Strings.freeRunSummary_summaryText1Congrats} {Context.Instance.CurrentUser.FirstName} {Resources.Strings.freeRunSummary_summaryText1} {ActivityService.Activity.TotalDistance:F2} {Resources.Strings.freeRunSummary_summaryText2} {ActivityService.Activity.TotalDuration.Hours} {Resources.Strings.summary_freerun_hour} {ActivityService.Activity.TotalDuration.Minutes} {Resources.Strings.tracking_speak_time2} {ActivityService.Activity.TotalDuration.Seconds} {Resources.Strings.freeRunSummary_summaryText3} {ActivityService.Activity.AverageSpeed:F1} {Resources.Strings.freeRunSummary_summaryText4}" :
                    $"{Resources.Strings.freeRunSummary_summaryText1Congrats} {Context.Instance.CurrentUser.FirstName} {Resources.Strings.freeRunSummary_summaryText1} {ActivityService.Activity.TotalDistance:F2} {Resources.Strings.freeRunSummary_summaryText2} {ActivityService.Activity.TotalDuration.Minutes} {Resources.Strings.tracking_speak_time2} {ActivityService.Activity.TotalDuration.Seconds} {Resources.Strings.freeRunSummary_summaryText3} {ActivityService.Activity.AverageSpeed:F1} {Resources.Strings.freeRunSummary_summaryText4}");
            }
        }

        /// <summary>
        /// Counts climb and descent with a moving reference point rather than point-to-point
        /// differences. Each kept point is compared with the last accepted point. A difference
        /// strictly between 4 and 20 altitude units is added to ElevationGain or ElevationLoss, and
        /// the reference then moves to that point. Smaller or larger steps are skipped and the
        /// reference stays put. For example, with reference 100: 103 is ignored (3), 106 adds 6 to
        /// the gain and becomes the reference, 130 is ignored (24 from 106), and 98 adds 8 to the
        /// loss.
        /// </summary>
        private void GetHeightDifference()
        {
            // Both totals restart from zero on each call, and each setter raises a property
            // change.
            ElevationGain = 0;
            ElevationLoss = 0;
            // Both bounds are exclusive, so differences of exactly 4 or exactly 20 are not
            // counted.
            var minElevation = 4;
            var maxElevation = 20;
            
            var locationPoints = ActivityService.Activity.LocationPoints;
            // The size check is made on the unfiltered list. Two or fewer raw points leave both
            // totals at zero.
            if (locationPoints != null && locationPoints.Count > 2)
            {
                // Pause, start-pause and finish-pause points are removed and the rest sorted by
                // Time, so the comparison follows the route in time order.
                List<LocationPointDTO> locations = locationPoints.Where(p => p.LocationPointType != LocationPointType.PauseLocationPoint &&
                                                                                 p.LocationPointType != LocationPointType.StartPauseLocationPoint &&
                                                                                 p.LocationPointType != LocationPointType.FinishPauseLocationPoint)
                                                                 .OrderBy(p => p.Time)
                                                                 .ToList();
                // The first kept point is the initial reference, so index 0 itself is never
                // compared.
                var currentHeightIndex = 0;

                for (int i = 0; i < locations.Count; i++)
                {
                    if (i > 0)
                    {
                        try
                        {
                            if (locations[i].Altitude > locations[currentHeightIndex].Altitude)
                            {
                                if (locations[i].Altitude - locations[currentHeightIndex].Altitude > minElevation &&
                                    locations[i].Altitude - locations[currentHeightIndex].Altitude < maxElevation)
                                {
                                    ElevationGain += locations[i].Altitude - locations[currentHeightIndex].Altitude;
                                    currentHeightIndex = i;
                                }
                            }
                            else if (locations[i].Altitude < locations[currentHeightIndex].Altitude &&
                                    locations[currentHeightIndex].Altitude - locations[i].Altitude > minElevation &&
                                    locations[currentHeightIndex].Altitude - locations[i].Altitude < maxElevation)
                            {
                                ElevationLoss += locations[currentHeightIndex].Altitude - locations[i].Altitude;
                                currentHeightIndex = i;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Each command is created once, on first access. It is enabled only while IsBusy is false,
        /// and it starts its task without awaiting it.
        /// </summary>
        private ICommand shareActivityCmd;
        public ICommand ShareActivityCmd => shareActivityCmd ?? (shareActivityCmd = new Command(()
            => { PerformShareActivity(); }, () => !IsBusy));

        private ICommand validateRecapCmd;
        public ICommand ValidateRecapCmd => validateRecapCmd ?? (validateRecapCmd = new Command(()
            => { PerformeValidateRecap(); }, () => !IsBusy));

        private ICommand deleteHistoryCmd;
        public ICommand DeleteHistoryCmd => deleteHistoryCmd ?? (deleteHistoryCmd = new Command(()
            => { PerformDeleteHistory(); }, () => !IsBusy));

        /// <summary>
        /// The action sheet offers camera and gallery plus a cancel button. The answer is matched
        /// against the same localized strings, so cancel or dismissal falls to the default case and
        /// nothing happens.
        /// </summary>
        private async Task PerformShareActivity()
        {
            var answer = await UserDialogs.Instance.ActionSheetAsync(
                Resources.Strings.share_selectSourceText, Resources.Strings.cancel, null, null, new[] {
                    Resources.Strings.profile_camera,
                    Resources.Strings.profile_gallery
                });

            switch (answer)
            {
                case var res when Resources.Strings.profile_gallery.Equals(answer):

                    // A cancelled pick returns null and ends the share.
                    var photo = await MediaPicker.PickPhotoAsync();

                    if (photo == null)
                        return;

                    // The picked file is read fully into memory before navigation.
                    byte[] image = File.ReadAllBytes(photo.FullPath);

                    ShareImage(image);
                    break;
                case var res when Resources.Strings.profile_camera.Equals(answer):
                    // Camera permission is checked, and requested if needed, before the camera
                    // opens. Any status other than Granted shows an alert and stops.
                    var cameraThread = PermissionService.CheckAndRequestAsync<Permissions.Camera>();

                    var cameraPermissionStatus = await cameraThread;

                    if (cameraPermissionStatus != PermissionStatus.Granted)
                    {
                        UserDialogs.Instance.Alert(new AlertConfig()
                        {
                            Title = Resources.Strings.error,
                            Message = String.Format(Resources.Strings.missing_permission, "Camera")
                        });
                        return;
                    }

                    // Each shot uses the same directory and file name, with cropping allowed.
                    var photoCam = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                        Directory = "profilePictures",
                        Name = "profilePicture.jpg",
                        AllowCropping = true
                    });

                    if (photoCam == null)
                        return;

                    // The rotated image stream is copied into a MemoryStream, so ShareImage
                    // receives a complete byte array.
                    using (var stream = photoCam.GetStreamWithImageRotatedForExternalStorage())
                    {
                        using var ms = new MemoryStream();
                        await stream.CopyToAsync(ms);
                        byte[] imageCam = ms.ToArray();
                        ShareImage(imageCam);
                        return;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes the activity and image bytes to ShareViewModel, then removes the last back-stack
        /// entry. Neither navigation call is awaited.
        /// </summary>
        private void ShareImage(byte[] image)
        {
            NavigationService.NavigateToAsync<ShareViewModel>(new ShareViewModelParam() { Activity = ActivityService.Activity, ImageBytes = image });
            NavigationService.RemoveLastFromBackStackAsync();
        }

        /// <summary>
        /// An ordinary activity just returns to the root page. For a first test, IsPlanGenerated
        /// chooses between the gamification page and the offer to build a plan now or later.
        /// </summary>
        private async Task PerformeValidateRecap()
        {
            if (_isFirstTest == false)
            {
                await NavigationService.ReturnToRootAsync();
                return;
            }

            if (_isPlanGenerated)
            {
                // Requirements here are read from ActivityService.CoachingPlanRequirements, not
                // from _requirements. DictionaryPoints is whatever the background task has
                // assigned by this time.
                await NavigationService.NavigateToAsync<GamificationSessionFitsViewModel>(new GamificationSessionFitsParams
                {
                    Kcal = ActivityService.Activity.KiloCalories,
                    ActivityType = ActivityService.Activity.ActivityType,
                    IsFirstTest = true,
                    Requirements = ActivityService.CoachingPlanRequirements,
                    DictionaryPoints = _pointDistribution
                });

                await NavigationService.RemoveLastFromBackStackAsync();
            }
            else
            {
                // OK builds the plan now through SaveStressTest. Cancel stores the test through
                // SaveForLater.
                var confirm = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = Resources.Strings.caution,
                    Message = Resources.Strings.stress_generateLaterProposal,
                    OkText = Resources.Strings.subscription_buildNow,
                    CancelText = Resources.Strings.subscription_later
                });

                if (confirm)
                    SaveStressTest();
                else
                    SaveForLater();
            }
        }

        /// <summary>
        /// With internet, this uploads the activity and asks the server for a coaching plan behind
        /// a loading dialog. Any exception hides the dialog and offers the build-now or later
        /// choice again, and its OK handler calls this method once more. Without internet, the same
        /// choice appears at once, so the loop lasts until the user picks later or a connection is
        /// found.
        /// </summary>
        private async Task SaveStressTest()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                UserDialogs.Instance.ShowLoading(Resources.Strings.stress_sendingData);

                try
                {
                    ActivityRepository activityRepository = new ActivityRepository();
                    var returnadActivity = await activityRepository.SendActivity(JsonConvert.SerializeObject(ActivityService.Activity));

                    // The server's Id and IsSynced are what allow PerformDeleteHistory to delete
                    // this activity remotely later.
                    ActivityService.Activity.Id = returnadActivity.Id;
                    ActivityService.Activity.SessionFitPoints = returnadActivity.SessionFitPoints;
                    ActivityService.Activity.IsSynced = true;
                    CoachingPlanRepository coachingPlanRepository = new CoachingPlanRepository();
                    // A plan the server did not generate offers the same choice again.
                    if (!await coachingPlanRepository.GenerateCoachingPlan(_requirements))
                        throw new Exception("No plan generated");

                    // The plan now exists, so the profile is saved with HasCoachingPlan set. The
                    // stored first test is cleared by saving null.
                    Context.Instance.CurrentUser.HasCoachingPlan = true;
                    LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
                    LocalFileStorage.LocalFileStorage.Instance.SaveFirstStressTest(null);

                    await GoToPlan();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Title = Resources.Strings.caution,
                        Message = Resources.Strings.stress_generateLaterProposal,
                        OkText = Resources.Strings.subscription_buildNow,
                        CancelText = Resources.Strings.subscription_later,
                        OnAction = result =>
                        {
                            if (result) SaveStressTest();
                            else SaveForLater();
                        }
                    });
                }
            }
            else
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Title = Resources.Strings.caution,
                    Message = Resources.Strings.stress_generateLaterProposal,
                    OkText = Resources.Strings.subscription_buildNow,
                    CancelText = Resources.Strings.subscription_later,
                    OnAction = result =>
                    {
                        if (result) SaveStressTest();
                        else SaveForLater();
                    }
                });
            }
        }

        /// <summary>
        /// GoToPlan hides the loading dialog on every path, including the offline one.
        /// </summary>
        private async Task GoToPlan()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                CoachingPlanRepository coachingPlanRepository = new CoachingPlanRepository();
                SubCycleDTO coachingPlanSubDTOs = await coachingPlanRepository.RetrieveCoachingPlan();

                // With no plan returned, it hides the loading dialog started in SaveStressTest and
                // goes to root.
                if (coachingPlanSubDTOs == null)
                {
                    UserDialogs.Instance.HideLoading();
                    await NavigationService.ReturnToRootAsync();
                    return;
                }

                // The plan is cached locally before being passed as navigation data to
                // TrainingPlanViewModel. The last back-stack entry is then removed.
                LocalFileStorage.LocalFileStorage.Instance.SaveCoachingPlan(coachingPlanSubDTOs);
                UserDialogs.Instance.HideLoading();
                await NavigationService.NavigateToAsync<TrainingPlanViewModel>(coachingPlanSubDTOs);
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await NavigationService.ReturnToRootAsync();
            }
        }

        /// <summary>
        /// The user profile is saved here only when the activity was never synced to the server.
        /// Navigation to the root page is not awaited.
        /// </summary>
        private void SaveForLater()
        {
            if (!ActivityService.Activity.IsSynced)
                LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

            // These saved requirements are what InitializeData reloads when a first test is opened
            // without requirements; until it has, the stored ones stay.
            if (_requirements != null)
                LocalFileStorage.LocalFileStorage.Instance.SaveFirstStressTest(_requirements);
            NavigationService.ReturnToRootAsync();
        }

        /// <summary>
        /// The activity is always deleted from the local database first and navigation always ends
        /// at the root page. The server copy is deleted only for a synced activity.
        /// </summary>
        private async Task PerformDeleteHistory()
        {
            var database = await LocalDatabase.Instance;
            await database.DeleteActivityHistory(ActivityService.Activity);

            if (ActivityService.Activity.IsSynced)
            {
                try
                {
                    ActivityRepository activityRepository = new ActivityRepository();
                    var isDeletedWeb = await activityRepository.DeleteActivity(new List<int>() { ActivityService.Activity.Id });
                    // A failed call returns null: the id is queued as below.
                    if (isDeletedWeb == null)
                        LocalFileStorage.LocalFileStorage.Instance.AddActivityIdToDelete(ActivityService.Activity.Id);
                }
                catch
                {
                    // An exception from the remote call also queues the Id with
                    // AddActivityIdToDelete, so the server copy is deleted later.
                    LocalFileStorage.LocalFileStorage.Instance.AddActivityIdToDelete(ActivityService.Activity.Id);
                }
            }

            await NavigationService.ReturnToRootAsync();
        }

        #region properties

        /// <summary>
        /// Set once from the navigation params. The methods in this class read
        /// ActivityService.Activity and ActivityService.CoachingPlanRequirements through it.
        /// </summary>
        public ActivityService ActivityService
        {
            get { return activityService; }
            set
            {
                activityService = value;
                OnPropertyChanged("ActivityService");
            }
        }

        public bool IsHistory
        {
            get { return isHistory; }
            set
            {
                isHistory = value;
                OnPropertyChanged("IsHistory");
            }
        }

        /// <summary>
        /// Raises a property change for each step GetHeightDifference accepts, so the displayed
        /// value updates as the total grows.
        /// </summary>
        public double ElevationGain
        {
            get { return _elevationGain; }
            set { _elevationGain = value; OnPropertyChanged("ElevationGain"); }
        }

        public double ElevationLoss
        {
            get { return _elevationLoss; }
            set { _elevationLoss = value; OnPropertyChanged("ElevationLoss"); }
        }

        #endregion
    }

    /// <summary>
    /// Navigation data for the recap. IsHistory skips the FIT scoring and speech. IsFirstTest and
    /// IsPlanGenerated choose the validation route. Requirements may be null, in which case stored
    /// first-test requirements are loaded.
    /// </summary>
    public class ActivityRecapViewModelParams
    {
        public ActivityService ActivityService { get; set; }

        public bool IsHistory { get; set; }

        public bool IsFirstTest { get; set; }

        public bool IsPlanGenerated { get; set; }

        public CoachingPlanRequirementsDTO Requirements { get; set; }
    }
}
