/*
 * Internal enum of four Y position behaviors; None is the zero default.
 */
namespace Microcharts
{
    internal enum YPositionBehavior
    {
        None,
        UpToElementHeight,
        UpToElementMiddle,
        DownToElementMiddle
    }
}
