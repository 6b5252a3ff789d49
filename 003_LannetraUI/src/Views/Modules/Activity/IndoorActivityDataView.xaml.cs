/*
 * Xamarin.Forms page whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IndoorActivityDataView : ContentPage
	{
		public IndoorActivityDataView ()
		{
			// Builds the controls declared in the XAML.
			InitializeComponent ();
		}
	}
}
