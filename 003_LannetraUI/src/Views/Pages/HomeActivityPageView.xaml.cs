/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeActivityPageView : Xamarin.Forms.ContentPage
    {
        public HomeActivityPageView()
        {
            // Builds the controls declared in XAML, which are unusable until this runs.
            InitializeComponent();
        }
    }
}
