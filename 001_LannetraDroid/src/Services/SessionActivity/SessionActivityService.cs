/*
 * Runs a tracked session as a foreground location service, driven by intents whose action is
 * STARTSERVICE, PAUSESERVICE, RESUMESERVICE or STOPSERVICE. Starting subscribes to
 * ActivityService's TimerUpdate messages, which redraw the progress notification with the elapsed
 * time. It also takes a partial wake lock and, for outdoor sessions, requests location fixes every
 * two seconds. FusedLocationProviderCallback hands each fix to ProcessLocation, which sends it on
 * as a LocationPointDTO once the session counts as running. Taps on the notification's own buttons
 * come back as the same actions flagged isNotification; they only report the status through
 * MessagingCenter and reopen SplashScreenActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Crashlytics;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using System;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;

using Activity = Android.App.Activity;
using Lannetra.Core.Models.SessionActivity;

namespace Lannetra.Droid.Services.SessionActivity
{
	[Service(ForegroundServiceType = ForegroundService.Location)]
	public class SessionActivityService : Service
	{
		/// <summary>
		/// Read from the IsOutside extra on every command, defaulting to true. It decides whether
		/// location updates are requested at start and removed at stop.
		/// </summary>
		private bool _isOutside = false;
		private Timer _timer;
		/// <summary>
		/// Holds the latest elapsed time from TimerUpdate; it is reset to zero on start and shown
		/// in the notification.
		/// </summary>
		private TimeSpan _sessionDuration;
		private FusedLocationProviderClient fusedLocationClient;
		private FusedLocationProviderCallback fusedLocationCallback;

		/// <summary>
		/// Gates ProcessLocation. With HasCountdown on, it becomes true only at CooldownEnd, so
		/// fixes during the countdown are dropped.
		/// </summary>
		private bool _isRunning;
		/// <summary>
		/// A partial lock keeps the CPU awake with the screen off while a session runs.
		/// </summary>
		private PowerManager.WakeLock wakeLock;

		public override void OnCreate()
		{
			base.OnCreate();

			fusedLocationClient = LocationServices.GetFusedLocationProviderClient(this);
			fusedLocationCallback = new FusedLocationProviderCallback(this);

			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				// Channel "9001" is the one GenerateNotification builds on; importance Low and no
				// sound keep the per-second progress updates silent but shown.
				NotificationChannel channel = new NotificationChannel("9001", "Activity notifications", NotificationImportance.Low);
				channel.SetSound(null, null);

				if (Android.App.Application.Context.GetSystemService("notification") is NotificationManager manager)
				{
					manager.CreateNotificationChannel(channel);
				}
			}

			var powerManager = (PowerManager)GetSystemService(Context.PowerService);
			// PackageName serves as the lock's tag.
			wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, PackageName);

			_timer = new Timer(1000);
			_timer.Start();
		}

		/// <summary>
		/// Stores the elapsed time sent by ActivityService and redraws the progress notification
		/// under the foreground id so the shown duration follows the session.
		/// </summary>
		private void HandleTimer(ActivityService arg1, TimeSpan arg2)
		{
			_sessionDuration = arg2;

			var manager = GetSystemService(Context.NotificationService) as NotificationManager;
			Android.App.Notification notification = GenerateNotification();
			manager.Notify((int)FreeSessionActivityNotificationNotificationKind.ActivityProgess, notification);
		}

		public override void OnDestroy()
		{
			// Release on a lock that is not held throws, hence the IsHeld check.
			if (wakeLock != null)
			{
				if (wakeLock.IsHeld)
				{
					wakeLock.Release();
				}
				wakeLock = null;
			}

			base.OnDestroy();
		}

		public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			// After a sticky restart Android may redeliver a null intent; nothing is started then.
			if (intent == null || intent.Action == null)
			{
				return StartCommandResult.Sticky;
			}

			// An unknown action leaves the default status, which is still sent on the notification
			// path.
			FreeSessionActivityStatus status = default(FreeSessionActivityStatus);

			try
			{

			
			FirebaseCrashlytics.Instance.Log($"OnStartCommand {startId}");

			bool isNotification = intent.GetBooleanExtra("isNotification", false);
			// Notification button intents carry no IsOutside extra, so _isOutside becomes true
			// when one arrives.
			_isOutside = intent.GetBooleanExtra("IsOutside", true);

			FirebaseCrashlytics.Instance.Log($"OnStartCommand {isNotification}, {_isOutside}, {intent.Action}");

			switch (intent.Action)
			{
				case "STARTSERVICE":
					status = FreeSessionActivityStatus.STARTED;
					break;
				case "PAUSESERVICE":
					status = FreeSessionActivityStatus.PAUSED;
					break;
				case "RESUMESERVICE":
					status = FreeSessionActivityStatus.STARTED;
					break;
				case "STOPSERVICE":
					status = FreeSessionActivityStatus.STOPPED;
					break;
			}

			// Button taps stop here, and this path does not pause, resume or stop the session
			// itself. It only broadcasts the mapped status and brings the app forward.
			if (isNotification)
			{
				Xamarin.Forms.MessagingCenter.Instance.Send(this, "NotificationStatusUpdate", status);

				Intent contextIntent = new Intent(this, typeof(SplashScreenActivity));
				contextIntent.SetFlags(ActivityFlags.SingleTop);
				PendingIntent pendingIntent = PendingIntent
					.GetActivity(this, 0, contextIntent, PendingIntentFlags.UpdateCurrent);
				pendingIntent.Send();

				return StartCommandResult.Sticky;
			}

				switch (intent.Action)
				{
					case "STARTSERVICE":
						FirebaseCrashlytics.Instance.Log("Start service");
						_sessionDuration = TimeSpan.Zero;
						StartSession();
						// The progress notification goes up under the ActivityProgess id. Later
						// Notify calls with that id replace it rather than add another.
						StartForeground((int)FreeSessionActivityNotificationNotificationKind.ActivityProgess, GenerateNotification());
						break;
					case "PAUSESERVICE":
						FirebaseCrashlytics.Instance.Log("Pause service");
						PauseSession();
						break;
					case "RESUMESERVICE":
						FirebaseCrashlytics.Instance.Log("Resume service");
						ResumeSession();
						break;
					case "STOPSERVICE":
						FirebaseCrashlytics.Instance.Log("Stop service");
						StopSession();
						break;
				}


				return StartCommandResult.Sticky;
			} catch (Exception e)
			{
				// On any failure, the status, action, location permission states and network
				// access are logged to Crashlytics, and the service stays sticky.
				_isOutside = intent.GetBooleanExtra("IsOutside", true);
				var backPerm = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessBackgroundLocation);
				var coarsePerm = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation);
				var finePerm = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation);
				var internetPerm = Connectivity.NetworkAccess;
				FirebaseCrashlytics.Instance.Log($"Status: {status} - State: {intent.Action} - o:{_isOutside} - b:{backPerm} - c:{coarsePerm} - f:{finePerm} - i:{internetPerm}");
				FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(e));
				return StartCommandResult.Sticky;
			}
		}

		private void StartSession()
		{
			// HandleTimer then redraws the notification on every TimerUpdate until StopSession
			// unsubscribes.
			MessagingCenter.Instance.Subscribe<ActivityService, TimeSpan>(this, "TimerUpdate", HandleTimer, null);

			// HasCountdown defaults to true when the preference was never set.
			if (Preferences.Get("HasCountdown", true))
			{
				MessagingCenter.Instance.Subscribe<ActivityService>(this, "CooldownEnd", _ =>
				{
					_isRunning = true;
				}, null);
			} else
			{
				_isRunning = true;
			}

			if (_isOutside)
			{
				GenerateLocationRequest();
			}

			// The lock is held until PauseSession, StopSession or OnDestroy releases it.
			wakeLock.Acquire();
		}

		private void PauseSession()
		{
			var manager = GetSystemService(Context.NotificationService) as NotificationManager;
			// Passing true swaps the pause button for resume.
			Android.App.Notification notification = GenerateNotification(true);
			manager.Notify((int)FreeSessionActivityNotificationNotificationKind.ActivityProgess, notification);

			if (wakeLock != null && wakeLock.IsHeld)
			{
				wakeLock.Release();
			}
		}

		private void ResumeSession()
		{
			var manager = GetSystemService(Context.NotificationService) as NotificationManager;
			Android.App.Notification notification = GenerateNotification();
			manager.Notify((int)FreeSessionActivityNotificationNotificationKind.ActivityProgess, notification);

			wakeLock.Acquire();
		}

		private void StopSession()
		{
			MessagingCenter.Instance.Unsubscribe<ActivityService, TimeSpan>(this, "TimerUpdate");
			MessagingCenter.Instance.Unsubscribe<ActivityService>(this, "CooldownEnd");
			_isRunning = false;
			// Errors while removing updates or releasing the lock are swallowed. The finally block
			// still stops the timer and leaves foreground, with true also removing the
			// notification.
			try
			{
				if (_isOutside)
				{
					fusedLocationClient.RemoveLocationUpdates(fusedLocationCallback);
				}

				if (wakeLock != null && wakeLock.IsHeld)
				{
					wakeLock.Release();
				}
			}
			catch (Exception){}
			finally
			{
				_timer.Stop();
				_timer.Dispose();
				StopForeground(true);
			}
		}

		private void GenerateLocationRequest()
		{
			// Requests high accuracy, one fix every 2000 ms, and no faster than that.
			var locationRequest = new LocationRequest()
				.SetInterval(2000)
				.SetFastestInterval(2000)
				.SetPriority(LocationRequest.PriorityHighAccuracy);

			fusedLocationClient.RequestLocationUpdatesAsync(locationRequest, fusedLocationCallback);
		}

		internal void ProcessLocation(Android.Locations.Location location)
		{
			if (!_isRunning) return;
			
			// Horizontal and vertical accuracy both take Location.Accuracy, and the Kalman fields
			// take the raw coordinates. Time is the device clock at processing with Unspecified
			// kind, not the fix time.
			LocationPointDTO point = new LocationPointDTO()
			{
				Latitude = location.Latitude,
				Longitude = location.Longitude,
				Altitude = location.Altitude,
				HorizontalAccuracy = location.Accuracy,
				VerticalAccuracy = location.Accuracy,
				Time = new DateTime(DateTime.Now.Ticks, DateTimeKind.Unspecified),
				Speed = location.Speed,
				LatitudeKalman = location.Latitude,
				LongitudeKalman = location.Longitude,
			};

			// Consumers subscribe to NewLocationAdded with this service as sender.
			MessagingCenter.Instance.Send(this, "NewLocationAdded", point);
		}

		private Android.App.Notification GenerateNotification(bool isPaused = false)
		{
			Intent pauseIntent = new Intent(this, typeof(SessionActivityService));
			pauseIntent.SetAction("PAUSESERVICE");
			pauseIntent.PutExtra("isNotification", true);
			// All three button intents use request code 0; their distinct actions keep them as
			// separate pending intents.
			PendingIntent pausePendingIntent = PendingIntent.GetForegroundService(this, 0, pauseIntent, 0);

			var pauseAction = new NotificationCompat.Action(Resource.Drawable.icon, Strings.pause, pausePendingIntent);

			Intent resumeIntent = new Intent(this, typeof(SessionActivityService));
			resumeIntent.SetAction("RESUMESERVICE");
			resumeIntent.PutExtra("isNotification", true);
			PendingIntent resumePendingIntent = PendingIntent.GetForegroundService(this, 0, resumeIntent, 0);

			var resumeAction = new NotificationCompat.Action(Resource.Drawable.icon, Strings.resume, resumePendingIntent);

			Intent stopIntent = new Intent(this, typeof(SessionActivityService));
			stopIntent.SetAction("STOPSERVICE");
			stopIntent.PutExtra("isNotification", true);
			PendingIntent stopPendingIntent = PendingIntent.GetForegroundService(this, 0, stopIntent, 0);

			var stopAction = new NotificationCompat.Action(Resource.Drawable.icon, Strings.stop, stopPendingIntent);

			// Bring back activity

			Intent contextIntent = new Intent(this, typeof(SplashScreenActivity));
			contextIntent.SetFlags(ActivityFlags.SingleTop);
			contextIntent.PutExtra("ActivityType", "FreeSession");
			contextIntent.PutExtra("IsOustide", false);
			PendingIntent pendingIntent = PendingIntent
				.GetActivity(this, 0, contextIntent, PendingIntentFlags.UpdateCurrent);

			// This needs a running Xamarin.Forms Application with a red resource. The Forms color
			// is converted through System.Drawing.Color to the packed int Android expects.
			var color = (Color)Xamarin.Forms.Application.Current.Resources["red"];

			int colorInt = ((System.Drawing.Color)color).ToInt();

			// The duration is formatted with hh, which shows only the hours component: 1 h 2 min 5
			// s reads 01:02:05, while 25 h reads 01:00:00. Exactly one of pause or resume is
			// offered, next to stop.
			return new NotificationCompat.Builder(this, "9001")
				.SetContentTitle("Lannetra")
				.SetContentText($"{Strings.log_untracked_session_duration}: {_sessionDuration:hh\\:mm\\:ss}")
				.SetSmallIcon(Resource.Drawable.icon_notification)
				.SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_initial_logo))
				.SetColor(colorInt)
				.AddAction(isPaused ? resumeAction : pauseAction)
				.AddAction(stopAction)
				.SetContentIntent(pendingIntent)
				.Build();
		}

		/// <summary>
		/// The service is not bindable; clients talk to it only through start intents.
		/// </summary>
		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		/// <summary>
		/// When the user removes the app's task, the service announces StopService and ends the
		/// session; errors there are ignored.
		/// </summary>
		public override void OnTaskRemoved(Intent rootIntent)
		{
			try
			{
				MessagingCenter.Instance.Send(this, "StopService");
				StopSession();
			} catch (Exception){ }

			base.OnTaskRemoved(rootIntent);
		}
	}


	/// <summary>
	/// Forwards fused location results to the service that created it.
	/// </summary>
	public class FusedLocationProviderCallback : LocationCallback
	{
		private readonly SessionActivityService _service;

		public FusedLocationProviderCallback(SessionActivityService service)
		{
			_service = service;
		}

		public override void OnLocationAvailability(LocationAvailability locationAvailability)
		{
			Console.WriteLine("IsLocationAvailable: " + locationAvailability.IsLocationAvailable);
		}

		public override void OnLocationResult(LocationResult result)
		{
			// Only the last fix of a batch is used.
			if (result.LastLocation != null)
			{
				_service?.ProcessLocation(result.LastLocation);
			}
		}
	}
}
