/*
 * Draws a repeating shelf strip under each row of a grid view before the grid's children are
 * drawn. The row pitch is RowHeight when it is set, and otherwise a dimension resource read in the
 * constructor. The strip height is a second dimension scaled by 1.5, and the strip image is
 * decoded once in the constructor and freed in Dispose.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Paint = global::Android.Graphics.Paint;
using Rect = global::Android.Graphics.Rect;

namespace Ralmetra.Controls 
{
    public class ShelfView : ScrollDisabledGridView 
    {
        private Bitmap _background;
        private Paint _paint;
        private Int32 _itemHeight;
        private Int32 _height;

        public ShelfView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (_background == null)
            {
                _background = BitmapFactory.DecodeResource(Resources, Resource.Drawable.shelf_item_small);
            }
            if (_paint == null)
            {
                _paint = new Paint
                {
                    AntiAlias = true,
                    FilterBitmap = true,
                    Dither = true
                };
            }

            _itemHeight = context.Resources.GetDimensionPixelSize(Resource.Dimension._102dp);
            // The strip height in pixels is the dimension resource times 1.5, truncated to an int.
            _height = (int)(context.Resources.GetDimensionPixelSize(Resource.Dimension._12_533dp) * 1.5f);
        }

        public double? RowHeight { get; set; }

        protected override void DispatchDraw(Canvas canvas)
        {
            int shelfHeight;
            // A set RowHeight overrides the resource height and is truncated to whole pixels.
            if (RowHeight != null) shelfHeight = (int)RowHeight.GetValueOrDefault();
            else shelfHeight = _itemHeight;
            // The first shelf line is one row below the first child's top, so the shelves move
            // with scrolling; with no children it is one row from the top. For example, a first
            // child top of -30 with 300px rows gives 270.
            var insetY = ChildCount > 0 ? GetChildAt(0).Top + shelfHeight : shelfHeight;

            // Lines repeat one row apart up to one row past the view height, so a partly visible
            // bottom row still gets its shelf. Each strip is the whole bitmap stretched to the
            // view width, with its bottom edge on the line.
            for (var scaledY = insetY; scaledY <= (Height + insetY); scaledY += shelfHeight)
            {
                canvas.DrawBitmap(_background, new Rect(0, 0, _background.Width, _background.Height),
                                  new Rect(0, scaledY - _height, Width, scaledY), _paint);
            }
            // The base call comes after the shelves, so the children are drawn on top of them.
            base.DispatchDraw(canvas);
        }

        protected override void Dispose(bool disposing)
        {
            // The bitmap and the paint are released and set to null before the base dispose.
            if (_background != null)
            {
                _background.Dispose();
                _background = null;
            }

            if (_paint != null)
            {
                _paint.Dispose();
                _paint = null;
            }
            base.Dispose(disposing);
        }
    }
}
