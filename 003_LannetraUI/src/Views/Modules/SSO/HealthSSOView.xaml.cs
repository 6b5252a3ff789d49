/*
 * Code-behind for a build-time compiled Xamarin.Forms XAML view whose constructor only loads its
 * markup.
 */
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.SSO
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HealthSSOView
	{
		public HealthSSOView()
		{
			// Builds the controls declared in the XAML, which must happen before they are used.
			InitializeComponent();
		}
	}
}
