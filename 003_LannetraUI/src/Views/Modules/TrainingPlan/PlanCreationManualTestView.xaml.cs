/*
 * Code-behind for a compiled-XAML Xamarin.Forms page that adds no logic beyond loading its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Lannetra.Core.ViewModels.Base;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PlanCreationManualTestView : ContentPage
  {
    public PlanCreationManualTestView()
    {
      // Builds the controls declared in the paired XAML; without this call the page shows nothing.
      InitializeComponent();
    }
  }
}
