/*
 * Renders LannetraEntry as a Material text field. The element's Suffix becomes the field's suffix
 * text and its Title becomes the placeholder. A numeric keyboard is changed to one that also
 * accepts a decimal point.
 */
using Android.Content;
using Android.Text;
using Lannetra.Droid.Renderers;
using Lannetra.UI.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LannetraEntry), typeof(LannetraEntryRenderer))]
namespace Lannetra.Droid.Renderers
{
    public class LannetraEntryRenderer : MaterialEntryRenderer
    {
        public LannetraEntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The cast assumes only LannetraEntry reaches this renderer.
            LannetraEntry view = (LannetraEntry)Element;

            // A detached renderer gets no new element: there is nothing to set up.
            if (view == null || Control == null)
            {
                return;
            }

            // Both values are copied once when the element is attached; later changes to them are
            // not handled here.
            Control.SuffixText = view.Suffix;
            Control.PlaceholderText = view.Title;

            // Numeric entries get the number input class with the decimal flag, so a fractional
            // value can be typed.
            if (Control != null && Element.Keyboard == Keyboard.Numeric)
            {
                Control.EditText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            }
        }
    }
}
