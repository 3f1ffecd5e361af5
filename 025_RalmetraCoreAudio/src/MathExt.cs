using System;

namespace Ralmetra.Core.Audio {
	public static class MathExt {
		/// <summary>
		/// Only an exact .5 fraction rounds up, and other values are floored. For example, 2.5
		/// gives 3 and 2.7 gives 2.
		/// </summary>
		public static double RoundAwayFromZero(double value) { return value % 1 != 0.5 ? Math.Floor(value) : Math.Ceiling(value); }
	}
}
