/*
 * Factory for ITimer instances; it is settable and creates a DelayTimer by default.
 */
using System;
using Microcharts.Abstracts;

namespace Microcharts
{
	public static class Timer
	{
		public static Func<ITimer> Create { get; set; } = () => new DelayTimer();
	}
}
