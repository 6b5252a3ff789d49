namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Types d'évenements qui correspondent au log des fits
    /// Permet d'afficher un message associé au fit
    /// </summary>
    public enum FitLogEvent
    {
        /// <summary>
        /// Unknown is the value 0 and the default; the other members keep their numbers by
        /// position.
        /// </summary>
        Unknown,
        Session,
        Steps,
        Share,
        PreviousFits
    }
}
