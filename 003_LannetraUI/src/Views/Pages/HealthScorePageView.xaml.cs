/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from XAML compiled at build
 * time.
 */
using Lannetra.UI.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthScorePageView : ContentPage
    {
        public HealthScorePageView()
        {
            // Builds the XAML-declared content, so named elements are unset until this call
            // returns.
            InitializeComponent();
        }
    }
}
