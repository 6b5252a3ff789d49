namespace Lannetra.Core.Models.SessionActivity
{
    /// <summary>
    /// Ids of the notifications the live session posts; the progress notification is also the
    /// foreground service's, so every update replaces it.
    /// </summary>
    public enum FreeSessionActivityNotificationNotificationKind
    {
        ActivityProgess = 1
    }
}
