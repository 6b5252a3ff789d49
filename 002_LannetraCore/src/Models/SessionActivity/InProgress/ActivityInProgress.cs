/*
 * Stores an activity as a SQLite row keyed by an auto-increment LocalId, with Activity's totals
 * plus lap-pause, week, day, exercise and exercise-duration values. Unlike Activity, it has no Id
 * and no location or heart-rate fields. Those readings have their own InProgress types, which hold
 * no key back to this row.
 */
using Lannetra.Core.Models.Commons;
using SQLite;
using System;

namespace Lannetra.Core.Models.SessionActivity.InProgress
{
	public class ActivityInProgress
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }
		public int TrainingId { get; set; }
		public ActivityType ActivityType { get; set; }
		public FieldType FieldType { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime StopTime { get; set; }
		public TimeSpan TotalDuration { get; set; }
		public double TotalDistance { get; set; }
		public double AverageSpeed { get; set; }
		public double AverageHeartRate { get; set; }
		public double MaxSpeed { get; set; }
		public double MaxHeartRate { get; set; }
		public double KiloCalories { get; set; }
		public TimeSpan Pace { get; set; }
		public double ElevationGain { get; set; }
		public double ElevationLoss { get; set; }
		public Mood Mood { get; set; }
		public string ActivityPictureUri { get; set; }
		public string UserId { get; set; }
		public bool IsSynced { get; set; }
		public string AppVersion { get; set; }
		public int Difficulty { get; set; }
		public int PauseInCurrentLap { get; set; }
		public int Week { get; set; }
		/// <summary>
		/// This is a plain int, not System.DayOfWeek, so no range is enforced on it.
		/// </summary>
		public int DayOfWeek { get; set; }
		public int Exercise { get; set; }
		public TimeSpan ExerciseDuration { get; set; }

	}
}
