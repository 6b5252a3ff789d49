/*
 * Xamarin.Forms page code-behind whose constructor only loads its XAML-compiled layout.
 */
using Lannetra.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.FreeSession
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeSessionOrderableParamsView : ContentPage
    {
        public FreeSessionOrderableParamsView()
        {
            // Builds the XAML-declared controls; they are null until this runs.
            InitializeComponent();
        }
    }
}
