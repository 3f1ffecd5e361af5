// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Request.Target.BitmapImageViewTarget: sets a loaded
// bitmap, or the error/placeholder drawable, on its image view.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using Bumptech.Glide.Request.Transition;

namespace Bumptech.Glide.Request.Target
{
	public partial class BitmapImageViewTarget : Java.Lang.Object, ITarget
	{
		public BitmapImageViewTarget(ImageView view)
		{
			View = view;
		}

		protected BitmapImageViewTarget(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ImageView View { get; }

		public virtual void OnResourceReady(Java.Lang.Object resource, ITransition transition)
		{
			if (resource is Bitmap bitmap)
			{
				SetResource(bitmap);
			}
			else
			{
				SetDrawable(resource as Drawable);
			}
		}

		public virtual void OnLoadFailed(Drawable errorDrawable) => SetDrawable(errorDrawable);

		public virtual void OnLoadCleared(Drawable placeholder) => SetDrawable(placeholder);

		public virtual void SetDrawable(Drawable drawable) => View?.SetImageDrawable(drawable);

		protected virtual void SetResource(Bitmap resource) => View?.SetImageBitmap(resource);

		public virtual void OnDestroy() { }
	}
}
