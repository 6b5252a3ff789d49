/*
 * Outcome values for a Google sign-in action; Canceled is first, so it is the zero default.
 */
using Lannetra.Core.Models;

namespace Lannetra.Core.DependencyServices
{
	// Done here: https://devblogs.microsoft.com/xamarin/google-sign-in-xamarin-mobile/

	public enum GoogleActionStatus
	{
		Canceled,
		Unauthorized,
		Completed,
		Error
	}
}
