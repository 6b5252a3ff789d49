/*
 * Code-behind for a Xamarin.Forms page whose layout is defined entirely in build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Partnership
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartnershipDetailView : ContentPage
    {
        public PartnershipDetailView()
        {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
