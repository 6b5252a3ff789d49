namespace Lannetra.Core.ViewModels.Pages
{
    public enum SubStatus
    {
        /// <summary>
        /// The values are set explicitly, so adding or reordering members does not shift existing
        /// numbers.
        /// </summary>
        None = 0,
        /// <summary>
        /// Not eligible to trial
        /// </summary>
        CannotTrial = 1,
        /// <summary>
        /// Premium subscription
        /// </summary>
        Premium = 2,

        /// <summary>
        /// Premium+ subscription
        /// </summary>
        PremiumPlus = 3
    }
}
