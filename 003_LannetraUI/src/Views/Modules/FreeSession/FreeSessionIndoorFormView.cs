/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.FreeSession
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
        public partial class FreeSessionIndoorFormView : ContentPage
        {
            public FreeSessionIndoorFormView()
            {
                // Builds the controls declared in XAML, so any constructor code that uses named
                // controls must come after this call.
                InitializeComponent();
            }
        }
    }
