// Stand-in for Mono.Android's Java.Lang.Exception.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
		public Exception(string message, System.Exception cause) : base(message, cause) { }
		public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
