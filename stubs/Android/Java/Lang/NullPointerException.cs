// Stand-in for Mono.Android's Java.Lang.NullPointerException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class NullPointerException : RuntimeException
	{
		public NullPointerException() { }
		public NullPointerException(string message) : base(message) { }
		public NullPointerException(string message, System.Exception cause) : base(message, cause) { }
		public NullPointerException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
