/*
 * Shows the completed FreeSessionData passed at navigation and, when the user confirms, navigates
 * to the home page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.ViewModels.Pages;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.FreeSession
{
    public class FreeSessionRecapViewModel : Base.BaseViewModel
    {
        FreeSessionData _freeSessionData;
        
        public FreeSessionData FreeSessionData
        {
            get => _freeSessionData;
            set
            {
                _freeSessionData = value;
                OnPropertyChanged(nameof(FreeSessionData));
            }
        }

        private ICommand _validateRecapCmd;
        public ICommand ValidateRecapCmd
        {
            get => _validateRecapCmd ?? (_validateRecapCmd = new Command(
                async () => { await ValidateRecap(); }
                ));
        }


        public override Task InitializeAsync(object navigationData)
        {
            // The as cast leaves FreeSessionData null when the navigation data has another type.
            FreeSessionData = navigationData as FreeSessionData;
            return base.InitializeAsync(navigationData);
        }

        async Task ValidateRecap()
        {
            // Confirming only navigates to the home page view model; nothing is written here.
            await NavigationService.NavigateToAsync<HomePageViewModel>();
        }
    }
}
