/*
 * Three legend placements; Top is zero, so an unset value means Top.
 */
namespace Microcharts
{
    public enum SeriesLegendOption
    {
        Top,
        Bottom,
        None
    }
}
