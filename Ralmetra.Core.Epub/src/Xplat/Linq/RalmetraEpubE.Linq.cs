/*
 * Extension methods with LINQ operator names that run eagerly: Where and Select build a new List
 * during the call, and Single and FirstOrDefault stop at the first match.
 */
using System;
using System.Collections.Generic;

namespace Xplat.Linq
{
	public static class Linq
	{
		/// <summary>
		/// Returns the first match without checking for others, and throws only when nothing
		/// matches.
		/// </summary>
		public static T Single<T>(this IEnumerable<T> col, Func<T, bool> selector)
		{
			foreach (var c in col)
			{
				if (selector(c))
					return c;
			}
			throw new Exception("Expected a single item");
		}

		public static T FirstOrDefault<T>(this IEnumerable<T> col, Func<T, bool> selector)
		{
			foreach (var c in col)
			{
				if (selector(c))
					return c;
			}

			return default(T);
		}

		public static IEnumerable<T> Where<T>(this IEnumerable<T> col, Func<T, bool> selector)
		{
			List<T> filteredList = new List<T>();
			foreach (var c in col)
			{
				if (selector(c))
					filteredList.Add(c);
			}
			return filteredList;
		}

		/// <summary>
		/// For List arguments this overload is picked over the IEnumerable one, so callers get a
		/// List back.
		/// </summary>
		public static List<T> Where<T>(this List<T> col, Func<T, bool> selector)
		{
			List<T> filteredList = new List<T>();
			foreach (var c in col)
			{
				if (selector(c))
					filteredList.Add(c);
			}
			return filteredList;
		}

		/// <summary>
		/// The selector runs on every element during this call, not later when the result is
		/// enumerated.
		/// </summary>
		public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> col, Func<T, TResult> selector)
		{
			List<TResult> selectedList = new List<TResult>();
			foreach (var c in col)
			{
				selectedList.Add(selector(c));
			}
			return selectedList;
		}
	}
}
