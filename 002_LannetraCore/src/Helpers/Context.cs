/*
 * Holds app-wide state in one shared object: the signed-in user and access token, the user's
 * location, an HttpClient, the fixed list of selectable activity types, and the current activity
 * choice and its parameters. Callers read and write it through Instance. Only CurrentUser notifies
 * listeners when it changes, so UI bound to the other properties is not told when they are
 * assigned.
 */
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Steps;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Lannetra.Core.Helpers
{
    public class Context : System.ComponentModel.INotifyPropertyChanged
    {
        private static Context _instance;
        private UserDTO _currentUser;

        /// <summary>
        /// Creates the shared object on first read and returns that same object afterwards. The
        /// constructor is public, so a Context built with new has its own separate state and its
        /// own HttpClient.
        /// </summary>
        public static Context Instance => _instance ?? (_instance = new Context());

        public Context()
        {
            // Each Context has one HttpClient, which callers reach through the HttpClient
            // property.
            HttpClient = new System.Net.Http.HttpClient();

            // Seven choices: running, walking and cycling each come in an outdoor and an indoor
            // variant, and elliptical is indoor only. The display texts are read from Strings
            // once, when the Context is built.
            SessionActivityTypes = new List<SessionActivityType>
            {
                new SessionActivityType(){ DisplayTxt = Strings.home_outdoorrunning, ActivityType = ActivityType.Running, Type = ActivitySessionTypeEnum.OUTDOOR },
                new SessionActivityType(){ DisplayTxt = Strings.home_indoorrunning, ActivityType = ActivityType.Running, Type = ActivitySessionTypeEnum.INDOOR },
                new SessionActivityType(){ DisplayTxt = Strings.home_outdoorwalking, ActivityType = ActivityType.Walking, Type = ActivitySessionTypeEnum.OUTDOOR },
                new SessionActivityType(){ DisplayTxt = Strings.home_indoorwalking, ActivityType = ActivityType.Walking, Type = ActivitySessionTypeEnum.INDOOR },
                new SessionActivityType(){ DisplayTxt = Strings.home_outdoorcycling, ActivityType = ActivityType.Cycling, Type = ActivitySessionTypeEnum.OUTDOOR },
                new SessionActivityType(){ DisplayTxt = Strings.home_indoorcycling, ActivityType = ActivityType.Cycling, Type = ActivitySessionTypeEnum.INDOOR },
                new SessionActivityType(){ DisplayTxt = Strings.home_elliptical, ActivityType = ActivityType.Elliptical, Type = ActivitySessionTypeEnum.INDOOR }
                };
        }

        public System.Net.Http.HttpClient HttpClient { get; set; }
        public string UserAccessToken { get; set; }
        public Location UserCurrentLocation { get; set; }
        public List<SessionActivityType> SessionActivityTypes { get; set; }
        public bool IsOutside { get; set; }
        public SessionActivityType CurrentActivityType { get; set; }
        public ObservableListCollection<ActivityParams> FreeSessionParams { get; set; }

        public UserDTO CurrentUser
        {
            get => _currentUser;
            // Raises PropertyChanged on every assignment, even when the same user is assigned
            // again. UserInitials depends on this value, but no change event is raised for
            // UserInitials.
            set
            {
                _currentUser = value;
                OnPropertyChanged(nameof(CurrentUser));
            }
        }

        public string UserInitials
        {
            get
            {
                // With no user, or with both names null or empty, the result is the fixed value
                // "F".
                if (CurrentUser == null || (string.IsNullOrEmpty(CurrentUser.LastName) && string.IsNullOrEmpty(CurrentUser.FirstName)))
                {
                    return "F";
                }
                // Last-name initial first, then the first-name initial. For LastName "Doe" and
                // FirstName "Ann" this gives "DA". A null or empty name adds nothing, so a user with
                // only FirstName "Ann" gives "A".
                return $"{(string.IsNullOrEmpty(CurrentUser.LastName) ? "" : CurrentUser.LastName.Substring(0, 1))}{(string.IsNullOrEmpty(CurrentUser.FirstName) ? "" : CurrentUser.FirstName.Substring(0, 1))}";
            }
        }

        public List<ActivityDTO> PerformanceActivities { get; set; }
        public StepsParams StepsParams { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
