/*
 * Four advantage kinds; None is zero and thus the default value.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum DiscountAdvantageType
    {
        None,
        FreeExtraSubscriptionDays,
        PercentageOff,
        AmountOff
    }
}
