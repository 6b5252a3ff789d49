/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Club
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostTrainingClubView : ContentPage
    {
        public PostTrainingClubView()
        {
            // Builds the controls declared in XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
