namespace Lannetra.Core.Models.Dto
{
    /// <summary>
    /// Body of the steps update: the number of steps counted.
    /// </summary>
    public class StepsDTO<T>
    {
        public StepsDTO(T steps)
        {
            Steps = steps;
        }

        public T Steps { get; set; }
    }
}
