using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;

namespace Lannetra.Core.Services
{
    /// <summary>
    /// Service for managing club-specific features and configurations
    /// </summary>
    public static class ClubService
    {
        /// <summary>
        /// Checks if a user is a club member
        /// </summary>
        /// <param name="user">The user to check</param>
        /// <returns>True if user is a club member, false otherwise</returns>
        public static bool IsClubMember(UserDTO user)
        {
            // Null user and null Business both count as not a member, so the other checks can read
            // user.Business.Type without a null test.
            return user != null && user.Business != null && 
                   user.Business.Type != BusinessType.Unknown;
        }

        /// <summary>
        /// Checks if a user belongs to a sports club
        /// </summary>
        /// <param name="user">The user to check</param>
        /// <returns>True if user belongs to a sports club, false otherwise</returns>
        public static bool IsSportsClubMember(UserDTO user)
        {
            // A new sports type added to BusinessType is not a sports club here until it is
            // listed; otherwise it still counts as a member.
            return IsClubMember(user) && 
                   (user.Business.Type == BusinessType.Sports ||
                    user.Business.Type == BusinessType.SportsBasketball ||
                    user.Business.Type == BusinessType.SportsFootball ||
                    user.Business.Type == BusinessType.SportsHandball ||
                    user.Business.Type == BusinessType.SportsHockey ||
                    user.Business.Type == BusinessType.SportsRunning ||
                    user.Business.Type == BusinessType.SportsTennis);
        }

        /// <summary>
        /// Checks if a user belongs to a high school club
        /// </summary>
        /// <param name="user">The user to check</param>
        /// <returns>True if user belongs to a high school club, false otherwise</returns>
        public static bool IsHighSchoolClubMember(UserDTO user)
        {
            // School, HighSchool and the country-specific high school types all count as high
            // school clubs.
            return IsClubMember(user) && 
                   (user.Business.Type == BusinessType.HighSchool ||
                    user.Business.Type == BusinessType.School ||
                    user.Business.Type == BusinessType.HighSchoolBelgium ||
                    user.Business.Type == BusinessType.HighSchoolFrance);
        }

        /// <summary>
        /// Gets the club type for a user
        /// </summary>
        /// <param name="user">The user to check</param>
        /// <returns>The business type of the user's club</returns>
        public static BusinessType GetClubType(UserDTO user)
        {
            // Returns Unknown for a null user or missing Business instead of throwing.
            return IsClubMember(user) ? user.Business.Type : BusinessType.Unknown;
        }

        /// <summary>
        /// Gets the club-specific exercise name for a given week and day
        /// </summary>
        /// <param name="trainingWeek">The training week</param>
        /// <param name="trainingDay">The training day</param>
        /// <returns>The exercise name or empty string if not found</returns>
        public static string GetClubPlanExerciseName(int trainingWeek, int trainingDay)
        {
            // Only week 4 has its own day order; any other week number, including 0 or negative
            // values, falls through to the regular plan.
            switch (trainingWeek)
            {
                case 4: // week 4 differs from the other weeks
                    switch (trainingDay)
                    {
                        case 1:
                            return Strings.exercice_next_day_match;
                        case 2:
                            return Strings.evaluation;
                        case 3:
                            return Strings.MAS;
                        case 4:
                            return Strings.exerciseName_vma;
                        // Days outside 1 to 4 return an empty string rather than null, so callers
                        // must check for empty text.
                        default: return "";
                    }

                // Regular weeks put MAS on day 2 and endurance on day 3, while week 4 puts
                // evaluation on day 2 and moves MAS to day 3; days 1 and 4 match in both.
                default:
                    switch (trainingDay)
                    {
                        case 1:
                            return Strings.exercice_next_day_match;
                        case 2:
                            return Strings.MAS;
                        case 3:
                            return Strings.exercice_endurance;
                        case 4:
                            return Strings.exerciseName_vma;
                        default:
                            return "";
                    }
            }
        }
    }
}
