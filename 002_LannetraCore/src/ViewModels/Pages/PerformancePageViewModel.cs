/*
 * Page view model with no members of its own beyond BaseViewModel.
 */
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Pages
{
    public class PerformancePageViewModel : BaseViewModel
    {
        #region Constructors

        public PerformancePageViewModel()
        {
        }

        #endregion
    }
}
