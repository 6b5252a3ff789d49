/*
 * Map with a public GetZoom delegate, null until assigned; both constructors just forward to the
 * base map.
 */
using Xamarin.Forms.Maps;
using System;

namespace Lannetra.UI.Customs
{
    public class LannetraMap : Map
    {
        public Func<float> GetZoom;
        public LannetraMap(MapSpan region) : base(region)
        {
        }

        public LannetraMap() : base()
        {
        }
    }
}
