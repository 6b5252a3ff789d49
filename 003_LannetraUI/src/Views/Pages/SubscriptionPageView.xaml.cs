/*
 * Builds the subscription page and, once its XAML is loaded, tints the monthly and yearly check
 * icons with one solid color picked from the app's current theme.
 */
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPageView : ContentPage
    {
        public SubscriptionPageView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which assigns the named icon fields.
            SetIconsTint();
        }

        private void SetIconsTint()
        {
            // The theme is read once here, so a later theme change does not retint the icons; dark
            // gives black, any other theme white.
            var iconsTint = new TintTransformation()
            {
                EnableSolidColor = true,
                HexColor = Application.Current.RequestedTheme == OSAppTheme.Dark ? "#000000" : "#ffffff"
            };

            // Both icons share this one transformation instance.
            monthly_check_icon.Transformations.Add(iconsTint);
            yearly_check_icon.Transformations.Add(iconsTint);
        }
    }
}
