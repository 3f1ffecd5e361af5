using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ralmetra.Droid.Native.Store
{
    /// <summary>
    /// Google Play gives billing and trial periods in ISO 8601 form: "P7D", "P1W", "P1M", "P1Y2M".
    /// </summary>
    public static class GpPeriodExtensions
    {
        private const int DaysInWeek = 7;
        private const int DaysInMonth = 30;
        private const int DaysInYear = 365;

        private static readonly Regex Period = new Regex(
            @"^P(?:(?<y>\d+)Y)?(?:(?<m>\d+)M)?(?:(?<w>\d+)W)?(?:(?<d>\d+)D)?$", RegexOptions.CultureInvariant);

        /// <summary>
        /// A trial period's length in days (a month counts 30, a year 365). No period means no trial:
        /// 0; a text of another form throws FormatException.
        /// </summary>
        public static int GpTrialLengthInDays(this string gpPeriod)
        {
            if (string.IsNullOrEmpty(gpPeriod))
                return 0;

            var match = Period.Match(gpPeriod);
            if (!match.Success || gpPeriod == "P")
                throw new FormatException($"{gpPeriod} is not a Google Play period");

            int Count(string unit) => match.Groups[unit].Success
                ? int.Parse(match.Groups[unit].Value, CultureInfo.InvariantCulture)
                : 0;

            return Count("y") * DaysInYear + Count("m") * DaysInMonth + Count("w") * DaysInWeek + Count("d");
        }
    }
}
