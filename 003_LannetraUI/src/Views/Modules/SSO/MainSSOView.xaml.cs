/*
 * Code-behind for a Xamarin.Forms tabbed page whose layout comes from build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.SSO;

namespace Lannetra.UI.Views.Modules.SSO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSSOView : TabbedPage
    {
        public MainSSOView()
        {
            // Builds the tabs and controls declared in XAML; those members stay unset until this
            // runs.
            InitializeComponent();
        }
    }
}
