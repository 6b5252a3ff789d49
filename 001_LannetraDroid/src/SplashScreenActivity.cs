/*
 * Acts as the Android launcher activity that boots the Forms app: it sets up Firebase, Facebook,
 * dialogs, image caching, Essentials and Forms, hands itself to the platform services, then loads
 * the shared app. It also routes results back into the shared code. Picked gallery images complete
 * a pending task as raw pixel bytes, Google sign-in results go out through MessagingCenter, and
 * notification intents become notification parameters. A "RegisterHub" message starts a background
 * registration of the device with Azure Notification Hubs.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Acr.UserDialogs;
using Firebase.Crashlytics;
using FFImageLoading.Forms.Platform;
using Lannetra.Core.DependencyServices;
using Xamarin.Facebook;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Firebase;
using Android.Runtime;
using Xamarin.Essentials;
using Lannetra.Core.Models;
using Firebase.Iid;
using Android.Util;
using Android.Graphics;
using Java.Nio;
using WindowsAzure.Messaging;

namespace Lannetra.Droid
{
    /// <summary>
    /// SingleTop sends a tap on a notification to OnNewIntent when this activity is already on top,
    /// and UiMode in ConfigurationChanges keeps a light or dark switch from recreating it.
    /// </summary>
    [Activity(Label = "Lannetra", Icon = "@mipmap/ic_launcher", Name = "com.lannetra.lannetrabeta.SplashScreenActivity", Theme = "@style/Lannetra.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.UiMode, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class SplashScreenActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Must be assigned a fresh source before the image picker is started, because
        /// OnActivityResult completes it, and a TaskCompletionSource throws if SetResult is called
        /// twice.
        /// </summary>
        public TaskCompletionSource<byte[]> PickImageTaskCompletionSource { set; get; }

        /// <summary>
        /// Request code that OnActivityResult matches for the image picker; it has to differ from
        /// 143, which that method treats as Google sign-in.
        /// </summary>
        public static readonly int PickImageId = 4231;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Replaces the splash theme with the main app theme before base.OnCreate inflates any
            // views.
            SetTheme(Resource.Style.Lannetra);
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            FirebaseApp.InitializeApp(Android.App.Application.Context);

            // FirebaseApp must be initialized first, or the Crashlytics instance cannot be
            // obtained.
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCrashlyticsCollectionEnabled(true);

            base.OnCreate(savedInstanceState);

            // Facebook SDK initialization
            Xamarin.Facebook.FacebookSdk.ApplicationId = "YOUR_FACEBOOK_APP_ID";
            Xamarin.Facebook.FacebookSdk.SdkInitialize(Android.App.Application.Context);

            // FacebookLogin initialization
            Plugin.FacebookClient.FacebookClientManager.Initialize(this);

            // UserDialogs initialization
            UserDialogs.Init(this);

            // Images initialization
            CachedImageRenderer.Init(true);

            // Initialize Xamarin.Essentials
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Xamarin Forms initialization
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            // These activity references are set before LoadApplication, so services the shared app
            // calls while starting already have an activity to work with.
            DependencyServices.StepCounterService.Activity = this;
            DependencyServices.GoogleSignInService.Activity = this;
            DependencyServices.GoogleClientManager.CurrentActivity = this;
            DependencyServices.ImageResizerService.Activity = this;

            // Subscribed before LoadApplication so a "RegisterHub" message sent during app
            // start-up is not missed.
            MessagingCenter.Instance.Subscribe<global::Lannetra.Core.Services.Notification.FirebaseNotificationService>(this, "RegisterHub", RegisterHub);
            LoadApplication(new global::Lannetra.UI.App());
            // Handles the case where the app was launched by tapping a notification.
            CreateNotificationFromIntent(Intent);
        }

        private void RegisterHub(global::Lannetra.Core.Services.Notification.FirebaseNotificationService obj)
        {
            // Registration is a blocking network call, so it runs on a pool thread to keep it off
            // the UI thread.
            Task.Run(() =>
            {
                try
                {
                    var hub = new NotificationHub("lannetraNotificationHub", "Endpoint=sb://notificationnamespace.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY", this);

                    List<string> tags = new List<string>
                    {
                        Core.Helpers.Context.Instance.CurrentUser?.Email
                    };

                    // register device with Azure Notification Hub using the token from FCM
                    var result = hub.Register(Firebase.Iid.FirebaseInstanceId.Instance.Token, tags.ToArray()).RegistrationId;
                }
                catch (Exception ex)
                {
                    // Failures are only recorded to Crashlytics, and nothing reports them to the
                    // caller, so a failed registration is silent apart from the crash log.
                    FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
                }

            });
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {

            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 143)
            {
                // Google Sign In
                MessagingCenter.Instance.Send<SplashScreenActivity, Intent>(this, "GoogleSignIn", data);
            }
            else if (requestCode == PickImageId)
            {

                // A cancelled pick or a missing intent still completes the task, with null, so an
                // awaiting caller never hangs.
                if ((resultCode == Result.Ok) && (data != null))
                {
                    Android.Net.Uri uri = data.Data;
                    string path = getPath(uri);

                    Bitmap bitmap = null;

                    bitmap = BitmapFactory.DecodeStream(ContentResolver.OpenInputStream(uri));
                    uri.ToString();
                    // The decoded bitmap is rotated to match its EXIF orientation, so the bytes
                    // come out upright.
                    var correctedPic = Lannetra.Droid.Helpers.ExifUtil.rotateBitmap(uri, bitmap);

                    // The buffer holds raw pixel rows with no header. For example, a 1080×1920
                    // ARGB_8888 bitmap has 4320 row bytes, giving 8,294,400 bytes. Copying moves the
                    // buffer's position to its end, so it is rewound before being read.
                    ByteBuffer byteBuffer = ByteBuffer.Allocate(correctedPic.RowBytes * correctedPic.Height);
                    // The bytes carry no width, height or pixel format, so a consumer must know
                    // these to rebuild the image.
                    correctedPic.CopyPixelsToBuffer(byteBuffer);
                    byteBuffer.Rewind();
                    byte[] byteArray = new byte[byteBuffer.Remaining()];
                    byteBuffer.Get(byteArray, 0, byteArray.Length);

                    PickImageTaskCompletionSource.SetResult(byteArray);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }

            // Runs for every request code, including the ones handled above, so the Facebook
            // client sees every result.
            Plugin.FacebookClient.FacebookClientManager.OnActivityResult(requestCode, resultCode, data);

        }

        /// <summary>
        /// This prefers the file-system path from the media data column. It falls back to uri.Path
        /// when the query gives no cursor, no row, no such column or an empty one.
        /// </summary>
        public string getPath(Android.Net.Uri uri)
        {
            string path = null;
            string[] projection = { MediaStore.Images.Media.InterfaceConsts.Data };
            var cursor = this.ContentResolver.Query(uri, projection, null, null, null);
            if (cursor == null)
            {
                path = uri.Path;
            }
            else
            {
                // GetColumnIndex returns -1 when the provider has no such column, which the next
                // check guards against.
                var column_index = cursor.GetColumnIndex(projection[0]);
                if (cursor.MoveToFirst() && column_index >= 0)
                {
                    path = cursor.GetString(column_index);
                }
                // The cursor is closed whether or not a row was read.
                cursor.Close();
            }

            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            return uri.Path;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Lets Xamarin.Essentials complete its own pending permission requests before the
            // normal handling runs.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Only handles the notification data; it does not reload the app.
            CreateNotificationFromIntent(intent);
        }

        public override Android.Content.Res.Resources Resources
        {
            get
            {
                // Every read of this property builds a new default configuration, so the system
                // font scale and similar user settings do not reach this activity's resources.
                var res = base.Resources;
                var config = new Android.Content.Res.Configuration();
                config.SetToDefaults();
                if ((int)Build.VERSION.SdkInt >= 25)
                {
                    // On API 25 and later a separate configuration context is built and the shared
                    // resources stay untouched.
                    return CreateConfigurationContext(config).Resources;
                }

                // Older versions instead change the existing resources in place.
                res.UpdateConfiguration(config, res.DisplayMetrics);
                return res;
            }
        }

        /// <summary>
        /// Create a new notification based on a intent containing notification data
        /// </summary>
        /// <param name="intent">Intent containing notification data</param>
        void CreateNotificationFromIntent(Intent intent)
        {
            // Intents without extras, such as a normal launcher start, are ignored.
            if (intent?.Extras != null)
            {
                var RedirectTo = intent.GetStringExtra("RedirectTo");
                ReceiveNotificationParam myReceiveNotificationParam;

                // A missing RedirectTo gives null, which matches no case and falls to default.
                // Numeric extras that are absent read as 0, for example a "Steps" intent without a
                // Steps value gives Steps = 0.
                switch (RedirectTo)
                {

                    case "Steps":
                        myReceiveNotificationParam = new ReceiveStepsNotification()
                        {
                            Message = intent.GetStringExtra("message"),
                            Steps = intent.GetIntExtra("Steps", 0)
                        };
                        break;

                    case "ActivityFits":
                        myReceiveNotificationParam = new ReceiveActivityFitsNotification()
                        {
                            Message = intent.GetStringExtra("message"),
                            Distance = intent.GetDoubleExtra("Distance", 0.0),
                            Kcal = intent.GetIntExtra("Kcal", 0),
                            FitsBeforeUpdate = intent.GetIntExtra("FitsBeforeUpdate", 0),
                            DictionaryPoints = intent.GetStringExtra("DictionaryPoints")
                        };
                        break;

                    default:
                        myReceiveNotificationParam = new ReceiveNotificationParam()
                        {
                            Title= intent.GetStringExtra("title"),
                            Message = intent.GetStringExtra("message")
                        };
                        break;
                }

                // Every intent that has extras produces exactly one call here, whichever subtype
                // the switch picked.
                DependencyService.Get<ILocalNotificationService>().ReceiveNotification(myReceiveNotificationParam);
            }
        }
    }
}
