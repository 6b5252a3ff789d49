/*
 * Platform contract that adds a training event, given only its description text, to a calendar.
 */
namespace Lannetra.Core.DependencyServices
{
	public interface ICalendarService
	{
		void AddTrainingEventToCalendar(string eventDescription);
	}
}
