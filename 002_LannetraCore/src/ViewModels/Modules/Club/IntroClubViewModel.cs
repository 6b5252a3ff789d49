/*
 * Offers one cached command that navigates to MainClubViewModel. The command disables itself
 * during navigation by toggling IsBusy, which its can-execute check reads.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Club
{
    public class IntroClubViewModel : BaseViewModel
    {
        #region Binding
        ICommand _startClubFormCmd;

        public ICommand StartClubFormCmd => _startClubFormCmd ?? (_startClubFormCmd = new Command(async () => await PerformStartClubForm(), () => !IsBusy));
        #endregion

        async Task PerformStartClubForm()
        {
            // ChangeCanExecute must follow each IsBusy change, or the button keeps its previous
            // enabled state.
            IsBusy = true; ((Command)StartClubFormCmd).ChangeCanExecute();

            await NavigationService.NavigateToAsync<MainClubViewModel>();

            IsBusy = false; ((Command)StartClubFormCmd).ChangeCanExecute();
        }
    }
}
