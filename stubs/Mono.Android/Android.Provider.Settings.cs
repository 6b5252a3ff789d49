// Stand-in for Android.Provider.Settings and CalendarContract of Mono.Android: the intent actions, URIs and column
// names the Droid services put in the intents they send (the intents themselves are recorded by AndroidSystem).
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
    }

    public static class CalendarContract
    {
        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");

            public static class InterfaceConsts
            {
                public const string Title = "title";
                public const string Description = "description";
            }
        }
    }
}
