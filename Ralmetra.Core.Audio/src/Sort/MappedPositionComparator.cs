using System.Collections.Generic;
using Ralmetra.Core.Epub;

namespace Ralmetra.Core.Audio.Sort
{
    /// <summary>
    /// Compares audio positions by chapter / paragraph indices.
    /// </summary>
    internal class MappedPositionComparator : IComparer<MappedEpubPosition>
    {
        // using the default epub sorting rules defined there
        private static readonly IComparer<EpubPosition> EpubPositionSorter = new EpubPositionComparator();

        public int Compare(MappedEpubPosition x, MappedEpubPosition y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            // Null sorts first, matching EpubPositionComparator.
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            // Only Position decides the order; Time is ignored, so entries with equal positions
            // compare equal.
            return EpubPositionSorter.Compare(x.Position, y.Position);
        }
    }
}
