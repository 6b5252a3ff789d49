/*
 * Routing effect whose plain properties carry shadow settings: radius, color, and X and Y offsets.
 */
using Xamarin.Forms;

namespace Lannetra.UI.Effects
{
    public class ViewShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }

        public Color Color { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }

        /// <summary>
        /// The id passed to the base class picks the platform effect registered under that name.
        /// </summary>
        public ViewShadowEffect() : base("MelsaVan.DropShadowEffect")
        {

        }
    }
}
