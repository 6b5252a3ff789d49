/*
 * Declares a view model that adds nothing to BaseViewModel; its constructor is empty.
 */
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Modules.Club
{
    public class MainClubViewModel : BaseViewModel
    {
        public MainClubViewModel()
        {

        }
    }
}
