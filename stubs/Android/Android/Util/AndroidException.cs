// Stand-in for Mono.Android's Android.Util.AndroidException.
using System;
using Android.Runtime;

namespace Android.Util
{
	public partial class AndroidException : Java.Lang.Exception
	{
		public AndroidException() { }
		public AndroidException(string message) : base(message) { }
		public AndroidException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
