namespace Microcharts
{
    /// <summary>
    /// Enum Orientation
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Default is the value 0 and means neither orientation was chosen.
        /// </summary>
        Default,
        Horizontal,
        Vertical
    }
}
