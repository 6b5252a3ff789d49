/*
 * Holds an id, an exercise type, and speed and heart rate values.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
	public class ExercisePropertiesDTO
	{
		public int Id { get; set; }
		public ExerciseType ExerciseType { get; set; }
		public double Speed { get; set; }
		public double HeartRate { get; set; }
	}
}
