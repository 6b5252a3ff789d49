/*
 * Sets up the sign-in page: after its XAML loads, it shows the Apple button only when a registered
 * service reports it available, and gives both credential entries a platform-specific style from
 * the page resources.
 */
using Lannetra.Core.DependencyServices;
using Lannetra.Core.ViewModels.Modules.Auth;
using Lannetra.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInView : ContentPage
    {
        public SignInView()
        {
            // Must run first, because it creates the named controls and page resources used below.
            InitializeComponent();

            // With no registered service, Get returns null, so the button stays hidden.
            appleBtn.IsVisible = DependencyService.Get<ISignInWithAppleService>()?.IsAvailable ?? false;

            Style entryStyle = null;

            if (Device.RuntimePlatform == Device.Android)
            {
                entryStyle = (Style)Resources["androidFmfEntry"];
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                entryStyle = (Style)Resources["iosFmfEntry"];
            }

            // On platforms other than Android and iOS, the entries keep their XAML style.
            if (entryStyle != null)
            {
                email.Style = entryStyle;
                password.Style = entryStyle;
            }
        }
    }
}
