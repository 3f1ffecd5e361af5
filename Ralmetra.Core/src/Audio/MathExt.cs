/*
 * Rounds to the nearest whole number, halves away from zero: 2.5 gives 3, -2.5 gives -3.
 */
namespace Ralmetra.Core.Audio
{
	using System;

	public static class MathExt
	{
		public static double RoundAwayFromZero(double value)
		{
			var mod = value % 1;

			if (mod != 0.5)
				return (double)Math.Round(value, MidpointRounding.AwayFromZero);

			return (double)Math.Ceiling(value);
		}
	}
}
