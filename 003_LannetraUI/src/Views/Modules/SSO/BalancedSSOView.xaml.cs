/*
 * Code-behind for a XAML-compiled page that builds its layout from markup and shows a localized
 * information alert when its info control is tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Lannetra.Core.Resources;

namespace Lannetra.UI.Views.Modules.SSO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BalancedSSOView : ContentPage
    {
        public BalancedSSOView()
        {
            this.InitializeComponent();
        }

        #region Event handlers

        #region Info buttons

        private void OneLegBalanceInfo_Tapped(object sender, System.EventArgs e)
        {
            // The returned task is not awaited, so the handler returns while the alert is still
            // open.
            DisplayAlert(Strings.information, Strings.physical_condition_test_balance8FootUpAndGo_description, Strings.okText);
        }

        #endregion Info buttons

        #endregion Event handlers
    }
}
