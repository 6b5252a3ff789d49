/*
 * ITimer implementation that calls step once at once, then again after each interval for as long
 * as step returns true.
 */
using System;
using System.Threading.Tasks;
using Microcharts.Abstracts;

namespace Microcharts
{
        public class DelayTimer : ITimer
	{
		/// <summary>
		/// Start is async void, so it returns to the caller at the first await and its completion
		/// cannot be awaited.
		/// </summary>
		public async void Start(TimeSpan interval, Func<bool> step)
		{
			var stepResult = step();
			while(stepResult)
			{
				await Task.Delay(interval);
				stepResult = step();
			}
		}
	}
}
