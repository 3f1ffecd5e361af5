
/*
 * Adapter operations for resetting and reporting swiped rows, plus the maximum swipe width in
 * pixels.
 */
namespace Ralmetra.Droid.MauiHandlers.Swipe
{
    public interface ISwipeableAdapter
    {
        void ResetSwipedPosition();

        void NotifySwiped(int position, bool isSwiped);

        float SwipeMaxWidthPx { get; }
    }
}
