using Lannetra.Core.ViewModels.Base;
using System.Threading.Tasks;

namespace Lannetra.Core.Services.Navigation
{
    /// <summary>
    /// The interface for NavigationService. NavigationService interacts with the applications navigation system,
    /// enabling forward navigation, backwards navigation, navigation to a root, navigation to an existing page and 
    /// navigating to pages with/without construction parameters.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Gets the previous page view model
        /// </summary>
        BaseViewModel PreviousPageViewModel { get; }

        /// <summary>
        /// Initializes the NavigationService.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly to search for views</param>
        /// <returns>Task for awaiting.</returns>
        Task InitializeAsync(string assemblyName);

        /// <summary>
        /// Navigation service navigation to ViewModel with type.
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type to navigate to.</typeparam>
        /// <returns>Task for awaiting.</returns>
        Task NavigateToAsync<TViewModel>() where TViewModel : BaseViewModel;

        /// <summary>
        /// Navigation service navigation to ViewModel with type.
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type to navigate to.</typeparam>
        /// <param name="parameter">The parameter to pass.</param>
        /// <returns>Task for awaiting.</returns>
        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel;

        /// <summary>
        /// Navigation service navigate backwards to the previous page.
        /// </summary>
        /// <returns>Task for awaiting.</returns>
        Task NavigateToPreviousPageAsync();

        /// <summary>
        /// Navigation service to remove the last page from the backstack.
        /// </summary>
        /// <returns>Task for awaiting.</returns>
        Task RemoveLastFromBackStackAsync();

        /// <summary>
        /// Navigation service to remove all the the backstack pages.
        /// </summary>
        /// <param name="shouldKeepLastPage">The option to keep the last view in the nav stack</param>
        /// <returns>Task for awaiting.</returns>
        Task RemoveBackStackAsync(bool shouldKeepLastPage = false);

        /// <summary>
        /// Navigation service navigate back to initial root page.
        /// </summary>
        /// <returns>Task for awaiting, with successful operation flag.</returns>
        Task<bool> ReturnToRootAsync();
    }
}
