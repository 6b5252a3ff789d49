/*
 * Holds two internal chart constants: a byte of 32 and a float of 4.
 */
namespace Microcharts
{
    internal static class DefaultValues
    {
        internal const byte BarAreaAlpha = 32;

        internal const float MinBarHeight = 4;
    }
}
