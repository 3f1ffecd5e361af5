/*
 * Divides, but returns 0 whenever the divisor's magnitude is below 0.01: 5 / 0.005 gives 0, while
 * 5 / 0.02 gives 250.
 */
using System;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class MathExtensions
    {
        private static readonly double Tolerance = 0.01;
        
        public static double SafeDivide(this double dividend, double divisor)
        {
            return Math.Abs(divisor) < Tolerance 
                ? 0 
                : dividend / divisor;
        }
    }
}
