// Stand-in for Android.App of Mono.Android: activities, services, notifications, pending intents and the date
// dialog, as the Droid code uses them. Nothing is drawn; AndroidSystem records what Android would do.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// What the phone's system did for the app (notifications, services, intents, permissions), for the
    /// program that plays the phone and for tests to read, and the hooks through which that program acts.
    /// </summary>
    public static class AndroidSystem
    {
        public static string PackageName { get; set; } = "com.lannetra.lannetrabeta";

        public static float FontScale { get; set; } = 1f;

        public static NotificationManager NotificationManager { get; } = new NotificationManager();

        public static PowerManager PowerManager { get; } = new PowerManager();

        public static ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>Permissions the user denied; every other one counts as granted.</summary>
        public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();

        /// <summary>Intents that opened an activity, in order.</summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>Activities started for a result, waiting for the program to answer through OnActivityResult.</summary>
        public static List<(Intent Intent, int RequestCode)> ActivitiesForResult { get; } = new List<(Intent, int)>();

        /// <summary>Running services by class.</summary>
        public static Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();

        /// <summary>The running activity; an intent addressed to its class reaches it through OnNewIntent (SingleTop).</summary>
        public static Activity CurrentActivity { get; set; }

        internal static void StartActivity(Intent intent)
        {
            StartedActivities.Add(intent);
            if (CurrentActivity != null && intent.Component == CurrentActivity.GetType())
                Looper.Post(() => CurrentActivity.OnNewIntent(intent));
        }

        internal static ComponentName StartService(Intent intent, bool foreground)
        {
            var type = intent.Component;
            if (type == null)
                return null;
            Looper.Post(() =>
            {
                if (!Services.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    Services[type] = service;
                    service.OnCreate();
                }

                service.OnStartCommand(intent, 0, ++service.StartCount);
            });
            return new ComponentName(type);
        }
    }

    public class Application : Context
    {
        /// <summary>The application context; the program that plays the phone sets it at start.</summary>
        public static Context Context { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Activity : Context
    {
        public virtual Intent Intent { get; set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) =>
            AndroidSystem.ActivitiesForResult.Add((intent, requestCode));
    }

    public enum StartCommandFlags
    {
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    public abstract class Service : Context
    {
        internal int StartCount;

        /// <summary>The notification of StartForeground while the service is in the foreground, else null.</summary>
        public Notification ForegroundNotification { get; private set; }

        public int ForegroundId { get; private set; }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            ForegroundNotification = notification;
            AndroidSystem.NotificationManager.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundNotification != null)
                AndroidSystem.NotificationManager.Cancel(ForegroundId);
            ForegroundNotification = null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    /// <summary>A posted notification: what the status bar would show and what a tap or button sends.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string BigText { get; set; }
        public string Ticker { get; set; }
        public int SmallIcon { get; set; }
        public Android.Graphics.Bitmap LargeIcon { get; set; }
        public int Color { get; set; }
        public Android.Net.Uri Sound { get; set; }
        public long[] Vibrate { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public List<(int Icon, string Title, PendingIntent Intent)> Actions { get; } = new List<(int, string, PendingIntent)>();

        public override string ToString() => $"{Title}: {Text}" + (Actions.Count == 0 ? "" : " [" + string.Join("] [", Actions.ConvertAll(a => a.Title)) + "]");
    }

    public enum NotificationImportance
    {
        None = 0,
        Low = 2,
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public Android.Net.Uri Sound { get; private set; }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>The notifications in the status bar, by id.</summary>
        public Dictionary<int, Notification> Posted { get; } = new Dictionary<int, Notification>();

        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification) => Posted[id] = notification;

        public void Cancel(int id) => Posted.Remove(id);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
    }

    /// <summary>An intent handed to the system to send later (a notification tap or button).</summary>
    public class PendingIntent : Java.Lang.Object
    {
        private readonly Action<Intent> _send;

        private PendingIntent(Intent intent, Action<Intent> send)
        {
            Intent = intent;
            _send = send;
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, AndroidSystem.StartActivity);

        public static PendingIntent GetForegroundService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, i => AndroidSystem.StartService(i, true));

        public void Send() => _send(Intent);
    }

    /// <summary>A date dialog: shown is recorded; the program picks a date through <see cref="Pick"/>.</summary>
    public class DatePickerDialog : Java.Lang.Object
    {
        private readonly EventHandler<DateSetEventArgs> _callBack;

        public DatePickerDialog(Context context, int themeResId, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
        {
            _callBack = callBack;
            ThemeResId = themeResId;
            Year = year;
            Month = monthOfYear;
            Day = dayOfMonth;
        }

        public static DatePickerDialog Showing { get; private set; }

        public int ThemeResId { get; }
        public int Year { get; }
        public int Month { get; }
        public int Day { get; }

        public void Show() => Showing = this;

        public void Dismiss()
        {
            if (Showing == this)
                Showing = null;
        }

        /// <summary>The user sets a date and taps OK.</summary>
        public void Pick(DateTime date)
        {
            Dismiss();
            _callBack?.Invoke(this, new DateSetEventArgs(date));
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }
}
