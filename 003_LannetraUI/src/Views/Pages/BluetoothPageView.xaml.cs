/*
 * Builds the Bluetooth page from its compiled XAML and, under the dark system theme, tints the
 * heart logo solid white.
 */
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothPageView : ContentPage
    {
        public BluetoothPageView()
        {
            // Must run first, because it assigns the heartLogo field from the XAML.
            InitializeComponent();

            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                // A solid-colour tint recolours the logo's visible pixels white.
                heartLogo.Transformations.Add(new TintTransformation()
                {
                    HexColor = "#ffffff",
                    EnableSolidColor = true
                });
            }
        }
    }
}
