using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Lannetra.Core.Helpers;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.Core.ViewModels.Pages;

using Xamarin.Forms;

namespace Lannetra.Core.Services.Navigation
{
    /// <summary>
    /// Navigation by view model: the view Lannetra.UI.Views.X.YView of Lannetra.Core.ViewModels.X.YViewModel is
    /// created, shown in the application's NavigationPage and given its navigation parameter.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private string _assemblyName;

        private static NavigationPage MainPage => Application.Current.MainPage as NavigationPage;

        public BaseViewModel PreviousPageViewModel
        {
            get
            {
                var stack = MainPage?.Navigation.NavigationStack;
                return stack != null && stack.Count > 1 ? stack[stack.Count - 2].BindingContext as BaseViewModel : null;
            }
        }

        public Task InitializeAsync(string assemblyName)
        {
            _assemblyName = assemblyName;

            if (string.IsNullOrEmpty(Context.Instance.UserAccessToken) || Context.Instance.CurrentUser == null)
                return NavigateToAsync<SignInViewModel>();

            return NavigateToAsync<HomePageViewModel>();
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : BaseViewModel
        {
            return InternalNavigateToAsync(typeof(TViewModel), null);
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel
        {
            return InternalNavigateToAsync(typeof(TViewModel), parameter);
        }

        public Task NavigateToPreviousPageAsync()
        {
            return MainPage?.PopAsync() ?? Task.CompletedTask;
        }

        public Task RemoveLastFromBackStackAsync()
        {
            var navigation = MainPage?.Navigation;
            if (navigation != null && navigation.NavigationStack.Count > 1)
                navigation.RemovePage(navigation.NavigationStack[navigation.NavigationStack.Count - 2]);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes every page below the current one; with shouldKeepLastPage the root page, the last one reached by
        /// going back, stays.
        /// </summary>
        public Task RemoveBackStackAsync(bool shouldKeepLastPage = false)
        {
            var navigation = MainPage?.Navigation;
            if (navigation != null)
            {
                foreach (Page page in navigation.NavigationStack.Skip(shouldKeepLastPage ? 1 : 0).Reverse().Skip(1).ToList())
                    navigation.RemovePage(page);
            }

            return Task.CompletedTask;
        }

        public async Task<bool> ReturnToRootAsync()
        {
            var mainPage = MainPage;
            // A cleared back stack (the plan page opened from the activities hub) no longer holds the root
            // InitializeAsync made: it is made again.
            if (mainPage != null && !(mainPage.RootPage.BindingContext is HomePageViewModel || mainPage.RootPage.BindingContext is SignInViewModel))
            {
                await InitializeAsync(_assemblyName);
                return true;
            }

            if (mainPage == null || mainPage.Navigation.NavigationStack.Count < 2)
                return false;

            await mainPage.PopToRootAsync();
            return true;
        }

        private async Task InternalNavigateToAsync(Type viewModelType, object parameter)
        {
            Page page = CreatePage(viewModelType);

            // A page that does not wire itself gets its view model here, before it appears.
            if (page.BindingContext == null)
                page.BindingContext = ViewModelLocator.Resolve(viewModelType);

            // Sign-in and home start a new navigation (start, sign-in, registration, log out, back home).
            if (viewModelType == typeof(SignInViewModel) || viewModelType == typeof(HomePageViewModel) || MainPage == null)
                Application.Current.MainPage = new NavigationPage(page);
            else
                await MainPage.PushAsync(page);

            await ((BaseViewModel)page.BindingContext).InitializeAsync(parameter);
        }

        private Page CreatePage(Type viewModelType)
        {
            string viewName = viewModelType.FullName
                .Replace("Lannetra.Core.ViewModels.", "Lannetra.UI.Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            Type viewType = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}, {1}", viewName, _assemblyName));
            if (viewType == null)
                throw new Exception($"Cannot locate page type for {viewModelType}");

            return (Page)Activator.CreateInstance(viewType);
        }
    }
}
