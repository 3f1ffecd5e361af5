// Stand-in for Mono.Android's Android.Content.ActivityNotFoundException.
using System;
using Android.Runtime;

namespace Android.Content
{
	public partial class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException() { }
		public ActivityNotFoundException(string message) : base(message) { }
		public ActivityNotFoundException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
