/*
 * A SQLite row of one lap's totals, with the same measures as Lap but an auto-increment Id and a
 * single activity reference.
 */
using SQLite;
using System;

namespace Lannetra.Core.Models.SessionActivity.InProgress
{
	public class LapInProgress
	{
		[PrimaryKey, AutoIncrement]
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
		/// A plain int with no enforced link. It is the only field that ties this lap to an
		/// activity.
		/// </summary>
		public int ActivityId { get; set; }
	}
}
