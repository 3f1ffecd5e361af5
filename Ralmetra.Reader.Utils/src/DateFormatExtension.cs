/*
 * Turns a timestamp into short relative text such as minutes, hours or days ago, and tells callers
 * whether and how often that text needs refreshing. All three public calculations compare the age
 * against the time elapsed since 23:59:59 of the previous day, so today and yesterday follow
 * calendar days rather than rolling 24-hour windows.
 */
using System;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Reader.Utils
{
	public static class DateFormatExtension
	{
		public const string DATE_DAY_FORMAT = "dd.MM.yyyy";
		public const string DATE_TIME_FORMAT = "HH:mm";

		/// <summary>
		/// Durations in DateTime ticks of 100 ns: 10,000,000 ticks per second times 60 gives
		/// 600,000,000 per minute.
		/// </summary>
		public const Int64 MINUTE = 10*1000*1000*60;
		public const Int64 HOUR = 60*MINUTE;
		public const Int64 DAY = 24*HOUR;

		/// <summary>
		/// Example with now at 14:30: a date at 10:00 is 4.5 hours old, past the two-hour block but
		/// below the roughly 14.5 hours since yesterday's end, so it reads as 4 hours ago; 20:00
		/// yesterday is 18.5 hours old and reads as yesterday. A future date gives a negative
		/// offset and lands in the first branch.
		/// </summary>
		public static string LgmFormat(DateTime date)
		{
			DateTime now = DateTime.Now;
			DateTime yesterdayEnd = getYesterdayEnd(now);

			TimeSpan offset = now.Subtract(date);
			// Time since yesterday at 23:59:59, roughly how much of today has passed.
			TimeSpan times = now.Subtract(yesterdayEnd);

			if (offset.Ticks < 2 * HOUR) {
				if (offset.Ticks < MINUTE) {
					return StringResources.date_while_ago;
				}

				if (offset.Ticks < 2 * MINUTE) {
					return StringResources.date_minute_ago;
				}

				if (offset.Ticks < HOUR) {
					return string.Format(IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("date_minutes_ago_", offset.Minutes), offset.Minutes);
				}
				return StringResources.date_hour_ago;
			}

			if (offset.Ticks < times.Ticks) {
				return string.Format(IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("date_hours_ago_", offset.Hours), offset.Hours);
			}

			if (offset.Ticks < times.Ticks + DAY) {
				return StringResources.date_yesterday;
			}

			if (offset.Ticks < times.Ticks + 6 * DAY) {
				// Example: now 14:30, date three days earlier at 10:00: offset 76.5 h minus times
				// 14.5 h leaves 62 h, Days is 2, plus one gives 3 days ago.
				int days = offset.Subtract (times).Days + 1;
				return string.Format (StringResources.date_days_ago, days);
			}

			return date.ToString (DATE_DAY_FORMAT);
		}

		/// <summary>
		/// True while LgmFormat would still produce relative text rather than a fixed date, so the
		/// shown label can still change.
		/// </summary>
		public static bool shouldUpdateSyncDate(DateTime now, DateTime syncDate)
		{
			DateTime yesterdayEnd = getYesterdayEnd(now);

			TimeSpan offset = now.Subtract(syncDate);
			TimeSpan times = now.Subtract(yesterdayEnd);

			return offset.Ticks < times.Ticks + 6 * DAY;
		}

		/// <summary>
		/// Refresh interval in milliseconds: a minute for items under an hour old, an hour for the
		/// rest of today, a day otherwise.
		/// </summary>
		public static long getDateUpdatePeriod(DateTime now, DateTime syncDate)
		{
			DateTime yesterdayEnd = getYesterdayEnd(now);

			TimeSpan offset = now.Subtract(syncDate);
			TimeSpan times = now.Subtract(yesterdayEnd);

			if (offset.Ticks < HOUR) {
				return 60 * 1000;
			}

			if (offset.Ticks < times.Ticks) {
				return 60 * 60 * 1000;
			}

			return 24 * 60 * 60 * 1000;
		}

		/// <summary>
		/// Steps back 24 hours and takes 23:59:59 of that calendar day, dropping any fraction of a
		/// second.
		/// </summary>
		static DateTime getYesterdayEnd(DateTime now)
		{
			DateTime yesterday = now.Subtract(new TimeSpan(DateFormatExtension.DAY));
			return new DateTime (yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59); 
		}
	}
}
