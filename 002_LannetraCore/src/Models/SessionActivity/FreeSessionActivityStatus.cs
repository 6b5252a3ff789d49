namespace Lannetra.Core.Models.SessionActivity
{
    /// <summary>
    /// Définit quand la session libre est en cours
    /// </summary>
    public enum FreeSessionActivityStatus
    {
        /// <summary>
        /// NOT_STARTED is the value 0, so a new status is not started until it is set.
        /// </summary>
        NOT_STARTED,
        STARTED,
        PAUSED,
        STOPPED
    }
}
