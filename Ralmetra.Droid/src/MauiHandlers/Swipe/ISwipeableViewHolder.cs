/*
 * Exposes the linear layout that holds a swipeable row's content.
 */
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.MauiHandlers.Swipe
{
    public interface ISwipeableViewHolder
    {
        LinearLayout ContentContainer { get; }
    }
}
