/*
 * Code-behind for a page whose two tap handlers each open an alert with the localized description
 * of one endurance test (walking or step repetition) and an OK button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.SSO;

namespace Lannetra.UI.Views.Modules.SSO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnduranceSSOView : ContentPage
    {
        public EnduranceSSOView()
        {
            InitializeComponent();
        }

        private void WalkingInfo_Tapped(object sender, EventArgs e)
        {
            // The alert's task is discarded, so the handler returns at once without waiting for
            // the alert to be dismissed.
            _ = DisplayAlert(Strings.information, Strings.physical_condition_test_endurance6MinuteWalk_description, Strings.okText);
        }

        private void RepetitionInfo_Tapped(object sender, EventArgs e)
        {
            _ = DisplayAlert(Strings.information, Strings.physical_condition_test_endurance2MinuteStep_description, Strings.okText);
        }
    }
}
