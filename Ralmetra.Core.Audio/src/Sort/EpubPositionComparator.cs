/*
 * Orders positions by chapterIndex, then by position within the chapter. A null sorts before any
 * non-null, and the same reference compares equal.
 */
using Ralmetra.Core.Epub;
using System.Collections.Generic;

namespace Ralmetra.Core.Audio.Sort
{
    /// <summary>
    /// Compares epub position objects by chapter / paragraph indices.
    /// </summary>
    internal class EpubPositionComparator : IComparer<EpubPosition>
    {
        public int Compare(EpubPosition x, EpubPosition y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (ReferenceEquals(x, null))
            {
                return -1;
            }
            if (ReferenceEquals(y, null))
            {
                return 1;
            }
            var res = x.chapterIndex.CompareTo(y.chapterIndex);
            if (res != 0)
            {
                return res;
            }
            return x.position.CompareTo(y.position);

        }
    }
}
