/*
 * Extends the map renderer so that LannetraMap can read the current camera zoom, and applies a
 * dark map style on a dark theme. The zoom getter reads myMap, which is only set once OnMapReady
 * has run.
 */
using Android.Content;
using Android.Gms.Maps;
using Lannetra.Droid.Renderers;
using Lannetra.UI.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps.Android;

[assembly: ExportRenderer(typeof(LannetraMap), typeof(LannetraMapRenderer))]
namespace Lannetra.Droid.Renderers
{
    public class LannetraMapRenderer : MapRenderer
    {
        /// <summary>
        /// The native map, stored in OnMapReady and read by the GetZoom delegate.
        /// </summary>
        private GoogleMap myMap;

        public LannetraMapRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if(e.NewElement != null)
            {
                (e.NewElement as LannetraMap).GetZoom = () => myMap.CameraPosition.Zoom;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            if (Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                // The dark style is loaded from the raw MapStyleDark resource and applied before
                // the map is stored.
                Android.Gms.Maps.Model.MapStyleOptions mapStyle = Android.Gms.Maps.Model.MapStyleOptions.LoadRawResourceStyle(Context, Resource.Raw.MapStyleDark);
                map.SetMapStyle(mapStyle);
            }
            myMap = map;
        }
    }
}
