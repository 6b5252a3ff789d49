/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
namespace Lannetra.UI.Views.Modules.Partnership
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PartnershipView : ContentPage
	{
		public PartnershipView()
		{
			// Builds the XAML-declared controls; named elements stay null before this.
			InitializeComponent();
		}
	}
}
