using Android.Graphics.Drawables;
using Android.Graphics;

namespace M4AImageViewer
{
	/**
	 * Callback when the bitmap is changed.
	 */
    public interface IOnBitmapChangedListener
    {
        /**
		 * @param drawable new Drawable being vend of the photoview
		 */
        void OnBitmapChanged(Drawable drawable);
    }
}
