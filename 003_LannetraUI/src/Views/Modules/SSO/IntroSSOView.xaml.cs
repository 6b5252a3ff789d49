/*
 * Code-behind for a compiled XAML view, whose constructor only loads the markup.
 */
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.SSO;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.SSO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroSSOView
    {
        public IntroSSOView()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
