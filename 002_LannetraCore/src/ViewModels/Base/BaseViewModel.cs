using Lannetra.Core.Services.Navigation;
using Lannetra.Core.Services.Permission;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lannetra.Core.ViewModels.Base
{
    /// <summary>
    /// Base of every view model: change notification for the bindings, the busy flag the commands
    /// test, and the navigation and permission services.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;

        public BaseViewModel()
        {
            NavigationService = ViewModelLocator.Resolve<INavigationService>();
            PermissionService = ViewModelLocator.Resolve<IPermissionService>();
        }

        protected INavigationService NavigationService { get; }

        protected IPermissionService PermissionService { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Called by the navigation service with the navigation parameter once the page is built.
        /// </summary>
        public virtual Task InitializeAsync(object navigationData)
        {
            return Task.CompletedTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
