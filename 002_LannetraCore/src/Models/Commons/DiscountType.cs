/*
 * Seven discount kinds; YearlySubscription is zero, so an unset value means it.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum DiscountType
    {
        YearlySubscription,
        MonthlySubscription,
        AnySubscription,
        Gift,
        Shop,
        Referral,
        Family
    }
}
