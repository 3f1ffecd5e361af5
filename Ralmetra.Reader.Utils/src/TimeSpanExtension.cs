/*
 * Formats a TimeSpan as one rounded count of its largest nonzero unit, followed by a localized
 * word inflected for that count. Spans under a minute become one of two fixed resource strings.
 */
using System;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Reader.Utils
{
    public static class TimeSpanExtension
    {
        public static string LgmFormat(this TimeSpan span)
        {
            if (span.Days > 0)
            {
                // Days is checked, but TotalDays is what gets rounded: 1 day 13 hours gives 1.54
                // and prints 2.
                var days = (int)Math.Round(span.TotalDays);
                return string.Format("{0} {1}", days, IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("span_day_", days));
            }
            if (span.Hours > 0)
            {
                var hours = (int)Math.Round(span.TotalHours);
                return string.Format("{0} {1}", hours, IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("span_hour_", hours));
            }
            if (span.Minutes > 0)
            {
                var minutes = (int) Math.Round(span.TotalMinutes);
                return string.Format("{0} {1}", minutes, IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("span_minute_", minutes));
            }
            // Only reached for spans under one minute, negative spans included. 31 to 59 seconds
            // give the half-minute text; anything else gives the few-seconds text.
            if (span.Seconds > 30)
            {
                return StringResources.span_half_minute;
            }
            else
            {
                return StringResources.span_few_seconds;
            }
        }
    }
}
