/*
 * Receives Firebase push traffic for the app. A new token is registered with the Azure
 * Notification Hub under the signed-in user's email tag, the same way as the instance-id service.
 * A data message is read for three optional keys: message, redirect and url. A non-empty message
 * becomes a local notification whose tap opens SplashScreenActivity with those values as intent
 * extras. Every notification is posted under the same id, so a newer one replaces the one before.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Iid;
using Firebase.Messaging;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Services;
using Lannetra.Droid.Services.Notification;
using WindowsAzure.Messaging;

namespace Lannetra.Droid.Services.Notification
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class LannetraFirebaseMessagingService : FirebaseMessagingService
    {
        private const string TAG = "LannetraFirebaseService";

        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
            Log.Debug(TAG, "FCM token received");
            // The name is fully qualified because Android.Content is imported too and also has a
            // Context type.
            var login = Lannetra.Core.Helpers.Context.Instance.CurrentUser?.Email;

            if (!string.IsNullOrEmpty(login))
                SendRegistrationToServer(p0, login);
        }

        void SendRegistrationToServer(string token, string login)
        {
            // Register with NotificationHub
            var hub = new NotificationHub("YOUR_NOTIFICATION_HUB_NAME",
                        "Endpoint=sb://your-namespace.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY", this);

            var tags = new List<string>() { login };
            var regID = hub.Register(token, tags.ToArray()).RegistrationId;

            Log.Debug(TAG, $"Successful registration of ID {regID}");
        }

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            // These are the defaults when a key is absent: no text, redirect Home, no url.
            var body = "";
            var redirect = NotificationRedirect.Home;
            var url = "";

            if (remoteMessage?.Data != null)
            {
                try { 
                    if (remoteMessage.Data.ContainsKey("message"))
                    {
                        body = remoteMessage.Data["message"];
                    }

                    if (remoteMessage.Data.ContainsKey("redirect"))
                    {
                        // The value arrives as a decimal string, for example "7". A non-numeric
                        // value makes int.Parse throw, and the empty catch below then ends
                        // handling with no notification.
                        redirect = (NotificationRedirect)int.Parse(remoteMessage.Data["redirect"]);
                    }

                    if (remoteMessage.Data.ContainsKey("url"))
                    {
                        url = remoteMessage.Data["url"];
                    }

                    // Without text nothing is shown, even if redirect or url arrived.
                    if (!String.IsNullOrEmpty(body))
                    {
                        createNotification(body, (int)redirect, url);
                    }
                } catch(Exception)
                {

                }
            }
        }

        //This method is only generating push notification
        private void createNotification(string message, int redirect, string url)
        {
            var manager = GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;

            var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            // Android reads this pattern as wait 500 ms, then vibrate 500 ms.
            var vibration = new long[] { 500, 500 };


            Android.App.Notification notification;
            Intent resultIntent = new Intent(this, typeof(SplashScreenActivity));
            // The extras carry the names SplashScreenActivity reads when the notification is tapped.
            resultIntent.PutExtra("title", "Lannetra");
            resultIntent.PutExtra("message", message);

            // A negative redirect adds no RedirectTo extra; otherwise the enum name is passed. A
            // number with no matching enum member is passed as its digits, since Enum.ToString
            // falls back to them.
            if (redirect >= 0)
            {
                resultIntent.PutExtra("RedirectTo", ((NotificationRedirect)redirect).ToString());

                // Only redirect 7 forwards the url; for other targets it is dropped.
                if (redirect == 7 && !String.IsNullOrEmpty(url))
                {
                    resultIntent.PutExtra("url", url);   
                }
            }

            // On Android 8 and later a notification is shown only on an existing channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Calling this again with an existing id does not add a second channel, so it can
                // run for every message.
                manager.CreateNotificationChannel(new NotificationChannel("70", "Notifications", NotificationImportance.Default));
            }

            // The builder must use the channel id created above. Request code 0 with UpdateCurrent
            // reuses one pending intent, so tapping an older notification delivers the newest
            // extras.
            notification = new NotificationCompat.Builder(this, "70")
                                      .SetContentIntent(PendingIntent.GetActivity(this, 0,
                                          resultIntent, PendingIntentFlags.UpdateCurrent))
                                      .SetContentTitle("Lannetra")
                                      .SetChannelId("70")
                                      .SetSmallIcon(Resource.Drawable.icon_notification)
                                      .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_initial_logo))
                                      .SetTicker("Lannetra")
                                      .SetSound(uri)
                                      .SetVibrate(vibration)
                                      .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                                      .SetContentText(message)
                                      .Build();

            // Publish the notification:
            manager.Notify(1, notification);
        }
    }
}
