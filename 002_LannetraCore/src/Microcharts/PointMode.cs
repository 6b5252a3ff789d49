/*
 * Lists three point modes; None is zero, so it is the default value.
 */
namespace Microcharts
{
    public enum PointMode
    {
        None,
        Circle,
        Square,
    }
}
