/*
 * Picks round chart-axis bounds: the span is rounded up to 1, 2, 5 or 10 times a power of ten,
 * split into maxTicks − 1 steps, the step is rounded with cut points 1.5, 3 and 7, and min and max
 * are widened to multiples of it.
 */
using System;

namespace Microcharts
{
	public static class NiceScale
	{
		/// <summary>
		/// Example: min 0, max 87 and maxTicks 5 give range 100, step 20, and bounds 0 and 100.
		/// </summary>
		public static void Calculate(double min, double max, int maxTicks, out double range, out double tickSpacing, out double niceMin, out double niceMax)
		{
			range = NiceNum (max - min, false);
			tickSpacing = NiceNum (range / (maxTicks - 1), true);
			niceMin = Math.Floor (min / tickSpacing) * tickSpacing;
			niceMax = Math.Ceiling (max / tickSpacing) * tickSpacing;
		}

		private static double NiceNum(double range, bool round)
		{
			// exponent is the power of ten at or below range, so fraction falls between 1 and 10.
			var exponent = Math.Pow (10, Math.Floor (Math.Log10 (range)));
			var fraction = range / exponent; 
			double niceFraction;

			if (round) {
				if (fraction < 1.5) {
					niceFraction = 1;
				} else if (fraction < 3) {
					niceFraction = 2;
				} else if (fraction < 7) {
					niceFraction = 5;
				} else {
					niceFraction = 10;
				}
			} else {
				if (fraction <= 1) {
					niceFraction = 1;
				} else if (fraction <= 2) {
					niceFraction = 2;
				} else if (fraction <= 5) {
					niceFraction = 5;
				} else {
					niceFraction = 10;
				}
			}

			return niceFraction * exponent;
		} 
	}
}
