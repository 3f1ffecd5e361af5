/*
 * Orders EPUB positions by chapter index, then by offset within the chapter. A null sorts before
 * any position, and a pair that is equal under == compares as 0.
 */
namespace Ralmetra.Core.Audio.Sort
{
	using System;
	using System.Collections.Generic;
	using Ralmetra.Core.Epub;

	class EpubPositionComparator : IComparer<EpubPosition>
	{
		public int Compare(EpubPosition x, EpubPosition y)
		{
			if (x == y)
				return 0;

			//nulls are before all

			if (x == null)
				return -1;

			if (y == null)
				return 1;

			//not nulls

			var chapterOrder = x.chapterIndex.CompareTo(y.chapterIndex);

			if (chapterOrder != 0)
				return chapterOrder;

			return x.position.CompareTo(y.position);
		}
	}
}
