// Stand-in for Mono.Android's Java.Lang.SecurityException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class SecurityException : RuntimeException
	{
		public SecurityException() { }
		public SecurityException(string message) : base(message) { }
		public SecurityException(string message, System.Exception cause) : base(message, cause) { }
		public SecurityException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
