/*
 * Registers a Material-styled renderer for Xamarin.Forms Entry; it adds nothing beyond the base
 * renderer, which it passes the context to.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Lannetra.Droid.Renderers;
using Google.Android.Material.TextField;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryNegativeRenderer))]
namespace Lannetra.Droid.Renderers
{
    public class EntryNegativeRenderer : MaterialEntryRenderer
    {
        public EntryNegativeRenderer(Context context) : base(context)
        {
        }
    }
}
