// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Request.Target.ITarget: what a load hands its image to.
using Android.Graphics.Drawables;
using Bumptech.Glide.Request.Transition;

namespace Bumptech.Glide.Request.Target
{
	public interface ITarget : Android.Runtime.IJavaObject
	{
		void OnResourceReady(Java.Lang.Object resource, ITransition transition);
		void OnLoadFailed(Drawable errorDrawable);
		void OnLoadCleared(Drawable placeholder);
	}
}
