namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Enumeration des types de start (indoor/outdoor)
    /// </summary>
    public enum StartFlagEnum
    {
        /// <summary>
        /// FREE_SESSION_INSIDE is the value 0, so the default flag is the inside session.
        /// </summary>
        FREE_SESSION_INSIDE,
        FREE_SESSION_OUTSIDE
    }
}
