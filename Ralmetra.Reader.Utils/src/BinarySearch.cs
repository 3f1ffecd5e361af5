/*
 * Three binary searches over an IList that must already be sorted by the given comparer, or by
 * Comparer<T>.Default when none is passed. Each one narrows an inclusive [lower, upper] window.
 * Each returns -1 when nothing qualifies, including for an empty list, and a null list throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Reader.Utils
{
	public static class BinarySearch
	{
		public static int BinarySearchIndexOf<T>(this IList<T> list, T value, IComparer<T> comparer = null)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			comparer = comparer ?? Comparer<T>.Default;

			int lower = 0;
			int upper = list.Count - 1;

			while (lower <= upper)
			{
				// Computed this way rather than as (lower + upper) / 2, so the sum cannot overflow
				// int on very large lists.
				int middle = lower + (upper - lower) / 2;
				int comparisonResult = comparer.Compare(value, list[middle]);
				if (comparisonResult == 0)
				{
					// With duplicates, this returns whichever equal item the probe lands on, not
					// necessarily the first or the last.
					return middle;
				}
				else if (comparisonResult < 0)
				{
					upper = middle - 1;
				}
				else
				{
					lower = middle + 1;
				}
			}

			return -1;
		}

		public static int BinarySearchFirstGreaterOrEqual<T>(this IList<T> list, T value, IComparer<T> comparer = null)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			comparer = comparer ?? Comparer<T>.Default;

			int lower = 0;
			int upper = list.Count - 1;

			int result = -1;

			while (lower <= upper)
			{
				int middle = lower + (upper - lower) / 2;
				int comparisonResult = comparer.Compare(value, list[middle]);
				if (comparisonResult == 0)
				{
					// Steps left one item at a time to the first equal item, so a long run of
					// equal items makes this part linear.
					while (middle > 0 && comparer.Compare(value, list[middle - 1]) == 0)
					{
						middle--;
					}

					return middle;
				}
				else if (comparisonResult < 0)
				{
					// Each index whose item sorts after value is the best candidate so far, and
					// the window then moves left. For example, [1,3,3,5] searched for 4 probes
					// index 1, then 2, then 3 (item 5) and returns 3.
					result = middle;
					upper = middle - 1;
				}
				else
				{
					lower = middle + 1;
				}
			}

			return result;
		}

		public static int BinarySearchLastLessOrEqual<T>(this IList<T> list, T value, IComparer<T> comparer = null)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			comparer = comparer ?? Comparer<T>.Default;

			int lower = 0;
			int upper = list.Count - 1;

			int result = -1;

			while (lower <= upper)
			{
				int middle = lower + (upper - lower) / 2;
				int comparisonResult = comparer.Compare(value, list[middle]);
				if (comparisonResult == 0)
				{
					while (middle < list.Count - 1 && comparer.Compare(value, list[middle + 1]) == 0)
					{
						middle++;
					}

					return middle;
				}
				else if (comparisonResult < 0)
				{
					upper = middle - 1;
				}
				else
				{
					// This mirrors the search above and records indices whose item sorts before
					// value. In [1,3,3,5], searching for 4 returns 2, and searching for 0 returns
					// -1.
					result = middle;
					lower = middle + 1;
				}
			}

			return result;
		}
	}
}
