using System;

namespace Ralmetra.Mobile.Db.Publications.Stats
{
    /// <summary>
    /// The time span GetStatsBetween selects reading sessions in.
    /// </summary>
    public class DateRange
    {
        public DateRange(DateTimeOffset since, DateTimeOffset to)
        {
            Since = since;
            To = to;
        }

        public DateTimeOffset Since { get; }

        public DateTimeOffset To { get; }
    }
}
