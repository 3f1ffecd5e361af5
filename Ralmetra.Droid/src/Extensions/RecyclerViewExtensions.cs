/*
 * Android RecyclerView helpers. One strips every item decoration from a list and logs instead of
 * throwing when the platform signals there is nothing left. The other slides swiped-open rows
 * closed by zeroing their content offset.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Java.Lang;
using Exception = Java.Lang.Exception;
using IndexOutOfBoundsException = Java.Lang.IndexOutOfBoundsException;

namespace Ralmetra.Droid.Extensions
{
    public static class RecyclerViewExtensions
    {
        public static void RemoveItemDecorations(this AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
        {
            try
            {
                while (true)
                {
                    // Index 0 is read on each pass because removing a decoration shifts the rest
                    // down. Once none remain, the platform may throw index out of bounds, and the
                    // catch below then ends the loop.
                    var decoration = recyclerView.GetItemDecorationAt(0);

                    if (decoration == null)
                        break;

                    recyclerView.RemoveItemDecoration(decoration);
                }
            }
            catch (IndexOutOfBoundsException e)
            {
                recyclerView.LogDebug($"Index was out of bounds. Message: {e.Message}");
            }
            catch (Exception e)
            {
                recyclerView.LogDebug($"Exception occurred during removing decorations. Message {e.Message}");
            }
        }

        /// <summary>
        /// Closes every swiped-open row shown (its content slides back), except the rows whose item
        /// view the filter rejects.
        /// </summary>
        public static void ResetSwipeViewHolders(this AndroidX.RecyclerView.Widget.RecyclerView recyclerView,
            System.Func<global::Android.Views.View, bool> filter = null)
        {
            // ChildCount covers only rows currently attached, so recycled holders off screen are
            // not reset; holders that are not swipeable are left untouched.
            for (var i = 0; i < recyclerView.ChildCount; i++)
            {
                var child = recyclerView.GetChildAt(i);
                if (filter != null && !filter(child))
                {
                    continue;
                }

                if (recyclerView.GetChildViewHolder(child) is MauiHandlers.Swipe.ISwipeableViewHolder swipeable)
                {
                    swipeable.ContentContainer.TranslationX = 0f;
                }
            }
        }
    }
}
