namespace Lannetra.Core.Models.Dto
{
    /// <summary>
    /// Body of a request over a period, from StartDate to EndDate.
    /// </summary>
    public class DateRangeDTO<T1, T2>
    {
        public DateRangeDTO(T1 startDate, T2 endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public T1 StartDate { get; set; }
        public T2 EndDate { get; set; }
    }
}
