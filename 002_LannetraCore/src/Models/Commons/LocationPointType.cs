/*
 * Six location point roles; Normal is zero and thus the default when unset.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum LocationPointType
    {
        Normal,
        StartLocationPoint,
        FinishLocationPoint,
        StartPauseLocationPoint,
        PauseLocationPoint,
        FinishPauseLocationPoint
    }
}
