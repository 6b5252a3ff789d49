namespace Microcharts
{
    /// <summary>
    /// Position enum
    /// </summary>
    public enum Position
    {
        /// <summary>
        /// Left is the value 0 and the default position.
        /// </summary>
        Left,
        Right
    }
}
