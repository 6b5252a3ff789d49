/*
 * Code-behind of a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Run;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Run
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunIntroductionView : ContentPage
    {
        public RunIntroductionView()
        {
            // Creates the XAML-defined controls, which don't exist before this call.
            InitializeComponent();
        }
    }
}
