/*
 * Code-behind for a XAML-compiled content page; construction only loads its markup.
 */
using Lannetra.UI.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPageView : ContentPage
	{
		public HistoryPageView ()
		{
			// Builds the XAML-declared controls, so it must run before any of them are used.
			InitializeComponent();
        }
	}
}
