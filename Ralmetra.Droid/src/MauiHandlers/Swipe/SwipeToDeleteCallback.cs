/*
 * Drives horizontal swipes on the rows of an ISwipeableAdapter through ItemTouchHelper. It moves
 * only each row's ContentContainer, not the whole item view, so a row can stay partly open at up
 * to SwipeMaxWidthPx to the left. Drag-to-move is turned off. A finished swipe reports the row's
 * adapter position and whether its content was offset. While one row is being dragged, the other
 * rows are reset. ClearView snaps a row closed unless it was left open past the correction margin.
 */
using System;
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Droid.Extensions;
using Optional;

namespace Ralmetra.Droid.MauiHandlers.Swipe
{
    public class SwipeToDeleteCallback : ItemTouchHelper.SimpleCallback
    {
        /// <summary>
        /// ClearView keeps a row open only when its TranslationX is -20 or less. Any value from
        /// -19.9 up to 0, or above 0, snaps back to 0.
        /// </summary>
        private const int SwipeCorrectionMargin = -20;
        /// <summary>
        /// ItemTouchHelper reads this as a fraction of the item width: a swipe counts as complete
        /// after 10% of it.
        /// </summary>
        private const float SwipeThreshold = 0.1f;
        /// <summary>
        /// Returned in place of the default the helper passes in, so the minimum fling speed no
        /// longer depends on that default.
        /// </summary>
        private const float SwipeVelocityThreshold = 1f;

        private readonly ISwipeableAdapter _adapter;

        /// <summary>
        /// Drag flags of 0 turn off reordering; swipes are allowed both left and right.
        /// </summary>
        public SwipeToDeleteCallback(ISwipeableAdapter adapter) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder otherViewHolder)
        {
            return false;
        }

        /// <summary>
        /// The second argument tells the adapter whether the content was offset when the swipe
        /// completed.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            (viewHolder as ISwipeableViewHolder)
                .SomeNotNull()
                .MatchSome(vh => _adapter.NotifySwiped(viewHolder.BindingAdapterPosition, vh.ContentContainer.TranslationX != 0f));
        }

        public override float GetSwipeThreshold(RecyclerView.ViewHolder viewHolder)
        {
            return SwipeThreshold;
        }

        public override float GetSwipeVelocityThreshold(float defaultValue)
        {
            return SwipeVelocityThreshold;
        }

        /// <summary>
        /// The raw finger travel dX becomes a scaled offset on the content container, and the
        /// vertical offset is held at 0.
        /// </summary>
        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            (viewHolder as ISwipeableViewHolder)
                .SomeNotNull()
                .MatchSome(vh => DefaultUIUtil.OnDraw(
                    c,
                    recyclerView,
                    vh.ContentContainer,
                    CalculateTranslationX(dX, vh.ContentContainer.TranslationX, recyclerView.Width),
                    0f,
                    actionState,
                    isCurrentlyActive));

            // Only while the finger is down, every other row's swipe state is cleared. The
            // predicate leaves out this row's own item view.
            if (isCurrentlyActive)
            {
                recyclerView.ResetSwipeViewHolders(v => !ReferenceEquals(v, viewHolder.ItemView));
            }
        }

        public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            (viewHolder as ISwipeableViewHolder)
                .SomeNotNull()
                .MatchSome(vh => DefaultUIUtil.OnDrawOver(
                    c,
                    recyclerView,
                    vh.ContentContainer,
                    CalculateTranslationX(dX, vh.ContentContainer.TranslationX, recyclerView.Width),
                    0f,
                    actionState,
                    isCurrentlyActive));
        }

        private float CalculateTranslationX(float dX, float translationX, int recyclerWidth)
        {
            // Scales the finger travel so that a swipe across the full list width moves the
            // content by SwipeMaxWidthPx. For example, width 1000 and maximum 200 give a divisor
            // of 5, so dX -500 gives -100.
            var translation = dX / (recyclerWidth / _adapter.SwipeMaxWidthPx);

            // A rightward move on a closed row stays at 0, so nothing is revealed on the right. On
            // an open row it starts from -max and moves back toward 0. For example, dX 500 gives
            // -200 + 100 = -100.
            if (dX >= 0f)
            {
                if (translationX == 0f)
                {
                    translation = 0f;
                }
                else
                {
                    translation = -_adapter.SwipeMaxWidthPx + translation;
                }
            }

            return translation;
        }

        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            // The base call runs first, then the content container is told it was selected.
            base.OnSelectedChanged(viewHolder, actionState);

            (viewHolder as ISwipeableViewHolder)
                .SomeNotNull()
                .MatchSome(vh => DefaultUIUtil.OnSelected(vh.ContentContainer));
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            (viewHolder as ISwipeableViewHolder)
                .SomeNotNull()
                .MatchSome(vh =>
                {
                    // For example, a row released at -10 closes, while one at -150 stays open.
                    if (vh.ContentContainer.TranslationX > SwipeCorrectionMargin)
                    {
                        vh.ContentContainer.TranslationX = 0f;
                    }
                });
        }
    }
}
