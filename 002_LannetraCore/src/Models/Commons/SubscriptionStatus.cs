/*
 * Four subscription states; Ended is zero, so unset values read as Ended.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum SubscriptionStatus
    {
        Ended,
        Active,
        Trialing,
        Awaiting
    }
}
