/*
 * Packs and unpacks measure specs: MakeMeasureSpec adds a mode to a size, and GetSize clears the
 * mode bits to recover the size.
 */
using Android.Views;

namespace Ralmetra.Droid.Renderers
{
    internal static class MeasureSpecFactory
    {
        public static int GetSize(int measureSpec)
        {
            return measureSpec & ~((int)MeasureSpecMode.Exactly | (int)MeasureSpecMode.AtMost | (int)MeasureSpecMode.Unspecified);
        }

        public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
        {
            return size + (int)mode;
        }
    }
}
