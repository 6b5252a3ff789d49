/*
 * Defines one activity as a SQLite row holding timing, distance, speed, heart-rate and elevation
 * totals, along with mood, picture, sync flag and scoring fields. Location points and heart rates
 * are stored as single strings inside the row, not as related tables.
 */
using Lannetra.Core.Models.Commons;
using SQLite;
using System;
using System.Diagnostics;

namespace Lannetra.Core.Models
{
	public class Activity
	{
		/// <summary>
		/// When a row is inserted with LocalId 0, the database assigns the next key and sqlite-net
		/// writes it back into the object. Id is a separate column with no constraint.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int LocalId { get; set; }
		public int Id { get; set; }
		public int TrainingId { get; set; }
		/// <summary>
		/// sqlite-net stores enum columns like this one as their numeric value, so reordering
		/// ActivityType members changes how existing rows read.
		/// </summary>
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
		public string LocationPoints { get; set; }
		public string HeartRates { get; set; }
		public double KiloCalories { get; set; }
		public TimeSpan Pace { get; set; }
		public double ElevationGain { get; set; }
		public double ElevationLoss { get; set; }
		public Mood Mood { get; set; }
		public string ActivityPictureUri { get; set; }
		public string UserId { get; set; }
		public bool IsSynced { get; set; }
		public string AppVersion { get; set; }
		public string Label { get; set; }
		public int SessionFitPoints { get; set; }
		public TimeSpan RacePrediction { get; set; }
		public double RaceDistance { get; set; }
		public bool WorkGeofencingVerified { get; set; }

	}
}
