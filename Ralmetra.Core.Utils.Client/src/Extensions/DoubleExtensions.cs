/*
 * Treats two doubles as equal when they differ by less than 0.00001: 1.000001 and 1.000009 compare
 * equal, and NaN never does.
 */
using System;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class DoubleExtensions
    {
        private const double Tolerance = 0.00001;
        
        public static bool SafeCompare(this double x, double y)
        {
            return Math.Abs(x - y) < Tolerance;
        }
    }
}
