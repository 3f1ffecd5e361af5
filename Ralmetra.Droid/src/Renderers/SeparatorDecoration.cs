/*
 * Reserves space for a separator under each row of a RecyclerView list or grid and paints a shadow
 * drawable there. GetItemOffsets adds a bottom gap of the separator height to every item, plus the
 * recycler's bottom padding for items in the last row. OnDraw paints the drawable below the first
 * item of each row, stretched to the parent's right edge. Sizes are given in dp and converted to
 * pixels once in the constructor. UpdateNumberOfColumns must be called when the grid's span
 * changes, or the row arithmetic goes wrong.
 */
namespace Ralmetra.Droid.Renderers
{
    using System;
    using global::Android.Content;
    using global::Android.Graphics;
    using global::Android.Graphics.Drawables;
    using global::Android.Views;
    using AndroidX.RecyclerView.Widget;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Color = Xamarin.Forms.Color;
    using Rect = global::Android.Graphics.Rect;
    using View = global::Android.Views.View;

    public class SeparatorDecoration : RecyclerView.ItemDecoration
    {
        private readonly int _offset;
        private readonly Drawable _shadowDrawable;
        private readonly int _startOffset;
        private readonly int _bottomOffset;

        private int _numberOfColumns = 1;

        public SeparatorDecoration(Context context, float separatorHeight, Thickness recyclerPadding, Color separatorColor)
        {
            _offset = context.DpToPixels(separatorHeight);
            _startOffset = context.DpToPixels(recyclerPadding.Left);
            _bottomOffset = context.DpToPixels(recyclerPadding.Bottom);
            _shadowDrawable = context.GetDrawableCompat(Resource.Drawable.shadow);

            UpdateTheme(separatorColor);
        }

        public void UpdateTheme(Color separatorColor)
        {
            // The casts require the drawable to be a LayerDrawable whose layerBackground layer is
            // a GradientDrawable; any other shape throws InvalidCastException.
            var layerDrawable = (LayerDrawable)_shadowDrawable;
            var background = (GradientDrawable)layerDrawable.FindDrawableByLayerId(Resource.Id.layerBackground);
            background.SetColor(separatorColor.ToAndroid());
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var layoutParams = (RecyclerView.LayoutParams)view.LayoutParameters;
            // Making the position 1-based lets ceil(position / columns) give the row number. With
            // 3 columns and 7 items there are ceil(7/3) = 3 rows. Adapter position 6 becomes 7,
            // which is in row 3, so it gets the offset plus the bottom padding. Position 5 becomes
            // 6, which is in row 2.
            var currentPosition = layoutParams.ViewAdapterPosition + 1;

            var rowsNumber = (int)Math.Ceiling(state.ItemCount / (double)_numberOfColumns);
            if (rowsNumber == 0)
            {
                // With no items there are no rows, so outRect is left unchanged.
                return;
            }

            var isLastItem = (int)Math.Ceiling(currentPosition / (double)_numberOfColumns) == rowsNumber;
            if (isLastItem)
            {
                outRect.Set(0, 0, 0, _offset + _bottomOffset);
            }
            else
            {
                outRect.Set(0, 0, 0, _offset);
            }
        }

        public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                var layoutParams = (RecyclerView.LayoutParams)child.LayoutParameters;

                var position = layoutParams.ViewAdapterPosition;
                var isLastItem = position == state.ItemCount - 1;
                if (isLastItem && parent is ScrollRecyclerView { HasFooter: true })
                {
                    // Returning here skips the separator for the last item when a footer follows,
                    // and also for any children that come later in this loop.
                    return;
                }

                if (IsFirstItemInRow(position))
                {
                    // The bounds start one pixel above the child's bottom and extend left by the
                    // start padding, so the separator spans the whole row. For a child at Left 48
                    // and Bottom 200, with a 16 px start offset and a 2 px separator, the bounds
                    // are (32, 199, width, 202).
                    _shadowDrawable.SetBounds(child.Left - _startOffset, child.Bottom - 1, parent.Width, child.Bottom + _offset);
                    _shadowDrawable.Draw(c);
                }
            }
        }

        public void UpdateNumberOfColumns(int spanCount)
        {
            // Values below 1 fall back to 1, so the division and modulo elsewhere never divide by
            // zero.
            if (spanCount < 1)
            {
                _numberOfColumns = 1;
                return;
            }

            _numberOfColumns = spanCount;
        }

        private bool IsFirstItemInRow(int position)
        {
            // Positions here are 0-based, unlike in GetItemOffsets. With 3 columns, positions 0, 3
            // and 6 start rows.
            return position % _numberOfColumns == 0;
        }
    }
}
