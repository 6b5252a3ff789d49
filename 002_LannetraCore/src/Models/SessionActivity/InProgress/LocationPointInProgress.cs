/*
 * One SQLite row per position fix, holding coordinates, altitude, time, speed, battery level and
 * accuracy values. It is keyed by an auto-increment Id and carries no activity reference.
 */
using SQLite;
using System;

namespace Lannetra.Core.Models.SessionActivity.InProgress
{
	public class LocationPointInProgress
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public double Longitude { get; set; }
		public double Latitude { get; set; }
		public double Altitude { get; set; }
		public DateTime Time { get; set; }
		public double Speed { get; set; }
		public float BatteryLevel { get; set; }
		public double HorizontalAccuracy { get; set; }
		public double VerticalAccuracy { get; set; }
	}
}
