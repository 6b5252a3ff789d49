/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareView : ContentPage
    {
        public ShareView()
        {
            // Builds the page's controls from its XAML.
            InitializeComponent();
        }
    }
}
