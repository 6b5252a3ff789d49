/*
 * Nine redirect targets; Home is zero and thus the default when unset.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum NotificationRedirect
    {
        Home,
        PlanCreator,
        Plan,
        Historic,
        ConnectDevice,
        Subscription,
        Freerun,
        URL,
        FitBitLoginSuccess
    }
}
