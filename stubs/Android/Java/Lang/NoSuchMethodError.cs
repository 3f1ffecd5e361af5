// Stand-in for Mono.Android's Java.Lang.NoSuchMethodError.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class NoSuchMethodError : Throwable
	{
		public NoSuchMethodError() { }
		public NoSuchMethodError(string message) : base(message) { }
		public NoSuchMethodError(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
