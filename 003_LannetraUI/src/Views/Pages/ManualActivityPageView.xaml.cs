/*
 * Xamarin.Forms content page whose XAML layout is compiled at build time; construction only loads
 * that markup.
 */
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualActivityPageView : ContentPage
    {
        public ManualActivityPageView()
        {
            // Builds the controls declared in XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
