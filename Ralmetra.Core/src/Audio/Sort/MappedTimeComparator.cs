/*
 * Orders MappedEpubPosition items by Time ascending, with null first and the same reference or two
 * nulls counted as equal.
 */
using System.Collections.Generic;

namespace Ralmetra.Core.Audio.Sort
{
    internal class MappedTimeComparator : IComparer<MappedEpubPosition>
    {
        public int Compare(MappedEpubPosition x, MappedEpubPosition y)
        {
            if (x == y)
                return 0;

            if (x == null)
                return -1;
            if (y == null)
                return 1;

            return x.Time.CompareTo(y.Time);
        }
    }
}
