// Stand-in for Android.Content, .Content.PM and .Content.Res of Mono.Android: contexts, intents, the content
// resolver and resources, as the Droid code uses them. What Android would do with an intent is recorded in
// Android.App.AndroidSystem.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.Res;
using Android.Database;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Context answers for the package, content resolver, notification and power services from the
    /// shared AndroidSystem and hands activity and service starts to it, where tests read what the
    /// app asked of the phone; Intent keeps its extras in a Bundle made on the first PutExtra, and
    /// the Resources types carry only a font scale.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        private Resources _resources;

        public virtual string PackageName => AndroidSystem.PackageName;

        public virtual ContentResolver ContentResolver => AndroidSystem.ContentResolver;

        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public virtual Resources Resources => _resources ?? (_resources = new Resources(new Configuration { FontScale = AndroidSystem.FontScale }));

        /// <summary>The theme set last (a Resource.Style id).</summary>
        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid) => ThemeResId = resid;

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration) =>
            new Context { _resources = new Resources(overrideConfiguration) };

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return AndroidSystem.NotificationManager;
                case PowerService:
                    return AndroidSystem.PowerManager;
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(intent);

        public virtual ComponentName StartService(Intent service) => AndroidSystem.StartService(service, false);

        public virtual ComponentName StartForegroundService(Intent service) => AndroidSystem.StartService(service, true);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456,
        SingleTop = 536870912,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";

        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// Only the type is kept as Component and the context is ignored, unlike Android, which
        /// also takes the component's package from the context.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>The activity or service class the intent is addressed to.</summary>
        public Type Component { get; set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>Null when no extra was put, as on Android.</summary>
        public Bundle Extras => _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, double value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public string GetStringExtra(string name) => _extras?.Get(name) as string;

        public int GetIntExtra(string name, int defaultValue) => _extras?.Get(name) is int v ? v : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.Get(name) is bool v ? v : defaultValue;

        public double GetDoubleExtra(string name, double defaultValue) => _extras?.Get(name) is double v ? v : defaultValue;

        private Intent Put(string name, object value)
        {
            (_extras ?? (_extras = new Bundle())).Values[name] = value;
            return this;
        }

        public override string ToString()
        {
            var text = $"Intent({Component?.Name ?? Action}" + (Data == null ? "" : " " + Data);
            if (_extras != null)
                foreach (var pair in _extras.Values)
                    text += $" {pair.Key}={pair.Value}";
            return text + ")";
        }
    }

    /// <summary>The phone's content providers: files put in <see cref="Files"/> by the program or tests, by URI.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (!Files.TryGetValue(uri.ToString(), out var bytes))
                throw new FileNotFoundException("No content provider file for " + uri);
            return new MemoryStream(bytes, false);
        }

        /// <summary>No provider here keeps a media data column: the query gives no cursor.</summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        UiMode = 512,
    }

    [Flags]
    public enum ForegroundService
    {
        Location = 8,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }
    }

    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1f;

        public void SetToDefaults() => FontScale = 1f;
    }

    public class Resources : Java.Lang.Object
    {
        public Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; private set; }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>
        /// The metrics argument is ignored here, unlike Android, which applies the given display
        /// metrics along with the configuration.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) => Configuration = config;
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        void Close();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        bool MoveToFirst();
    }
}
