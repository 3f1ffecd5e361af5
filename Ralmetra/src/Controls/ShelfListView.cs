/*
 * Derives from CatalogueListView, adding only constructors that forward their arguments unchanged
 * to the base.
 */
using Android.Content;
using Android.Util;
using Ralmetra.UI;

namespace Ralmetra.Controls
{
    public class ShelfListView : CatalogueListView
    {
        /// <summary>
        /// Android layout inflation calls this form for views declared in XML.
        /// </summary>
        public ShelfListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ShelfListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }
}
