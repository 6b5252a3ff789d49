/*
 * Tabbed page that adds nothing to the base TabbedPage beyond its own type.
 */
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public class LannetraTabbedPage : TabbedPage
    {
        public LannetraTabbedPage()
        {

        }
    }
}
