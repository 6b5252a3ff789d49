/*
 * When Firebase hands the app a refreshed messaging token, this service registers that token with
 * an Azure Notification Hub. The registration carries a single tag holding the signed-in user's
 * email, so pushes can be addressed to that user. With no signed-in user nothing is registered,
 * and the token is not kept.
 */
using System.Collections.Generic;

using Android.App;
using Android.Util;
using Firebase.Iid;
using Lannetra.Core.Helpers;
using Lannetra.Core.Services;
using WindowsAzure.Messaging;
using Xamarin.Essentials;

using NotificationHub = WindowsAzure.Messaging.NotificationHub;

namespace Lannetra.Droid.Services.Notification
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class LannetraFirebaseIdService : FirebaseInstanceIdService
    {
        private const string TAG = "FirebaseMessaging";
        NotificationHub hub;

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "FCM token received");

            var login = Context.Instance.CurrentUser?.Email;

            if (!string.IsNullOrEmpty(login))
                SendRegistrationToServer(refreshedToken, login);
        }

        void SendRegistrationToServer(string token, string login)
        {
            // Register with NotificationHub
            hub = new NotificationHub("YOUR_NOTIFICATION_HUB_NAME",
                        "Endpoint=sb://your-namespace.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY", this);

            var tags = new List<string>() { login };
            // Register returns a registration whose id is used only for the log line. The tag
            // array holds just the login.
            var regID = hub.Register(token, tags.ToArray()).RegistrationId;

            Log.Debug(TAG, $"Successful registration of ID {regID}");
        }
    }
}
