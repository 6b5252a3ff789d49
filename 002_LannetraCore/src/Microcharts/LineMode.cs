namespace Microcharts
{
    /// <summary>
    /// Line mode.
    /// </summary>
    public enum LineMode
    {
        /// <summary>
        /// None is the value 0 and the default line mode.
        /// </summary>
        None,
        Spline,
        Straight
    }
}
