/*
 * Xamarin.Forms page whose XAML layout is compiled at build time, with no behavior beyond loading
 * that layout.
 */
using Lannetra.Core.Models;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanCreationBluetoothView : ContentPage
    {
        public PlanCreationBluetoothView()
        {
            // Builds the controls declared in the paired XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
