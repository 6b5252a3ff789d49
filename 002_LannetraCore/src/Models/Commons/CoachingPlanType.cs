/*
 * Three plan types, each tagged with an EnumDisplayName holding a French label; Running is zero.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum CoachingPlanType
    {
        [EnumDisplayName(DisplayName = "Course à pied")]
        Running,

        [EnumDisplayName(DisplayName = "Vélo")]
        Cycling,

        [EnumDisplayName(DisplayName = "Marche")]
        Walking
    }
}
