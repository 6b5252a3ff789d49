/*
 * Three referral states in declared order; Referred is the zero default.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum ReferralStatus
    {
        Referred,
        Registered,
        Activated
    }
}
