/*
 * Xamarin.Forms page code-behind whose tap handlers show an alert with the localized description
 * of the chair sit-and-reach or back scratch flexibility test.
 */
using System;
using Lannetra.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.SSO
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FlexibilitySSOView : ContentPage
  {
    public FlexibilitySSOView()
    {
      InitializeComponent();
    }

    private void ChairSitAndReachInfo_Tapped(object sender, EventArgs e)
    {
      // The Task from DisplayAlert is not awaited, so the handler returns while the alert is still
      // open.
      DisplayAlert(Strings.information, Strings.physical_condition_test_flexibilityChairSitAndReach_description, Strings.okText);
    }

    private void BackScratchInfo_Tapped(object sender, EventArgs e)
    {
      DisplayAlert(Strings.information, Strings.physical_condition_test_flexibilityBackScratch_description, Strings.okText);
    }
  }
}
