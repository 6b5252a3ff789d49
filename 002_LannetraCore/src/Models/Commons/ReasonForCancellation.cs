/*
 * Seven cancellation reasons; None is zero, so unset values mean None.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum ReasonForCancellation
    {
        None,
        Injury,
        Personal,
        OtherSport,
        Buggy,
        NoProgression,
        Price
    }
}
