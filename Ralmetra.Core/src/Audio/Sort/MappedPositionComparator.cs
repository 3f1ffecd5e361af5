/*
 * Orders MappedEpubPosition items by Position through EpubPositionComparator, with null before any
 * non-null item and the same reference counted as equal.
 */
using System.Collections.Generic;

namespace Ralmetra.Core.Audio.Sort
{
    internal class MappedPositionComparator : IComparer<MappedEpubPosition>
    {
        private static readonly IComparer<Epub.EpubPosition> EpubPositionSorter = new EpubPositionComparator();

        public int Compare(MappedEpubPosition x, MappedEpubPosition y)
        {
            if (x == y)
                return 0;

            if (x == null)
                return -1;
            if (y == null)
                return 1;

            return EpubPositionSorter.Compare(x.Position, y.Position);
        }
    }
}
