/*
 * Xamarin.Forms page whose layout is declared in XAML, compiled at build time and loaded by its
 * constructor.
 */
using Lannetra.Core.ViewModels.Modules.Club;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Club
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FitnessClubView : ContentPage
    {
        public FitnessClubView()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
