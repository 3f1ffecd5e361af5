// Stand-in for Square.Picasso's ITarget: what a request loads into instead of an image view.
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Square.Picasso
{
	public interface ITarget
	{
		void OnBitmapFailed(Drawable errorDrawable);

		void OnBitmapLoaded(Bitmap bitmap, Picasso.LoadedFrom from);

		void OnPrepareLoad(Drawable placeHolderDrawable);
	}
}
