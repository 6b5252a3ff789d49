/*
 * A page shows two information alerts, one for the chair-stand strength test and one for the
 * arm-curl test, each opened by its own tap handler and closed with a single OK button.
 */
using System;
using Lannetra.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.SSO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StrengthSSOView : ContentPage
    {
        public StrengthSSOView()
        {
            // Builds the elements declared in the page's XAML, where the tap handlers below are
            // presumably attached.
            InitializeComponent();
        }

        private void StrengthChairInfo_Tapped(object sender, EventArgs e)
        {
            // Title, message and button text all come from the Strings resource class.
            DisplayAlert(Strings.information, Strings.physical_condition_test_strengthChairStand_description,
                Strings.okText);
        }

        private void StrengthArmCurlsInfo_Tapped(object sender, EventArgs e)
        {
            DisplayAlert(Strings.information, Strings.physical_condition_test_strengthArmCurls_description,
                Strings.okText);
        }
    }
}
