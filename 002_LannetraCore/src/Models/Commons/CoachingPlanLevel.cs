/*
 * Coaching plan levels whose display names are French labels, not snake_case keys.
 */
namespace Lannetra.Core.Models.Commons
{
	public enum CoachingPlanLevel
	{
		[EnumDisplayName(DisplayName = "Débutant")] Beginner,
		[EnumDisplayName(DisplayName = "Confirmé")] Experienced,
	}
}
