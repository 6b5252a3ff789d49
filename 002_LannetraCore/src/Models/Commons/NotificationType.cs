namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Enumeration des types de notification envoyés par l'API Push au mobile
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Undefined is the value 0, so an unset type reads as Undefined.
        /// </summary>
        Undefined,
        Steps
    }
}
