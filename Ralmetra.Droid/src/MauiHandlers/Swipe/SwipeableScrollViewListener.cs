/*
 * Closes open swipes when the user starts dragging the list. On entering the dragging state it
 * clears the adapter's swiped position, if the adapter is swipeable, and calls
 * ResetSwipeViewHolders on the RecyclerView with no filter.
 */
using AndroidX.RecyclerView.Widget;
using Ralmetra.Droid.Extensions;
using Optional;

namespace Ralmetra.Droid.MauiHandlers.Swipe
{
    public class SwipeableScrollViewListener : RecyclerView.OnScrollListener
    {
        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);

            // The idle and settling states are ignored, so only a new drag resets swipes.
            if (newState != RecyclerView.ScrollStateDragging)
            {
                return;
            }

            recyclerView
                .SomeNotNull()
                .MatchSome(rv =>
                {
                    (rv.GetAdapter() as ISwipeableAdapter)
                        .SomeNotNull()
                        .MatchSome(adapter => adapter.ResetSwipedPosition());

                    rv.ResetSwipeViewHolders();
                });
        }
    }
}
