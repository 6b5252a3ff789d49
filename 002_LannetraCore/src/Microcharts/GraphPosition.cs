namespace Microcharts
{
    /// <summary>
    /// An enumerator to set if the graph must use the full area drawable or 
    /// let each point at the same distance from each other in the parent area
    /// Autofill will lead a overview of all data shown, 
    /// Center will lead a more readable chart by showing all points at a readable distance
    /// </summary>
    public enum GraphPosition
    {
        /// <summary>
        /// AutoFill is the value 0 and the default layout.
        /// </summary>
        AutoFill,
        Center,
    }
}
