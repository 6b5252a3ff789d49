/*
 * Four sync stages; Deleting is zero and thus the default value.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum SyncState
    {
        Deleting,
        Sending,
        Receiving,
        NextMonth
    }
}
