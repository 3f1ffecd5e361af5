/*
 * Date helpers on DateTimeOffset. They snap a value to the first or last whole second of its
 * calendar day, keeping its offset, and test whether its date is yesterday or within the last
 * week, month or year. The relative tests compare against DateTimeOffset.Now, so results depend on
 * the local clock and offset at call time.
 */
using System;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class DateTimeOffsetExtensions
    {
        private const int LastHour = 23;
        private const int LastMinute = 59;
        private const int LastSecond = 59;

        private const int DaysInAWeek = 7;
        
        public static DateTimeOffset DayBeginning(this DateTimeOffset dateTimeOffset)
        {
            return new DateTimeOffset(dateTimeOffset.Year, dateTimeOffset.Month, dateTimeOffset.Day, 0, 0, 0, dateTimeOffset.Offset);
        }
        
        public static DateTimeOffset DayEnding(this DateTimeOffset dateTimeOffset)
        {
            // Precision stops at whole seconds, so the result is 23:59:59.000; a value at
            // 23:59:59.5 on the same day is later than this ending.
            return new DateTimeOffset(dateTimeOffset.Year, dateTimeOffset.Month, dateTimeOffset.Day, LastHour, LastMinute, LastSecond, dateTimeOffset.Offset);
        }

        public static bool IsSameDateAs(this DateTimeOffset first, DateTimeOffset second)
        {
            // Date is the clock date in each value's own offset, so the same instant seen in two
            // different offsets can give different dates.
            return first.Date == second.Date;
        }

        public static bool IsYesterday(this DateTimeOffset dateTimeOffset)
        {
            var yesterday = DateTimeOffset.Now.AddDays(-1);
            return yesterday.Date == dateTimeOffset.Date;
        }
        
        public static bool IsLastWeek(this DateTimeOffset dateTimeOffset)
        {
            var lastWeek = DateTimeOffset.Now.AddDays(-DaysInAWeek);
            // True for any date after the day seven days ago, including today and future dates;
            // with now on the 10th, dates from the 4th onward qualify.
            return lastWeek.Date < dateTimeOffset.Date;
        }
        
        public static bool IsLastMonth(this DateTimeOffset dateTimeOffset)
        {
            var lastMonth = DateTimeOffset.Now.AddMonths(-1);
            return lastMonth.Date < dateTimeOffset.Date;
        }
        
        public static bool IsLastYear(this DateTimeOffset dateTimeOffset)
        {
            var lastYear = DateTimeOffset.Now.AddYears(-1);
            return lastYear.Date < dateTimeOffset.Date;
        }
    }
}
