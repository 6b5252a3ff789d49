/*
 * Collects a manually entered activity and saves it as an ActivityDTO. The numeric fields are
 * bound as text but kept as nullable ints, where blank or unparsable text means "not given".
 * SaveActivity turns the current field values into a DTO, derives stop time, kilometres, speed and
 * pace, and posts it as JSON through the repository. It then stores the server's reply, marked
 * synced, or the unsent DTO if the reply was null, in the local database and returns to the root
 * page. The start date and duration are changed only through dialogs: a date prompt followed by a
 * time prompt, and a platform duration picker that reports back through an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Acr.UserDialogs;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.Resources;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Services;
using Lannetra.Core.Helpers;
using Newtonsoft.Json;

namespace Lannetra.Core.ViewModels.Pages
{
    public class ManualActivityPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Created in the constructor and used only to post the activity in SaveActivity.
        /// </summary>
        readonly ActivityRepository activityRepository;

        List<DisplayActivityType> _activityTypes;
        public List<DisplayActivityType> ActivityTypes
        {
            get => _activityTypes;
            set
            {
                _activityTypes = value;
                OnPropertyChanged(nameof(ActivityTypes));
            }
        }

        DisplayActivityType _selectedDisplayActivityType;
        /// <summary>
        /// Setting this also copies value.Type into SelectedActivityType, which is what
        /// SaveActivity reads, so the two stay in step; a null value throws when its Type is read.
        /// </summary>
        public DisplayActivityType SelectedDisplayActivityType
        {
            get => _selectedDisplayActivityType;
            set
            {
                _selectedDisplayActivityType = value;
                SelectedActivityType = value.Type;
                OnPropertyChanged(nameof(SelectedDisplayActivityType));
            }
        }

        ActivityType _selectedActivityType;
        public ActivityType SelectedActivityType
        {
            get => _selectedActivityType;
            set
            {
                _selectedActivityType = value;
                OnPropertyChanged(nameof(SelectedActivityType));
            }
        }

        DateTime _activityDate;
        /// <summary>
        /// Holds both the day and the time of day of the start; SelectDateTime replaces each part
        /// separately.
        /// </summary>
        public DateTime ActivityDate
        {
            get => _activityDate;
            set
            {
                _activityDate = value;
                OnPropertyChanged(nameof(ActivityDate));
            }
        }

        TimeSpan _activityDuration;
        public TimeSpan ActivityDuration
        {
            get => _activityDuration;
            set
            {
                _activityDuration = value;
                OnPropertyChanged(nameof(ActivityDuration));
            }
        }

        /// <summary>
        /// Distance in metres, as text. The setter keeps only what Int32.TryParse accepts: "1500"
        /// stores 1500, while "", "1.5" or "abc" store null, and the getter then shows an empty
        /// string, so invalid input is cleared on the next read.
        /// </summary>
        public string ActivityDistance
        {
            get
            {
                if (!_activityDistance.HasValue)
                    return string.Empty;
                else
                    return _activityDistance.Value.ToString();
            }
            set
            {
                bool successfulParse = Int32.TryParse(value, out int temp);
                _activityDistance = successfulParse ? temp : default(int?);
                OnPropertyChanged(nameof(ActivityDistance));
            }
        }

        /// <summary>
        /// Same text to nullable int handling as ActivityDistance; a null here is saved as 0.
        /// </summary>
        public string HeartRateAvg
        {
            get
            {
                if (!_heartRateAvg.HasValue)
                    return string.Empty;
                else
                    return _heartRateAvg.Value.ToString();
            }
            set
            {
                bool successfulParse = Int32.TryParse(value, out int temp);
                _heartRateAvg = successfulParse ? temp : default(int?);
                OnPropertyChanged(nameof(HeartRateAvg));
            }
        }

        public string HeartRateMax
        {
            get
            {
                if (!_heartRateMax.HasValue)
                    return string.Empty;
                else
                    return _heartRateMax.Value.ToString();
            }
            set
            {
                bool successfulParse = Int32.TryParse(value, out int temp);
                _heartRateMax = successfulParse ? temp : default(int?);
                OnPropertyChanged(nameof(HeartRateMax));
            }
        }

        public string Calories
        {
            get
            {
                if (!_calories.HasValue)
                    return string.Empty;
                else
                    return _calories.Value.ToString();
            }
            set
            {
                bool successfulParse = Int32.TryParse(value, out int temp);
                _calories = successfulParse ? temp : default(int?);
                OnPropertyChanged(nameof(Calories));
            }
        }

        /// <summary>
        /// These two raise no change notification; they are only read when SaveActivity builds the
        /// DTO.
        /// </summary>
        public string ActivityName { get => _activityName; set => _activityName = value; }
        public string ActivityDescription { get => _activityDescription; set => _activityDescription = value; }

        /// <summary>
        /// A null in any of these means no valid number was entered; SaveActivity turns each null
        /// into 0.
        /// </summary>
        int? _activityDistance;
        int? _heartRateAvg;
        int? _heartRateMax;
        int? _calories;
        string _activityName;
        string _activityDescription;

        ICommand _saveActivityCmd;
        /// <summary>
        /// Each command is created on first access and can run only while IsBusy is false;
        /// SaveActivity refreshes CanExecute of its own command only.
        /// </summary>
        public ICommand SaveActivityCmd => _saveActivityCmd ?? (_saveActivityCmd = new Command(async () => await SaveActivity(), () => !IsBusy));

        ICommand _selectDateTimeCmd;
        public ICommand SelectDateTimeCmd => _selectDateTimeCmd ?? (_selectDateTimeCmd = new Command(async () => await SelectDateTime(), () => !IsBusy));

        ICommand _openDurationPickerCmd;
        public ICommand OpenDurationPickerCmd => _openDurationPickerCmd ?? (_openDurationPickerCmd = new Command(PerformOpenDurationPicker, () => !IsBusy));

        /// <summary>
        /// The list must be built before the first entry is selected, because that selection also
        /// sets SelectedActivityType. Defaults are a start of now and a ten minute duration.
        /// </summary>
        public ManualActivityPageViewModel()
        {
            activityRepository = new ActivityRepository();
            CreateActivityTypeList();
            // The list is never empty here, so this selects Walking, its first entry.
            SelectedDisplayActivityType = ActivityTypes.FirstOrDefault();

            ActivityDate = DateTime.Now;
            ActivityDuration = new TimeSpan(0, 10, 0);
        }

        /// <summary>
        /// The list order is the order shown in the picker, and its first entry becomes the
        /// default.
        /// </summary>
        void CreateActivityTypeList()
        {
            ActivityTypes = new List<DisplayActivityType>()
            {
                new DisplayActivityType(ActivityType.Walking, Strings.walking),
                new DisplayActivityType(ActivityType.Running, Strings.running),
                new DisplayActivityType(ActivityType.Cycling, Strings.cycling),
                new DisplayActivityType(ActivityType.MountainBiking, Strings.activity_type_mountain_biking),
                new DisplayActivityType(ActivityType.Hiking, Strings.activity_type_hiking),
                new DisplayActivityType(ActivityType.WinterSports, Strings.activity_type_winter_sports),
                new DisplayActivityType(ActivityType.Climbing, Strings.activity_type_climbing),
                new DisplayActivityType(ActivityType.Swimming, Strings.activity_type_swimming),
                new DisplayActivityType(ActivityType.WaterSports, Strings.activity_type_water_sports),
                new DisplayActivityType(ActivityType.Rowing, Strings.activity_type_rowing),
                new DisplayActivityType(ActivityType.Athletic, Strings.activity_type_athletic),
                new DisplayActivityType(ActivityType.RacketSport, Strings.activity_type_racket_sport),
                new DisplayActivityType(ActivityType.MultiSports, Strings.activity_type_multi_sports),
                new DisplayActivityType(ActivityType.Gymnastics, Strings.activity_type_gymnastics),
                new DisplayActivityType(ActivityType.CombatSports, Strings.activity_type_combat_sports),
                new DisplayActivityType(ActivityType.StrengthTraining, Strings.activity_type_strength_training),
                new DisplayActivityType(ActivityType.Elliptical, Strings.elliptical),
                new DisplayActivityType(ActivityType.Dance, Strings.activity_type_dance),
                new DisplayActivityType(ActivityType.Yoga, Strings.activity_type_yoga),
                new DisplayActivityType(ActivityType.Gardening, Strings.activity_type_gardening),
                new DisplayActivityType(ActivityType.Wheelchair, Strings.activity_type_wheelchair),
                new DisplayActivityType(ActivityType.Other, Strings.activity_type_other)
            };
        }

        public async Task SaveActivity()
        {
            // Busy from the first tap until the return to the root page, so a second tap cannot
            // post and store the activity again.
            IsBusy = true;
            ((Command)SaveActivityCmd).ChangeCanExecute();

            ActivityDTO untrackedActivity = new ActivityDTO
            {
                FieldType = FieldType.Encoded,
                AppVersion = "Android - Encoded",
                Label = ActivityName,
                Description = ActivityDescription,
                ActivityType = SelectedActivityType,
                StartTime = ActivityDate,
                TotalDuration = ActivityDuration,
                UserId = Context.Instance.CurrentUser.Id
            };

            // The end is derived rather than entered: a 10:00 start with a 45 minute duration
            // gives 10:45.
            untrackedActivity.StopTime = untrackedActivity.StartTime + untrackedActivity.TotalDuration;
            // Metres become kilometres: "5200" gives 5.2, and no distance gives 0.
            untrackedActivity.TotalDistance = _activityDistance.HasValue ? (double)_activityDistance.Value / 1000 : 0;

            untrackedActivity.AverageHeartRate = _heartRateAvg.HasValue ? _heartRateAvg.Value : 0;
            untrackedActivity.MaxHeartRate = _heartRateMax.HasValue ? _heartRateMax.Value : 0;
            untrackedActivity.KiloCalories = _calories.HasValue ? _calories.Value : 0;

            // Speed and pace are set only above 0.01 km, that is 10 m. Shorter or missing
            // distances leave both at their defaults and so avoid a huge pace.
            if (untrackedActivity.TotalDistance > 0.01)
            {
                // Kilometres per hour: 5.2 km over 0.5 h gives 10.4. A zero duration leaves 0.
                untrackedActivity.AverageSpeed = untrackedActivity.TotalDuration.TotalHours > 0 ? untrackedActivity.TotalDistance / untrackedActivity.TotalDuration.TotalHours : 0;

                // Pace is in minutes per kilometre: 30 minutes over 5 km gives 6, stored as six
                // minutes. The check keeps a non-finite value away from TimeSpan.FromMinutes,
                // which throws on NaN or infinity.
                double paceMinutes = untrackedActivity.TotalDuration.TotalMinutes / untrackedActivity.TotalDistance;
                if (!double.IsInfinity(paceMinutes) && !double.IsNaN(paceMinutes))
                    untrackedActivity.Pace = TimeSpan.FromMinutes(paceMinutes);
            }

            // A non-null reply is taken as the server's copy of the activity and replaces the
            // local DTO from here on.
            string activityJson = JsonConvert.SerializeObject(untrackedActivity);
            ActivityDTO postedActivity = await activityRepository.SendActivity(activityJson);
            if (postedActivity != null)
                postedActivity.IsSynced = true;

            // The activity is stored locally either way. When the post returned null, the unsent
            // DTO is kept with IsSynced left as it was built.
            var dealingActivity = postedActivity ?? untrackedActivity;
            var storage = await LocalDatabase.Instance;
            await storage.InsertActivitySession(dealingActivity);

            // The alert is not awaited, so navigation goes ahead while it is still shown.
            UserDialogs.Instance.Alert(
                new AlertConfig
                    {
                        Title = Strings.success,
                        Message = Strings.log_untracked_session_success,
                        OkText = Strings.okText
                    });
            await NavigationService.ReturnToRootAsync();
            IsBusy = false;
            ((Command)SaveActivityCmd).ChangeCanExecute();
        }

        /// <summary>
        /// Shows a date prompt and then a time prompt, both starting from the current ActivityDate,
        /// and sets ActivityDate only after both have closed.
        /// </summary>
        async Task SelectDateTime()
        {
            // The date prompt caps the day at now; the time prompt sets no bound of its own.
            var tempDate = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig
                                                                {
                                                                    SelectedDate = ActivityDate,
                                                                    MaximumDate = DateTime.Now,
                                                                    Title = Strings.log_untracked_session_date,
                                                                    OkText = Strings.okText,
                                                                    CancelText = Strings.cancel,
                                                                    IsCancellable = true
                                                                });

            var tempTime = await UserDialogs.Instance.TimePromptAsync(new TimePromptConfig
            {
                SelectedTime = ActivityDate.TimeOfDay,
                Title = Strings.log_untracked_session_date,
                OkText = Strings.okText,
                CancelText = Strings.cancel,
                IsCancellable = true
            });

            // Each prompt that is cancelled keeps its own part of the old value. For example,
            // picking a new day but cancelling the time keeps the old time of day, such as 14:20,
            // on the new day.
            ActivityDate = (tempDate.Ok ? tempDate.SelectedDate.Date : ActivityDate.Date) + (tempTime.Ok ? tempTime.SelectedTime : ActivityDate.TimeOfDay);
        }

        /// <summary>
        /// Opens the platform duration dialog at the current duration. The result is not returned
        /// here; it arrives later through OnDurationChanged.
        /// </summary>
        public void PerformOpenDurationPicker()
        {
            IDurationPickerService durationPickerService = DependencyService.Get<IDurationPickerService>();
            durationPickerService.OpenDurationDialog(ActivityDuration);

            // The handler removes itself once the picked duration is set, so handlers do not pile
            // up on the shared service and keep this view model alive.
            EventHandler<TimeSpan> onDurationChanged = null;
            onDurationChanged = (sender, args) => { durationPickerService.OnDurationChanged -= onDurationChanged; ActivityDuration = args; };
            durationPickerService.OnDurationChanged += onDurationChanged;
        }

        /// <summary>
        /// Label for the distance field; " (m)" is added only when running on iOS.
        /// </summary>
        public string DistanceTitle => Strings.log_untracked_session_distance + (Device.RuntimePlatform == "iOS" ? " (m)" : "");
    }

    /// <summary>
    /// Pairs an activity type with its localized label for the picker.
    /// </summary>
    public class DisplayActivityType
    {
        public ActivityType Type { get; set; }
        public string Label { get; set; }

        public DisplayActivityType(ActivityType type, string label)
        {
            Type = type;
            Label = label;
        }
    }
}
