/*
 * Seven time spans, not ordered by length; Forever is the zero default.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum DurationSpan
    {
        Forever,
        CurrentMonth,
        Last30Days,
        Last60Days,
        Last7Days,
        Today,
        PreviousMonth
    }
}
