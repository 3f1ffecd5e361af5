using Android.Graphics;

namespace M4AImageViewer
{
    /**
	 * Gets a Bitmap representation of an underlying image.
	 */
    public interface IBitmapDrawable
    {
        /**
		 * Returns a Bitmap representation of this IBitmapDrawable.
		 * 
		 * @return a Bitmap representation of this IBitmapDrawable
		 */
        Bitmap GetBitmap();
    }
}
