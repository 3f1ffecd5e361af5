/*
 * Orders mapped positions by Time alone. A null sorts before any non-null, and the same reference
 * compares equal.
 */
using System.Collections.Generic;

namespace Ralmetra.Core.Audio.Sort
{
    /// <summary>
    /// Compares audio positions by time.
    /// </summary>
    internal class MappedTimeComparator : IComparer<MappedEpubPosition>
    {
        public int Compare(MappedEpubPosition x, MappedEpubPosition y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            return x.Time.CompareTo(y.Time);
        }
    }
}
