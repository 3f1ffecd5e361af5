// Stand-in for Mono.Android's Java.Lang.UnsupportedOperationException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class UnsupportedOperationException : RuntimeException
	{
		public UnsupportedOperationException() { }
		public UnsupportedOperationException(string message) : base(message) { }
		public UnsupportedOperationException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}
