/*
 * A tabbed page whose content is declared in compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Club
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainClubView : Xamarin.Forms.TabbedPage

    {
        public MainClubView()
        {
            // Loads the XAML-declared tabs; its controls exist only after this call.
            InitializeComponent();
        }
    }
}
