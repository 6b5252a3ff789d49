using System;
using System.Collections.ObjectModel;
using Android.Content;
using Android.OS;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.Services;
using Lannetra.Core.Services.SessionActivity;
using Lannetra.Droid.Services.SessionActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(SessionActivityServiceHandler))]
namespace Lannetra.Droid.Services.SessionActivity
{
	/// <summary>
	/// Drives SessionActivityService with its intents and relays what the service sends back. Every
	/// instance subscribes itself, since ActivityService takes a new instance and the free session
	/// screen the global one.
	/// </summary>
	public class SessionActivityServiceHandler : ISessionActivityServiceHandler
	{
		private bool _isOutside = true;

		public event EventHandler<TimeSpan> SessionDurationChanged;
		public event EventHandler<FreeSessionActivityStatus> NotificationStatusChanged;

		public ObservableCollection<LocationPointDTO> SessionLocationPoints { get; set; } = new ObservableCollection<LocationPointDTO>();

		public SessionActivityServiceHandler()
		{
			MessagingCenter.Instance.Subscribe<SessionActivityService, LocationPointDTO>(this, "NewLocationAdded", (service, point) => SessionLocationPoints.Add(point), null);
			MessagingCenter.Instance.Subscribe<SessionActivityService, FreeSessionActivityStatus>(this, "NotificationStatusUpdate", (service, status) => NotificationStatusChanged?.Invoke(this, status), null);
			MessagingCenter.Instance.Subscribe<SessionActivityService>(this, "StopService", service => StopActivitySession(true), null);
			MessagingCenter.Instance.Subscribe<ActivityService, TimeSpan>(this, "TimerUpdate", (service, duration) => SessionDurationChanged?.Invoke(this, duration), null);
		}

		public void Initialize(bool isOutside)
		{
			_isOutside = isOutside;
		}

		public void StartActivitySession() => SendToService("STARTSERVICE");

		public void PauseActivitySession() => SendToService("PAUSESERVICE");

		public void ResumeActivitySession() => SendToService("RESUMESERVICE");

		/// <summary>
		/// A stop from the service (the app swiped away) has already ended it there, so only the
		/// listeners are told.
		/// </summary>
		public void StopActivitySession(bool fromService = false)
		{
			if (fromService)
			{
				NotificationStatusChanged?.Invoke(this, FreeSessionActivityStatus.STOPPED);
				return;
			}

			SendToService("STOPSERVICE");
		}

		/// <summary>
		/// Only the start is a foreground-service start: the service calls StartForeground for it,
		/// and later commands reach the service while it is already in the foreground.
		/// </summary>
		private void SendToService(string action)
		{
			Context context = Android.App.Application.Context;
			Intent intent = new Intent(context, typeof(SessionActivityService));
			intent.SetAction(action);
			intent.PutExtra("IsOutside", _isOutside);

			if (action == "STARTSERVICE" && Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				context.StartForegroundService(intent);
			}
			else
			{
				context.StartService(intent);
			}
		}
	}
}
