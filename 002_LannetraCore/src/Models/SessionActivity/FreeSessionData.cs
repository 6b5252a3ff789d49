/*
 * Holds summary figures for one session: duration, average speed, distance, and elevation up and
 * down.
 */
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.Models.SessionActivity
{
	public class FreeSessionData
	{
		public TimeSpan Duration { get; set; }
		public double SpeedAvg { get; set; }
		public double Distance { get; set; }
		public double ElevationUp { get; set; }
		public double ElevationDown { get; set; }
	}
}
