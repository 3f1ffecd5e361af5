/*
 * Computes a text fragment's modification timestamp the same way Shelf computes EditTime: current
 * milliseconds minus the last sync time, or 1 if it has never synced.
 */
using Ralmetra.Mobile.Db.TextFragments.Models;
using System;

namespace Ralmetra.Mobile.Db.TextFragments.Extensions
{
    public static class TextFragmentExtensions
    {
        private const long DefaultEditTime = 1;
        private const long Ticks = 10000;

        public static long CalculateModificationTimestamp(this ITextFragment textFragment)
        {
            if (textFragment == null)
            {
                throw new ArgumentNullException(nameof(textFragment));
            }

            return textFragment.LastSyncTime.Match(syncTime => DateTimeOffset.Now.Ticks / Ticks - syncTime, () => DefaultEditTime);
        }
    }
}
