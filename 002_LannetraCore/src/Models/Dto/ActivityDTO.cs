/*
 * Describes an activity as a SQLite row keyed by Id. Location points, heart rates, laps and
 * coaching plan requirements are linked to it as related records through SQLiteNetExtensions.
 * Compared with Activity, it adds difficulty, flat distance, corrected elevation difference, three
 * intensity volumes and a description.
 */
using Lannetra.Core.Models.Commons;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Lannetra.Core.Models.Dto
{
	public class ActivityDTO
	{
		/// <summary>
		/// The three lists start empty, so callers can add to them right after construction without
		/// a null check.
		/// </summary>
		public ActivityDTO()
		{
			LocationPoints = new List<LocationPointDTO>();
			HeartRates = new List<HeartRateDTO>();
			Laps = new List<LapDTO>();
		}
		/// <summary>
		/// Id is used as given, with no auto-increment. Two rows with the same Id, including the
		/// default 0, collide on insert.
		/// </summary>
		[PrimaryKey]
		public int Id { get; set; }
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
		/// <summary>
		/// The relationship attributes make plain sqlite-net skip these members. They are saved and
		/// loaded only by the SQLiteNetExtensions WithChildren methods, where CascadeOperation.All
		/// carries inserts, reads and deletes through to the children.
		/// </summary>
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<LocationPointDTO> LocationPoints { get; set; }
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<HeartRateDTO> HeartRates { get; set; }
		public double KiloCalories { get; set; }
		public TimeSpan Pace { get; set; }
		public double ElevationGain { get; set; }
		public double ElevationLoss { get; set; }
		public Mood Mood { get; set; }
		public string ActivityPictureUri { get; set; }
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<LapDTO> Laps { get; set; }
		public string UserId { get; set; }
		public bool IsSynced { get; set; }
		public string AppVersion { get; set; }
		public int Difficulty { get; set; }
		public string Label { get; set; }
		public int SessionFitPoints { get; set; }
		public TimeSpan RacePrediction { get; set; }
		public double RaceDistance { get; set; }
		public bool WorkGeofencingVerified { get; set; }
		public double FlatTotalDistance { get; set; }
		public double CorrectedElevationDifference { get; set; }
		public long LowIntensityVolume { get; set; }
		public long ModeratedIntensityVolume { get; set; }
		public long VigorousIntensityVolume { get; set; }
		[OneToOne(CascadeOperations = CascadeOperation.All)]
		public CoachingPlanRequirementsDTO CoachingPlanRequirements { get; set; }
		public string Description { get; set; }
	}
}
