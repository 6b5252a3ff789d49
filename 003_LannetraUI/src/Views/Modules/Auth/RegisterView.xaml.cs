/*
 * Code-behind for a registration page. After the XAML loads, it applies a platform-specific entry
 * style to the email and two password fields. Tapping the policies label flips the view model's
 * agreement flag, and the two policy labels open their pages in the system browser.
 */
using System;
using Lannetra.Core.ViewModels.Modules.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterView : ContentPage
    {
        public RegisterView()
        {
            // This must run first, because it loads the page resources and the named fields used
            // below.
            InitializeComponent();

            Style fmfEntry = null;

            if (Device.RuntimePlatform == Device.Android)
            {
                fmfEntry = (Style)Resources["androidFmfEntry"];
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                fmfEntry = (Style)Resources["iosFmfEntry"];
            }

            // On platforms other than Android and iOS the style stays null, so the fields keep the
            // style set in XAML.
            if (fmfEntry != null)
            {
                email.Style = fmfEntry;
                password.Style = fmfEntry;
                confirmPassword.Style = fmfEntry;
            }
        }

        /// <summary>
        /// Each tap inverts the current value, so two taps restore it. The cast needs a
        /// RegisterViewModel as BindingContext, or it throws.
        /// </summary>
        private void PoliciesLabel_Tapped(object sender, EventArgs e)
        {
            ((RegisterViewModel)BindingContext).HasAgreeToPolicies = !((RegisterViewModel)BindingContext).HasAgreeToPolicies;
        }

        private void ConfidentialityPolicy_Tapped(object sender, EventArgs e)
        {
            Xamarin.Essentials.Browser.OpenAsync("https://www.fitapp.example/legal/privacypolicy");
        }

        private void GeneralConditions_Tapped(object sender, EventArgs e)
        {
            Xamarin.Essentials.Browser.OpenAsync("https://www.fitapp.example/legal/conditions");
        }
    }
}
