/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.AtWork
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkPageView : ContentPage
	{
		public WorkPageView()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
