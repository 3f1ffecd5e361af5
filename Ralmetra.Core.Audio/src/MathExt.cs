using System;

namespace Ralmetra.Core.Audio {
	public static class MathExt {
		/// <summary>
		/// An exact .5 fraction rounds up, and other values round to the nearest. For example, 2.5
		/// gives 3 and 2.7 gives 3.
		/// </summary>
		public static double RoundAwayFromZero(double value) { return value % 1 != 0.5 ? Math.Round(value,MidpointRounding.AwayFromZero) : Math.Ceiling(value); }
	}
}
