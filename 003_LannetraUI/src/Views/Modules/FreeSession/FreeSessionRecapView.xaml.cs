/*
 * Code-behind for a page that builds its compiled XAML layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.FreeSession
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeSessionRecapView : ContentPage
    {
        public FreeSessionRecapView()
        {
            InitializeComponent();
            // Hides the navigation bar's back button for this page only.
            NavigationPage.SetHasBackButton(this, false);
        }
    }
}
