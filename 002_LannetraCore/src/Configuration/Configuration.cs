/*
 * Each property joins Xamarin.Essentials' AppDataDirectory with a fixed file name on every read,
 * so nothing is cached. Four of the paths name JSON files and one names the database file.
 */
using System.IO;
using Xamarin.Essentials;

namespace Lannetra.Core.Configuration
{
    /// <summary>
    /// Files of the signed-in user's data, all in the app's data folder.
    /// </summary>
    public static class Configuration
    {
        public static string UserProfilePath => Path.Combine(FileSystem.AppDataDirectory, "userProfile.json");
        public static string CoachingPlanPath => Path.Combine(FileSystem.AppDataDirectory, "coachingPlan.json");
        public static string StressTestPath => Path.Combine(FileSystem.AppDataDirectory, "stressTest.json");
        public static string DeleteActivitiesPath => Path.Combine(FileSystem.AppDataDirectory, "activitiesToDelete.json");
        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, "Lannetra.db3");
    }
}
