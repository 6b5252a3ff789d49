/*
 * Bare view type with no members, adding nothing beyond its own type.
 */
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public class DurationPicker : View
    {
        public DurationPicker()
        {
        }
    }
}
