using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Extensions
{
    /// <summary>
    /// Paging through a list a page at a time (the page keys of e-ink readers): the next page begins
    /// with the first item that did not fit on the shown one, the previous page ends just before the
    /// first item shown.
    /// </summary>
    public static class LinearLayoutManagerExtensions
    {
        /// <summary>
        /// Items of one height: a page holds the items shown less the one cut at its end.
        /// </summary>
        public static void ScrollPageDownForFixedItemHeight(this LinearLayoutManager layoutManager)
        {
            var first = Math.Max(0, layoutManager.FindFirstVisibleItemPosition());
            layoutManager.ScrollToPositionWithOffset(Math.Min(first + ItemsPerPage(layoutManager), layoutManager.ItemCount - 1), 0);
        }

        public static void ScrollPageUpForFixedItemHeight(this LinearLayoutManager layoutManager)
        {
            var first = Math.Max(0, layoutManager.FindFirstVisibleItemPosition());
            layoutManager.ScrollToPositionWithOffset(Math.Max(0, first - ItemsPerPage(layoutManager)), 0);
        }

        /// <summary>
        /// Items of different heights (itemHeight gives one in pixels): the next page begins with the
        /// first item that does not fit into pageHeight from the first one shown, and is at least one
        /// item further.
        /// </summary>
        public static void ScrollPageDownForVariableItemHeight<T>(this LinearLayoutManager layoutManager, IList<T> items, Func<T, int> itemHeight, int pageHeight)
        {
            var first = Math.Max(0, layoutManager.FindFirstVisibleItemPosition());
            var next = first;
            for (var height = 0; next < items.Count && height + itemHeight(items[next]) <= pageHeight; next++)
            {
                height += itemHeight(items[next]);
            }

            layoutManager.ScrollToPositionWithOffset(Math.Min(Math.Max(next, first + 1), items.Count - 1), 0);
        }

        /// <summary>
        /// The previous page: as many items before the first one shown as fit into pageHeight, at
        /// least one.
        /// </summary>
        public static void ScrollPageUpForVariableItemHeight<T>(this LinearLayoutManager layoutManager, IList<T> items, Func<T, int> itemHeight, int pageHeight)
        {
            var first = Math.Min(Math.Max(0, layoutManager.FindFirstVisibleItemPosition()), items.Count);
            var previous = first;
            for (var height = 0; previous > 0 && height + itemHeight(items[previous - 1]) <= pageHeight; previous--)
            {
                height += itemHeight(items[previous - 1]);
            }

            layoutManager.ScrollToPositionWithOffset(Math.Max(0, Math.Min(previous, first - 1)), 0);
        }

        private static int ItemsPerPage(LinearLayoutManager layoutManager) =>
            Math.Max(1, layoutManager.FindLastVisibleItemPosition() - layoutManager.FindFirstVisibleItemPosition());
    }
}
