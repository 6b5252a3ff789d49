/*
 * One SQLite row per heart-rate reading, with its time and battery level, keyed by an
 * auto-increment Id.
 */
using Lannetra.Core.Models.Commons;
using SQLite;
using System;

namespace Lannetra.Core.Models.SessionActivity.InProgress
{
	public class HeartRateInProgress
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int HeartRate { get; set; }
		public DateTime Time { get; set; }
		public int BatteryLevel { get; set; }
	}
}
