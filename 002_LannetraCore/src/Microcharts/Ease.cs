/*
 * Cubic easing curves over 0 to 1: Out(0.5) gives 0.125 and In(0.5) gives 0.875.
 */
namespace Microcharts
{
    internal static class Ease
    {
        public static float Out(float t)
        {
            return t * t * t;
        }

        public static float In(float t)
        {
            return ((t -= 1) * t * t + 1);
        }
    }
}
