/*
 * Two member states; Inactive is zero, so unset values default to it.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum FamilyMemberStatus
    {
        Inactive,
        Active
    }
}
