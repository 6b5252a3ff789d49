/*
 * Local notification contract covering setup, plain messages with an optional notify time,
 * step-count and activity-fits messages with their figures, and incoming notifications through
 * ReceiveNotification or the NotificationReceived event.
 */
using System;

namespace Lannetra.Core.DependencyServices
{
	public interface ILocalNotificationService
	{
		event EventHandler<ReceiveNotificationParam> NotificationReceived;
		void Initialize();
		void SendNotification(string title, string message, DateTime? notifyTime = null);
		void ReceiveNotification(ReceiveNotificationParam receiveParams);
		void SendStepCountNotification(string message, int stepCount);
		void SendActivityFitsNotification(string message, double distance, int kcal, int fitsBeforeUpdate, string dictionaryPoints, bool hasEarnFits);
	}
}
