/*
 * Carries a user's profile as exchanged with the server: identity, body measurements, device
 * details, fit points and rank, coaching plan data, business, feedback lists, subscriptions and
 * linked third-party apps. It derives from BaseModel, but only TotalFitPoints raises
 * PropertyChanged. A bound view therefore refreshes when fit points change, but not when other
 * properties are set.
 */
using Lannetra.Core.Models.Base;
using Lannetra.Core.Models.Commons;
using System;
using System.Collections.Generic;

namespace Lannetra.Core.Models.Dto
{
    public class UserDTO : BaseModel
    {
        /// <summary>
        /// Backing field for TotalFitPoints; assign through the property so the change is
        /// announced.
        /// </summary>
        private int _totalFitPoints;

        public string Id { get; set; }
        public DateTime RegistrationDate { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public DateTime Birthday { get; set; }
        public string Email { get; set; }
        public Gender Gender { get; set; }
        public string ProfilePictureUri { get; set; }

        /// <summary>
        /// The picture can arrive as a URI or as raw bytes, and nothing in this class keeps the two
        /// in step.
        /// </summary>
        public byte[] ProfilePictureBytes { get; set; }

        public int Height { get; set; } // cm
        public int Weight { get; set; } // kg
        /// <summary>
        /// BMI is stored as given; nothing here computes it from Height and Weight.
        /// </summary>
        public double BMI { get; set; }
        public double RestingHeartRate { get; set; }
        public double VMA { get; set; } // km/h
        public double WaistSize { get; set; }

        public string AppVersion { get; set; }
        public string Idiom { get; set; }
        public string DeviceModel { get; set; }
        public string OSVersion { get; set; }

        public double CurrentMonthDistance { get; set; }

        //Roles
        public List<string> Roles { get; set; }

        // FIT POINTS
        public int TotalFitPoints
        {
            get
            {
                return this._totalFitPoints;
            }
            set
            {
                this._totalFitPoints = value;
                OnPropertyChanged(nameof(TotalFitPoints));
            }
        }

        //FIT RANK
        public FitRank FitRank { get; set; }

        // COACHING PLAN
        public bool HasCoachingPlan { get; set; }
        public int AllowedCoachingPlansLeft { get; set; }

        //Business
        public BusinessDTO Business { get; set; }

        // Feedbacks
        public List<WorkoutFeedbackDTO> WorkoutFeedbacks { get; set; }
        public List<FitnessStateFeedbackDTO> FitnessStateFeedbacks { get; set; }
        public List<PostTrainingFeedbackDTO> PostTrainingFeedbacks { get; set; }

        // Subscription
        public List<SubscriptionDTO> Subscriptions { get; set; }

        // 3rd Party Apps
        public List<ThirdPartyApp> ThirdPartyApps { get; set; }

        public DevicePlatform Device { get; set; }

        public string PublicUsername { get; set; }

        public string BusinessName { get; set; }
        public string BusinessTeamName { get; set; }

        public BugFenderLogging BugFenderLogging { get; set; }
    }
}
