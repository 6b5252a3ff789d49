/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Lannetra.UI.Views.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePageView : ContentPage
	{
		public ProfilePageView()
		{
			// Builds the page content declared in XAML.
			InitializeComponent();
		}
	}
}
