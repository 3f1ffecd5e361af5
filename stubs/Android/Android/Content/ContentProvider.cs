// Stand-in for Mono.Android's Android.Content.ContentProvider: the base of the app's providers.
using System;

namespace Android.Content
{
	public abstract partial class ContentProvider : Java.Lang.Object
	{
		protected ContentProvider() { }
		protected ContentProvider(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract bool OnCreate();
	}
}
