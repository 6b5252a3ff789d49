using Android.Content;
using Android.Provider;
using Lannetra.Core.DependencyServices;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(CalendarService))]
namespace Lannetra.Droid.DependencyServices
{
	/// <summary>
	/// Opens the calendar app's new-event screen with the training as its description; the user
	/// picks the day and saves it there.
	/// </summary>
	public class CalendarService : ICalendarService
	{
		public void AddTrainingEventToCalendar(string eventDescription)
		{
			Intent intent = new Intent(Intent.ActionInsert, CalendarContract.Events.ContentUri);
			intent.PutExtra(CalendarContract.Events.InterfaceConsts.Title, "Lannetra");
			intent.PutExtra(CalendarContract.Events.InterfaceConsts.Description, eventDescription);
			intent.SetFlags(ActivityFlags.NewTask);
			Android.App.Application.Context.StartActivity(intent);
		}
	}
}
