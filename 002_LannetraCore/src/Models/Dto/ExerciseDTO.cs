/*
 * Holds one exercise's type, duration, repetitions, sets and speed. DurationForWatch is a separate
 * long and is not derived from Duration.
 */
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.Models.Dto
{
	public class ExerciseDTO
	{
		public ExerciseType ExerciseType { get; set; }
		public TimeSpan Duration { get; set; }
		public long DurationForWatch { get; set; }
		public int Repetitions { get; set; }
		public int Sets { get; set; }
		public double Speed { get; set; }
	}
}
