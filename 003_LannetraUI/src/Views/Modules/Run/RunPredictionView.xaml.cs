/*
 * Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Run
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunPredictionView : ContentPage
    {
        public RunPredictionView()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
