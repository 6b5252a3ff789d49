/*
 * Five payment outcomes; Unknown is zero, the default for unset values.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum StripePaymentOutcome
    {
        Unknown,
        Succeeded,
        Trialing,
        Failed,
        RequiresAction
    }
}
