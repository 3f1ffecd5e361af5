// Stand-in for Mono.Android's Java.Lang.IllegalArgumentException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException() { }
		public IllegalArgumentException(string message) : base(message) { }
		public IllegalArgumentException(string message, System.Exception cause) : base(message, cause) { }
		public IllegalArgumentException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
