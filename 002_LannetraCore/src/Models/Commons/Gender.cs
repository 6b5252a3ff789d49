namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Genre de l'utilisateur
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Male is the value 0 and the default for a new Gender.
        /// </summary>
        Male,
        Female
    }
}
