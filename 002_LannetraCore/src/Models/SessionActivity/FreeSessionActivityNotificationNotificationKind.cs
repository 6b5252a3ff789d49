namespace Lannetra.Core.Models.SessionActivity
{
    /// <summary>
    /// Ids of the notifications the live session posts; the progress notification is also the
    /// foreground service's, so every update replaces it, and not the push messages' (id 1).
    /// </summary>
    public enum FreeSessionActivityNotificationNotificationKind
    {
        ActivityProgess = 2
    }
}
