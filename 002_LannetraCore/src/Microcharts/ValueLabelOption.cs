namespace Microcharts
{
    /// <summary>
    /// Value label disposition option
    /// </summary>
    public enum ValueLabelOption
    {
        /// <summary>
        /// Value label will always be at the top of the chart.
        /// </summary>
        TopOfChart,

        /// <summary>
        /// Value label will always be at the top of the element.
        /// </summary>
        TopOfElement,

        /// <summary>
        /// Value label will always be over the element at the middle.
        /// </summary>
        OverElement,

        /// <summary>
        /// Remove the display of values
        /// </summary>
        None,
    }
}
