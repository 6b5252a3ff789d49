/*
 * A SQLite row of one lap's totals for time, distance, speed, heart rate, pace and elevation,
 * keyed by an auto-increment LocalId.
 */
using SQLite;
using System;

namespace Lannetra.Core.Models
{
	public class Lap
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }
		public int Id { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime StopTime { get; set; }
		public TimeSpan TotalDuration { get; set; }
		public double TotalDistance { get; set; }
		public double AverageSpeed { get; set; }
		public double AverageHeartRate { get; set; }
		public double MaxSpeed { get; set; }
		public double MaxHeartRate { get; set; }
		public TimeSpan Pace { get; set; }
		public double ElevationGain { get; set; }
		public double ElevationLoss { get; set; }
		/// <summary>
		/// Both activity references are plain ints. Nothing here checks that either one matches an
		/// existing activity row.
		/// </summary>
		public int ActivityId { get; set; }
		public int LocalActivityId { get; set; }
	}
}
