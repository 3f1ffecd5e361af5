/*
 * Clamps a percentage into 0 to 100: -5 becomes 0, 150 becomes 100 and 42.5 is unchanged.
 */
using System;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class DecimalExtensions
    {
        public static decimal PercentGuard(this decimal percent)
        {
            return Math.Min(100, Math.Max(0, percent));
        }
    }
}
