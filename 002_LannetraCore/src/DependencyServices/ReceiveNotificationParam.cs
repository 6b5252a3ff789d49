namespace Lannetra.Core.DependencyServices
{
	/// <summary>
	/// Content of a tapped local notification, handed to ILocalNotificationService.ReceiveNotification.
	/// </summary>
	public class ReceiveNotificationParam
	{
		public string Title { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// Notification of the steps counted yesterday.
	/// </summary>
	public class ReceiveStepsNotification : ReceiveNotificationParam
	{
		public int Steps { get; set; }
	}

	/// <summary>
	/// Notification of the FITs a finished session earned; DictionaryPoints is the JSON of the
	/// points per event.
	/// </summary>
	public class ReceiveActivityFitsNotification : ReceiveNotificationParam
	{
		public double Distance { get; set; }
		public int Kcal { get; set; }
		public int FitsBeforeUpdate { get; set; }
		public string DictionaryPoints { get; set; }
	}
}
