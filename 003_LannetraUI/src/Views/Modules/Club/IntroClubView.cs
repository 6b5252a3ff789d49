/*
 * A Xamarin.Forms page whose layout comes from its build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Club
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroClubView : ContentPage
    {
        public IntroClubView()
        {
            // Builds the XAML-defined controls; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
