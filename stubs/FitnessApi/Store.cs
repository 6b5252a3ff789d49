// Stand-in for the backends' database: accounts, Bearer tokens, activities, steps, feedback forms, plans and the
// fit reference tables, all in memory. Shapes follow the app's DTOs (Core/Models/Dto); enums travel as numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace FitnessApi
{
    public class User
    {
        public string Id = Guid.NewGuid().ToString();
        public string Email;
        public byte[] Salt = RandomNumberGenerator.GetBytes(16);
        public byte[] PasswordHash;
        public DateTime RegistrationDate = Store.Now;
        public string FirstName, LastName, PublicUsername, AppVersion, Idiom, DeviceModel, OSVersion;
        public DateTime Birthday;
        public int Gender, Height, Weight, Device;
        public double WaistSize, RestingHeartRate, Vma;
        public byte[] ProfilePicture;
        public readonly Dictionary<DateTime, int> StepsByDay = new Dictionary<DateTime, int>();
        public readonly List<JObject> FitnessStateFeedbacks = new List<JObject>(), WorkoutFeedbacks = new List<JObject>(),
            PostTrainingFeedbacks = new List<JObject>(), SeniorFitnessTests = new List<JObject>();
        public List<JObject> Plan;   // the sub-cycles of the current coaching plan, null when none

        public void SetPassword(string password) => PasswordHash = Rfc2898DeriveBytes.Pbkdf2(password, Salt, 10000, HashAlgorithmName.SHA256, 32);
        public bool CheckPassword(string password) => PasswordHash != null
            && CryptographicOperations.FixedTimeEquals(PasswordHash, Rfc2898DeriveBytes.Pbkdf2(password ?? "", Salt, 10000, HashAlgorithmName.SHA256, 32));
    }

    /// <summary>A row of the fit-distribution route: the points a session of the activity type earns (FitPointsDistributionDTO).</summary>
    public record FitPointsDistribution(int ActivityType, int FitPoints, int ShareFitPoints);

    public class StoredActivity
    {
        public int Id;
        public string UserId;
        public DateTime StartTime;
        public int ActivityType;
        public JObject Json;
        public int FitPoints => (int?)Json["SessionFitPoints"] ?? 0;
        public double Km => (double?)Json["TotalDistance"] ?? 0;
    }

    public class Store
    {
        /// <summary>Times are naive local times, as the app writes them (no offset in JSON).</summary>
        public static DateTime Now => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);

        public readonly List<User> Users = new List<User>();
        public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();                 // token -> user id
        public readonly Dictionary<(string, string), string> ExternalLogins = new Dictionary<(string, string), string>(); // (provider, key) -> user id
        public readonly List<StoredActivity> Activities = new List<StoredActivity>();
        public readonly List<object> Requests = new List<object>();   // the summary and report requests the server would mail, recorded
        public int NextActivityId = 1, NextPlanId = 1;

        public readonly List<object> FitRanks;
        public readonly int[] RankThresholds = { 0, 5000, 15000, 35000, 70000, 120000, 200000, 320000, 500000, 750000, 1100000, 1600000 };
        public readonly List<FitPointsDistribution> FitPointsDistributions = new List<FitPointsDistribution>();
        public readonly Dictionary<int, int> BonusPoints = new Dictionary<int, int>
        {
            // FitBonusEvent: AllWeekSessionDone, BetterMAS, KCAL, Step, RunningMinute (100/min), WalkingMinute (66/min),
            // Cycling3Km (150 per 3 km), Steps10K (200), EllipticalMinute (30/min), Steps20K (400), Steps3500
            [0] = 500, [1] = 1000, [2] = 10, [3] = 10, [4] = 100, [5] = 66, [6] = 150, [7] = 200, [8] = 30, [9] = 400, [10] = 100,
        };
        public readonly List<object> Partnerships = new List<object>
        {
            new { Id = 1, CreatedOn = new DateTime(2026, 1, 5), UpdatedOn = new DateTime(2026, 1, 5), Name = "Club partenaire",
                  Code = "CLUBPARTENAIRE", Description = "Un mois offert aux membres du club partenaire.", PublicCode = "CLUB2026",
                  PublicName = "Club partenaire", FreeTrialDays = 30, PaidSubscriptionPercentageOff = 0, IsHidden = false,
                  PictureDescriptionURL = (string)null, ExpiresOn = new DateTime(2030, 12, 31), RequiresManualValidation = false,
                  PartnerURL = (string)null, ValidManualCodes = (string)null, ReservedToNewClients = true },
        };

        public Store()
        {
            string[] names = { "Beginner", "Casual", "Regular", "Experienced", "Pro", "Ambassador", "Legend", "SuperLegend", "Intouchable", "Monster", "Monumental", "Colossal" };
            FitRanks = names.Select((n, i) => (object)new { Id = i + 1, FitRank = i, FitRankLabel = n, MinimumFitPoints = RankThresholds[i],
                FitRankIconUri = $"https://fitnessapi.example/static/ranks/{n}.png" }).ToList();
            // ActivityType 0..36: the running, walking and cycling families and their tests earn more than the others.
            for (int type = 0; type <= 36; type++)
                FitPointsDistributions.Add(new FitPointsDistribution(type, type <= 14 ? 200 : 100, 50));
        }

        public User Caller(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            return Tokens.TryGetValue(authorization.Substring(7).Trim(), out var id) ? Users.FirstOrDefault(u => u.Id == id) : null;
        }

        public User FindByEmail(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public string IssueToken(User user)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Tokens[token] = user.Id;
            return token;
        }

        public IEnumerable<StoredActivity> ActivitiesOf(User user) => Activities.Where(a => a.UserId == user.Id);

        /// <summary>The app's own step rule (GamificationSessionFitsViewModel): Step points per whole thousand plus one tier bonus.</summary>
        public int StepPoints(int steps) => steps / 1000 * BonusPoints[3]
            + (steps >= 20000 ? BonusPoints[9] : steps >= 7000 ? BonusPoints[7] : steps >= 3500 ? BonusPoints[10] : 0);

        /// <summary>
        /// A session's fit points by the rule of the app's FitService, on the tables the fit-distribution routes serve:
        /// running, walking and elliptical by the whole minute, cycling by whole 3 km, another type its distribution's
        /// points once it lasts a minute; then, when it earned any, KCAL for a session other than running or cycling,
        /// BetterMAS for a test whose VMA (its 20th lap for the first test, 5th for a later one, times 10) beats the user's,
        /// AllWeekSessionDone when its plan training is done and so is every training of its week.
        /// </summary>
        public int SessionPoints(User user, JObject activity)
        {
            int type = (int?)activity["ActivityType"] ?? 0;
            int minutes = (int)((TimeSpan?)activity["TotalDuration"] ?? TimeSpan.Zero).TotalMinutes;
            bool running = type <= 3 || type == 12 || type == 13 || type == 14, cycling = type >= 4 && type <= 7;
            int points = running ? minutes * BonusPoints[4]
                : type >= 8 && type <= 11 ? minutes * BonusPoints[5]
                : cycling ? (int)(((double?)activity["TotalDistance"] ?? 0) / 3) * BonusPoints[6]
                : type == 15 || type == 16 ? minutes * BonusPoints[8]
                : minutes > 0 ? FitPointsDistributions.FirstOrDefault(d => d.ActivityType == type)?.FitPoints ?? 0 : 0;
            if (points <= 0) return 0;

            double kiloCalories = (double?)activity["KiloCalories"] ?? 0;
            if (!running && !cycling && kiloCalories >= 1) points += (int)kiloCalories * BonusPoints[2];
            int lapIndex = type == 2 ? 19 : type == 3 ? 4 : -1;
            var laps = activity["Laps"] as JArray;
            if ((lapIndex >= 0 && laps?.Count > lapIndex ? ((double?)laps[lapIndex]["TotalDistance"] ?? 0) * 10 : 0) > user.Vma) points += BonusPoints[1];
            int trainingId = (int?)activity["TrainingId"] ?? 0;
            var trainings = user.Plan?.Select(s => s["Trainings"]).FirstOrDefault(t => t.Any(x => trainingId > 0 && (int)x["Id"] == trainingId));
            var training = trainings?.First(x => (int)x["Id"] == trainingId);
            if (training != null && (bool)training["IsDone"]
                && trainings.Where(x => (int)x["TrainingWeekNumber"] == (int)training["TrainingWeekNumber"]).All(x => (bool)x["IsDone"]))
                points += BonusPoints[0];
            return points;
        }

        /// <summary>Fit points: what the server computed for each activity, plus the steps days, optionally from a date on.</summary>
        public int FitPoints(User user, DateTime from = default) =>
            ActivitiesOf(user).Where(a => a.StartTime >= from).Sum(a => a.FitPoints)
            + user.StepsByDay.Where(d => d.Key >= from).Sum(d => StepPoints(d.Value));

        public int RankOf(int points) => Array.FindLastIndex(RankThresholds, t => t <= points);

        public JObject CurrentSubCycle(User user) => user.Plan?.FirstOrDefault(s => (DateTime)s["ExpirationDate"] >= Now.Date);

        public object UserDto(User user)
        {
            var monthStart = new DateTime(Now.Year, Now.Month, 1);
            int points = FitPoints(user);
            return new
            {
                user.Id, user.RegistrationDate, user.LastName, user.FirstName, user.Birthday, user.Email, user.Gender,
                ProfilePictureUri = user.ProfilePicture == null ? null : $"https://fitnessapi.example/media/{user.Id}.jpg",
                ProfilePictureBytes = (byte[])null, user.Height, user.Weight,
                BMI = user.Height > 0 && user.Weight > 0 ? Math.Round(user.Weight / Math.Pow(user.Height / 100.0, 2), 1) : 0,
                user.RestingHeartRate, VMA = user.Vma, user.WaistSize, user.AppVersion, user.Idiom, user.DeviceModel, user.OSVersion,
                CurrentMonthDistance = ActivitiesOf(user).Where(a => a.StartTime >= monthStart).Sum(a => a.Km),
                Roles = new string[0], TotalFitPoints = points, FitRank = RankOf(points),
                HasCoachingPlan = CurrentSubCycle(user) != null, AllowedCoachingPlansLeft = 0, Business = (object)null,
                user.WorkoutFeedbacks, user.FitnessStateFeedbacks, user.PostTrainingFeedbacks,
                Subscriptions = new object[0], ThirdPartyApps = new int[0], user.Device, user.PublicUsername,
                BusinessName = (string)null, BusinessTeamName = (string)null, BugFenderLogging = 0,
            };
        }

        public static string DisplayName(User user) => !string.IsNullOrWhiteSpace(user.PublicUsername) ? user.PublicUsername
            : !string.IsNullOrWhiteSpace(user.FirstName) ? $"{user.FirstName} {(string.IsNullOrEmpty(user.LastName) ? "" : user.LastName[0] + ".")}".Trim()
            : "Anonyme";

        /// <summary>Users by points (ties: earliest registration), competition positions, top 100 plus the caller.</summary>
        public List<object> Ranking(User caller, DateTime from, bool onlyScoring)
        {
            var rows = Users.Select(u => (User: u, Fits: FitPoints(u, from))).Where(r => !onlyScoring || r.Fits > 0 || r.User == caller)
                .OrderByDescending(r => r.Fits).ThenBy(r => r.User.RegistrationDate).ToList();
            return rows.Select((r, i) => (r, i)).Where(x => x.i < 100 || x.r.User == caller).Select(x => (object)new
            {
                x.r.User.Id, Username = DisplayName(x.r.User), x.r.Fits, FitRank = RankOf(FitPoints(x.r.User)),
                Position = (rows.FindIndex(o => o.Fits == x.r.Fits) + 1).ToString(), IsCurrentUser = x.r.User == caller ? 1 : 0,
            }).ToList();
        }

        /// <summary>Stores a feedback form: server-set UserId and dates, replacing the same day's entry.</summary>
        public static void SaveDaily(List<JObject> list, JObject form, User user)
        {
            form["UserId"] = user.Id;
            if ((DateTime?)form["CreatedOn"] is not DateTime created || created == DateTime.MinValue) form["CreatedOn"] = Now;
            form["UpdatedOn"] = Now;
            list.RemoveAll(f => ((DateTime)f["CreatedOn"]).Date == ((DateTime)form["CreatedOn"]).Date);
            list.Add(form);
        }
    }
}
