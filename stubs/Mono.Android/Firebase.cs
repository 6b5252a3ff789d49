// Stand-in for Firebase (app, Crashlytics, instance id, messaging), the Azure Notification Hub client and the Facebook
// SDK: nothing goes over the network, so logs, recorded exceptions and hub registrations go nowhere; a push message is
// delivered by calling OnMessageReceived.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context) => Instance ?? (Instance = new FirebaseApp());
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public bool CollectionEnabled { get; private set; }

        public void SetCrashlyticsCollectionEnabled(bool enabled) => CollectionEnabled = enabled;

        /// <summary>Crash reports would go to Firebase; nothing leaves this machine and no one reads them here.</summary>
        public void Log(string message)
        {
        }

        public void RecordException(Java.Lang.Throwable throwable)
        {
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>This install's messaging token.</summary>
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }

    public class FirebaseInstanceIdService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    /// <summary>A push message with its data keys.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }
}

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        private readonly string _name;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            _name = notificationHubPath;
        }

        public Registration Register(string pnsHandle, params string[] tags) => new Registration(_name, pnsHandle, tags);
    }

    public class Registration : Java.Lang.Object
    {
        internal Registration(string hub, string pnsHandle, string[] tags)
        {
            Hub = hub;
            PnsHandle = pnsHandle;
            Tags = tags;
        }

        public string RegistrationId { get; } = Guid.NewGuid().ToString("N");
        public string Hub { get; }
        public string PnsHandle { get; }
        public string[] Tags { get; }
    }
}

namespace Xamarin.Facebook
{
    public static class FacebookSdk
    {
        public static string ApplicationId { get; set; }

        public static bool IsInitialized { get; private set; }

        public static void SdkInitialize(Context context) => IsInitialized = true;
    }
}
