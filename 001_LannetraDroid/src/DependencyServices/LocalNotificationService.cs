using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Lannetra.Core.DependencyServices;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocalNotificationService))]
namespace Lannetra.Droid.DependencyServices
{
    /// <summary>
    /// Posts the app's own notifications. A tap opens SplashScreenActivity with the extras it reads
    /// (RedirectTo, message and the values of the notification), and the activity hands them back through
    /// ReceiveNotification.
    /// </summary>
    public class LocalNotificationService : ILocalNotificationService
    {
        const string ChannelId = "70";

        // Numbered above the session's notification, which these must not replace.
        int notificationId = (int)Lannetra.Core.Models.SessionActivity.FreeSessionActivityNotificationNotificationKind.ActivityProgess;
        EventHandler<ReceiveNotificationParam> notificationReceived;
        ReceiveNotificationParam pendingNotification;

        /// <summary>
        /// A notification tapped on a cold start arrives before any page listens; it goes to the first
        /// handler that subscribes. Only the last handler, the home page the user is on, gets a tap.
        /// </summary>
        public event EventHandler<ReceiveNotificationParam> NotificationReceived
        {
            add
            {
                notificationReceived = value;
                var pending = pendingNotification;
                pendingNotification = null;
                if (pending != null)
                    value(this, pending);
            }
            remove => notificationReceived -= value;
        }

        public void Initialize()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                NotificationManager.CreateNotificationChannel(new NotificationChannel(ChannelId, "Notifications", NotificationImportance.Default));
        }

        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            var intent = NewIntent(message).PutExtra("title", title);
            if (notifyTime.HasValue && notifyTime.Value > DateTime.Now)
                Device.StartTimer(notifyTime.Value - DateTime.Now, () => { Post(title, message, intent); return false; });
            else
                Post(title, message, intent);
        }

        public void ReceiveNotification(ReceiveNotificationParam receiveParams)
        {
            if (notificationReceived == null)
                pendingNotification = receiveParams;
            else
                notificationReceived(this, receiveParams);
        }

        public void SendStepCountNotification(string message, int stepCount)
        {
            Post("Lannetra", message, NewIntent(message).PutExtra("RedirectTo", "Steps").PutExtra("Steps", stepCount));
        }

        /// <summary>
        /// Only a session that earned FITs opens their detail when tapped; otherwise the message says why there
        /// are none and a tap just opens the app.
        /// </summary>
        public void SendActivityFitsNotification(string message, double distance, int kcal, int fitsBeforeUpdate, string dictionaryPoints, bool hasEarnFits)
        {
            var intent = NewIntent(message);
            if (hasEarnFits)
            {
                intent.PutExtra("RedirectTo", "ActivityFits")
                    .PutExtra("Distance", distance)
                    .PutExtra("Kcal", kcal)
                    .PutExtra("FitsBeforeUpdate", fitsBeforeUpdate)
                    .PutExtra("DictionaryPoints", dictionaryPoints);
            }
            else
            {
                intent.PutExtra("title", "Lannetra");
            }

            Post("Lannetra", message, intent);
        }

        static Context AppContext => Android.App.Application.Context;

        static NotificationManager NotificationManager => (NotificationManager)AppContext.GetSystemService(Context.NotificationService);

        static Intent NewIntent(string message) =>
            new Intent(AppContext, typeof(SplashScreenActivity)).SetFlags(ActivityFlags.SingleTop).PutExtra("message", message);

        void Post(string title, string message, Intent intent)
        {
            Initialize();
            int id = ++notificationId;
            var notification = new NotificationCompat.Builder(AppContext, ChannelId)
                .SetContentIntent(PendingIntent.GetActivity(AppContext, id, intent, PendingIntentFlags.UpdateCurrent))
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetSmallIcon(Resource.Drawable.icon_notification)
                .Build();
            NotificationManager.Notify(id, notification);
        }
    }
}
