// Stand-in for Xamarin.Forms.Maps.Android (FormsMaps.Init and MapRenderer): no tiles are drawn; the Google map
// becomes ready when the program that plays the phone or a test says so (MapReady), after the element is set.
using System;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, global::Android.Views.View>
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        public GoogleMap NativeMap { get; private set; }

        /// <summary>The Google map has loaded; its camera shows the element's region.</summary>
        public void MapReady()
        {
            var span = Element?.VisibleRegion;
            float zoom = span == null ? 2f : (float)Math.Log(360 / Math.Max(span.LongitudeDegrees, 1e-6), 2);
            NativeMap = new GoogleMap(new CameraPosition(zoom));
            OnMapReady(NativeMap);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
        }
    }
}
