namespace Microcharts
{
    /// <summary>
    /// Enum for label mode.
    /// </summary>
    public enum LabelMode
    {
        /// <summary>
        /// None is the value 0, so no labels are shown unless a mode is set.
        /// </summary>
        None,
        LeftAndRight,
        RightOnly
    }
}
