/*
 * Three logging settings in order, with None as the zero default.
 */
namespace Lannetra.Core.Models.Commons
{
	public enum BugFenderLogging
	{
		None,
		UIEvents,
		Full
	}
}
