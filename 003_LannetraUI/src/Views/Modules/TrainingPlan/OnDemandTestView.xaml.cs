/*
 * Xamarin.Forms page code-behind whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnDemandTestView : ContentPage
    {
        public OnDemandTestView()
        {
            // Builds the controls declared in the XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
