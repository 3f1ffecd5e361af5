// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Request.Target.CustomTarget: a target the app
// writes itself.
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Bumptech.Glide.Request.Transition;

namespace Bumptech.Glide.Request.Target
{
	public abstract partial class CustomTarget : Java.Lang.Object, ITarget
	{
		protected CustomTarget() { }
		protected CustomTarget(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract void OnResourceReady(Java.Lang.Object resource, ITransition transition);

		public virtual void OnLoadFailed(Drawable errorDrawable) { }

		public abstract void OnLoadCleared(Drawable placeholder);
	}
}
