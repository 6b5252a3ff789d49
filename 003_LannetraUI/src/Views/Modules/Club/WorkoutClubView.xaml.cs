/*
 * Xamarin.Forms page code-behind whose layout comes from XAML compiled at build time; it adds no
 * logic.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Club
{
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "For the xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutClubView : ContentPage
    {
        public WorkoutClubView()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
